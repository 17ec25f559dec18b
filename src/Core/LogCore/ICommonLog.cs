namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Type commun aux loggers applicatifs et développeur.
    /// </summary>
    public interface ICommonLog
    {
    }
}
