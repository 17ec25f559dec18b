namespace CyteNor.Core.SystemTools
{
    /// <summary>
    /// Version de Windows donnée par <see cref="OsVersionChecker"/>.
    /// </summary>
    public enum OsVersion
    {
        Inconnu,
        Win31,
        Win95,
        Win98,
        WinME,
        NT351,
        NT4,
        Win2000,
        WinXP,
        Win2003,
        VistaOu2008,
        SevenOu2008R2,
        Windows8Ou2012,
        WinCe
    }
}
