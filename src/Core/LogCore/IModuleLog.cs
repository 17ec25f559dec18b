namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Module auquel une ligne de log est rattachée.
    /// </summary>
    public interface IModuleLog
    {
        string GetNomDuModule();
    }
}
