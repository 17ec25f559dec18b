/*
 * Builds the folder paths whose files get uploaded. The IIS path is fixed. The iNot path reads an
 * install location from the local-machine registry, falls back to a default root, ensures a
 * trailing backslash and appends the iNot subfolder.
 */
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
                // Plain concatenation relies on the base path ending with a backslash, which gives
                // C:\Logs\IIS.
                return string.Format("{0}{1}", iisDefaultBasePath, _iisLogsPath);
            }
        }

        private static string inotDefaultBasePath = @"C:\Logs\";
        private static string _inotLogsPath = "iNot";
        

        public static string InotLogsPath
        {
            get
            {
                // The registry is read again on every access; nothing is cached.
                string installLocation = string.Empty;

                Resultat<object> installLocationRegistre = new RegistreService().GetValue(RegistryHive.LocalMachine,
                    @"SOFTWARE\CyteNor\RedactionActe\iNot",
                    "InstallLocation", null, RegistreService.TypeAffichageRegistre.Systeme);

                // The value counts only if the read succeeded and it is a non-blank string; any
                // other value leaves installLocation empty.
                if (installLocationRegistre.IsValid && !String.IsNullOrWhiteSpace(installLocationRegistre.Valeur as String))
                {
                    installLocation = installLocationRegistre.Valeur as string;
                }
                if(string.IsNullOrEmpty(installLocation))
                {
                    installLocation = inotDefaultBasePath;
                }
                // For example, a registry value of D:\App becomes D:\App\ and the result is
                // D:\App\iNot; with no value the result is C:\Logs\iNot.
                if (!installLocation.EndsWith(@"\"))
                {
                    installLocation += @"\";
                }
                return string.Format("{0}{1}", installLocation, _inotLogsPath);
            }
        }
    }
}
