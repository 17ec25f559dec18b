/*
 * Hands log4net-backed managers to LogManager: one method sets up the application log, the other
 * sets up the developer log and switches it on; each returns this instance so the calls can be
 * chained.
 */
using System.Runtime.InteropServices;
using CyteNor.Core.LogCore;
using CyteNor.Core.Logger.log4netConfig;

namespace CyteNor.Core.Configuration
{
    [ComVisible(true)]
    public class LogConfiguration
    {
        #region Public methodes

        /// <summary>
        /// Configure le log applicatif dans le fichier &lt;cheminDossiersLogs&gt;\&lt;nomFichier&gt;_yyyyMMdd.log.
        /// </summary>
        public LogConfiguration ConfigureLogForLog4net(string cheminDossiersLogs, string nomFichier, bool creerUnLogAChaqueDemarrageDuProcess, string nomApplication)
        {
            // The application name goes to LogManager with the manager, while the file name comes
            // from nomFichier.
            LogManager.ConfigureLog(new Log4NetLogManager(cheminDossiersLogs, nomFichier, creerUnLogAChaqueDemarrageDuProcess), nomApplication);
            return this;
        }

        /// <summary>
        /// Configure le log développeur (DEBUG) dans le fichier &lt;cheminDossiersLogs&gt;\&lt;nomApplication&gt;_yyyyMMdd.log et l'active.
        /// </summary>
        public LogConfiguration ConfigureDeveloperLogForLog4net(string cheminDossiersLogs, string nomApplication)
        {
            LogManager.ConfigureDeveloperLog(new Log4NetLogMonitorManager(cheminDossiersLogs, nomApplication));
            // Activation runs after configuration, so the developer log just configured is the one
            // switched on.
            LogManager.ActiverDeveloperLog();
            return this;
        }

        #endregion
    }
}
