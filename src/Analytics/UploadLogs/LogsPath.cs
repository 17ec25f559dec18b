using System;
using CyteNor.Core.Helpers;
using CyteNor.Core.SystemTools;
using Microsoft.Win32;

namespace CyteNor.Analytics.UploadLogs
{
    public class LogsPath
    {
        private static string iisDefaultBasePath = @"C:\Logs\";
        private static string _iisLogsPath = "IIS";

        public static string IISLogsPath
        {
            get
            {
                // Gives "C:\Logs\IIS" with no trailing separator.
                return string.Format("{0}{1}", iisDefaultBasePath, _iisLogsPath);
            }
        }

        private static string inotDefaultBasePath = @"C:\Logs\";
        private static string _inotLogsPath = "iNot";
        

        public static string InotLogsPath
        {
            get
            {
                string InsallLocation = string.Empty;

                // Reads InstallLocation from the system registry view; a missing or blank value
                // falls back to the default base path.
                Resultat<object> installLocationLng = new RegistreService().GetValue(RegistryHive.LocalMachine,
                    @"SOFTWARE\CyteNor\RedactionActe\iNot",
                    "InstallLocation", null, RegistreService.TypeAffichageRegistre.Systeme);

                if (installLocationLng.IsValid && !String.IsNullOrWhiteSpace(installLocationLng.Valeur as String))
                {
                    InsallLocation = installLocationLng.Valeur as string;
                }
                if(string.IsNullOrEmpty(InsallLocation))
                {
                    InsallLocation = inotDefaultBasePath;
                }
                // Ensures exactly one separator before "iNot", so both "D:\App" and "D:\App\" give
                // "D:\App\iNot".
                if (!InsallLocation.EndsWith(@"\"))
                {
                    InsallLocation += @"\";
                }
                return string.Format("{0}{1}", InsallLocation, _inotLogsPath);
            }
        }
    }
}
