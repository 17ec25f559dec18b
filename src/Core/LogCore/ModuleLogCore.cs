namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Permet de spécifier un module de log 'standard'
    /// </summary>
    /// <seealso cref="ModuleLogBase" />
    internal class ModuleLogCore
    {
        /// <summary>
        /// Propriété publique
        /// </summary>
        public static IModuleLog Core
        {
            get { return _core; }
        }
        /// <summary>
        /// One shared instance created with the type; every caller gets the same object.
        /// </summary>
        private static readonly ModuleLogBase _core = new ModuleLogBase("Core");
    }
}
