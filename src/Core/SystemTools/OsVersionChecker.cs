/*
 * Maps Environment.OSVersion to an OsVersion value by checking the platform, then the major and
 * minor version numbers, and returns OsVersion.Inconnu for any combination not listed, including
 * platforms other than the Windows families handled here.
 */
using System;

namespace CyteNor.Core.SystemTools
{
    /// <summary>
    /// Classe permettant de récuperer la version de l'OS courant
    /// </summary>
    public class OsVersionChecker
    {
        /// <summary>
        /// Retourne la version de l'OS courant
        /// </summary>
        public static OsVersion GetOsVersion()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                    return OsVersion.Win31;
                case PlatformID.Win32Windows:
                    // The Windows 9x family is told apart by minor version only: 0, 10 and 90; any
                    // other minor falls through to Inconnu.
                    switch (Environment.OSVersion.Version.Minor)
                    {
                        case 0:
                            return OsVersion.Win95;
                        case 10:
                            return OsVersion.Win98;
                        case 90:
                            return OsVersion.WinME;
                    }
                    break;
                case PlatformID.Win32NT:
                    // NT family: majors 3 and 4 map directly, while 5 and 6 are split further by
                    // minor version.
                    switch (Environment.OSVersion.Version.Major)
                    {
                        case 3:
                            return OsVersion.NT351;
                        case 4:
                            return OsVersion.NT4;
                        case 5:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    return OsVersion.Win2000;
                                case 1:
                                    return OsVersion.WinXP;
                                case 2:
                                    return OsVersion.Win2003;
                            }
                            break;
                        // Major 6 covers client and server releases sharing one version number,
                        // hence the combined names; for example 6.1 gives SevenOu2008R2, while
                        // minor 3 and up, or any major above 6, ends as Inconnu.
                        case 6:
                            switch (Environment.OSVersion.Version.Minor)
                            {
                                case 0:
                                    return OsVersion.VistaOu2008;
                                case 1:
                                    return OsVersion.SevenOu2008R2;
                                case 2:
                                    return OsVersion.Windows8Ou2012;
                            }
                            break;
                    }
                    break;
                case PlatformID.WinCE:
                    return OsVersion.WinCe;
            }

            // Reached by every unmatched platform or version, since each inner switch breaks
            // rather than returns when no case matches.
            return OsVersion.Inconnu;
        }
    }
}
