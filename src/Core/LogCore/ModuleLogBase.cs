namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Holds only a module name, returned unchanged, null included.
    /// </summary>
    public class ModuleLogBase : IModuleLog
    {
        // Pour info, nomDeLaClasse doit être accessible publiquement si vous souhaitez qu'on puisse l'utilisé dans les fichiers config (Log4Net)
        protected string _nomDuModule;

        public ModuleLogBase(string nomDuModule)
        {
            _nomDuModule = nomDuModule;
        }

        public string GetNomDuModule()
        {
            return _nomDuModule;
        }
    }
}
