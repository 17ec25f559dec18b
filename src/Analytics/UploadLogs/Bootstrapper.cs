/*
 * Sets up the upload tool once. A lazily created shared instance builds the Windsor container,
 * credentials and server URL through TestApiConfiguration, then configures log4net for both normal
 * and developer logs. Init is called from Upload's static constructor, so it runs before the first
 * document is posted.
 */
using System;
using System.IO;
using Castle.Windsor;
using CyteNor.Core.Configuration;

namespace CyteNor.Analytics.UploadLogs
{
    public class Bootstrapper
    {
        private static Bootstrapper instance;
        /// <summary>
        /// Created on first access, and every later read returns that same instance.
        /// </summary>
        public static Bootstrapper Instance { get { if (instance == null) { instance = new Bootstrapper(); } return instance; } }
        public IWindsorContainer Container { get; set; }

        public void Init()
        {
            // The container and service locator are built first; the credentials token and server
            // URL are then stored through static setters.
            new TestApiConfiguration().ConfigureIoC(true)
                                      .SetUtilisateur("User", "Password")
                                      .SetUrlServeur("http://localhost:53358");

            InitialiseLogs();
        }

        private void InitialiseLogs()
        {
            // Resolves to a per-user folder such as %LOCALAPPDATA%\CyteNor\Analytics, with "Log"
            // and "LogDebug" beneath it.
            var racineDossierLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                  "CyteNor", "Analytics");
            // Normal logs go to "Log" and developer logs to "LogDebug", both under the same root.
            var dossierLog = Path.Combine(racineDossierLog, "Log");
            var dossierDeveloperLog = Path.Combine(racineDossierLog, "LogDebug");

            CoreConfiguration.Create()
                            .Log()
                            .ConfigureLogForLog4net(dossierLog, "Analytics", false, "Analytics")
                            .ConfigureDeveloperLogForLog4net(cheminDossiersLogs: dossierDeveloperLog, nomApplication: "AnalyticsDebug");

        }
    }
}
