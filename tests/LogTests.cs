/*
 * Tests the logging setup end to end. Configurer repeats the application's start-up on a
 * short-lived thread, the tests write through Log, DeveloperLog and plain log4net, and Attendre
 * polls the files because the lines are written in the background. The first Configurer call in
 * the process also puts old files in its folder and waits for them to be archived; C4 later finds
 * that folder through the static _premierDossier. Logging state is global to the process, so these
 * tests depend on the parallelization switch set in Parametres.cs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyteNor.Core.Configuration;
using CyteNor.Core.LogCore;
using CyteNor.Core.Logger.log4netConfig;
using CyteNor.Core.StringTools;
using CyteNor.Tests.Outils;
using ICSharpCode.SharpZipLib.Zip;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyteNor.Tests
{
    public class LogTests
    {
        /// <summary>
        /// This is computed once, when the class loads. Log file names carry the day as yyyyMMdd,
        /// and FichierLog and FichierDebug build the expected names from this value.
        /// </summary>
        private static readonly string Date = DateTime.Now.ToString("yyyyMMdd");

        /// <summary>
        /// This stays null until the first Configurer call and keeps that folder afterwards. C4 can
        /// therefore find the folder with the old files whichever test ran first.
        /// </summary>
        private static string _premierDossier;

        /// <summary>
        /// Configure les deux logs comme Bootstrapper, dans un dossier donné ou nouveau. La configuration se fait
        /// dans un thread qui se termine, comme le thread principal d'un programme. La première configuration du
        /// processus lance le thread de purge : son dossier reçoit d'anciens fichiers et le thread qui configure
        /// vit jusqu'à leur archivage.
        /// </summary>
        internal static string Configurer(string dossier = null)
        {
            // Without an argument, each call gets its own new folder, so one test never reads
            // lines written by another.
            dossier = dossier ?? Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            var premiere = _premierDossier == null;
            if (premiere)
            {
                _premierDossier = dossier;
                SemerAnciensFichiers(dossier);
            }
            var thread = new Thread(() =>
            {
                // The previous test's configuration is closed before the new one is set up; C5
                // shows that Log writes nowhere once the loggers are closed.
                LogManager.CloseAllLogger();
                // The main log writes App_<date>.log with application name "Tests", which C1 finds
                // in the CSV; the developer log writes Debug_<date>.log in the same folder.
                CoreConfiguration.Create()
                                 .Log()
                                 .ConfigureLogForLog4net(dossier, "App", false, "Tests")
                                 .ConfigureDeveloperLogForLog4net(cheminDossiersLogs: dossier, nomApplication: "Debug");
                // Only on the first call, this polls for the backup folder up to 200 times at 50
                // ms, about 10 s. If the folder never appears the thread ends anyway, and C4 then
                // fails.
                for (var essai = 0; premiere && essai < 200 && !Directory.Exists(Path.Combine(dossier, "backup")); essai++)
                {
                    Thread.Sleep(50);
                }
            });
            thread.Start();
            // Join returns only after the configuration is done and, on the first call, after the
            // wait for the backup folder.
            thread.Join();
            return dossier;
        }

        private static void SemerAnciensFichiers(string dossier)
        {
            Directory.CreateDirectory(dossier);
            foreach (var fichier in new[] { "App_20200101.log.001", "App_20200102.log.002", "Autre_20200101.log.001" })
            {
                File.WriteAllText(Path.Combine(dossier, fichier), "ancienne ligne");
                // Both App files match the application prefix but differ in age (200 days and 10
                // days), and the Autre file has another prefix. C4 expects only the 200-day-old
                // App file to be archived.
                File.SetLastWriteTime(Path.Combine(dossier, fichier), DateTime.Now.AddDays(fichier == "App_20200102.log.002" ? -10 : -200));
            }
        }

        internal static string FichierLog(string dossier)
        {
            return Path.Combine(dossier, "App_" + Date + ".log");
        }

        private static string FichierDebug(string dossier)
        {
            return Path.Combine(dossier, "Debug_" + Date + ".log");
        }

        private static string Lire(string fichier)
        {
            if (!File.Exists(fichier))
            {
                return string.Empty;
            }
            // FileShare.ReadWrite lets the file be read while the appender still holds it open for
            // writing.
            using (var flux = new FileStream(fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var memoire = new MemoryStream())
            {
                flux.CopyTo(memoire);
                // The text is returned as it is, byte-order mark included; C1 and C1_LEntete
                // depend on seeing it.
                return Encoding.UTF8.GetString(memoire.ToArray());
            }
        }

        /// <summary>
        /// Les lignes sont écrites par une tâche de fond : attend que le fichier contienne le texte.
        /// </summary>
        internal static string Attendre(string fichier, string texte)
        {
            // This polls up to 100 times at 50 ms, about 5 s, and stops as soon as the text
            // appears; after that Assert.Contains reports the failure with the file content.
            for (var essai = 0; essai < 100 && !Lire(fichier).Contains(texte); essai++)
            {
                Thread.Sleep(50);
            }
            var contenu = Lire(fichier);
            Assert.Contains(texte, contenu);
            return contenu;
        }

        private static int Occurrences(string contenu, string texte)
        {
            // The number of pieces minus one counts non-overlapping occurrences: "x Date;Niveau;
            // y" splits into 2 pieces, giving 1.
            return contenu.Split(new[] { texte }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void C1_UneLigneCsvParAppelSousUnEnteteUnique()
        {
            var dossier = Configurer();

            Log.Info(MessageFormat.Create("info {0}", 1));
            Log.Warn(MessageFormat.Create("avertissement"));
            Log.Error(MessageFormat.Create("erreur"), new InvalidOperationException("cause"));
            DeveloperLog.Debug(MessageFormat.Create("debug seulement"));
            Log.Critical(MessageFormat.Create("critique"));
            // The plain log4net line is written last and is the one waited for; the earlier lines
            // are then expected to be present already.
            log4net.LogManager.GetLogger(typeof(LogTests)).Fatal("fatale");

            var contenu = Attendre(FichierLog(dossier), "fatale");
            // The byte-order mark is removed first, so that lines[0] starts with the header.
            var lignes = contenu.TrimStart('\uFEFF').Split('\n');
            Assert.StartsWith("Date;Niveau;Code d'erreur;Type d'erreur;Application;Module;", lignes[0]);
            Assert.Equal(1, Occurrences(contenu, "Date;Niveau;"));
            // The expected line is INFO, error code 0, type Code, application Tests, two (null)
            // fields, the machine name, the formatted message with its argument, and the logger
            // named after the calling class.
            Assert.Matches("^\"[^\"]+\";\"INFO\";\"0\";\"Code\";\"Tests\";\"\\(null\\)\";\"\\(null\\)\";\"" + Environment.MachineName + "\";\"[^\"]+\";\"info 1\";\"CyteNor.Tests.LogTests\";", lignes[1]);
            Assert.Contains("\"WARN\";", contenu);
            Assert.Contains("\"erreur\";\"CyteNor.Tests.LogTests\";", contenu);
            // The exception message and the full exception text go in separate columns.
            Assert.Contains("\"cause\";\"System.InvalidOperationException: cause", contenu);
            Assert.Contains("\"CRITICAL\";", contenu);
            Assert.Contains("\"FATAL\";", contenu);
            Assert.DoesNotContain("debug seulement", contenu);
        }

        [Fact]
        public void C1_LEnteteNEstPasRepeteQuandLeFichierExisteDeja()
        {
            var dossier = Configurer();
            Log.Info(MessageFormat.Create("premier démarrage"));
            Attendre(FichierLog(dossier), "premier démarrage");

            // Configuring the same folder again must append to the existing file: the header and
            // the byte-order mark each appear only once.
            Configurer(dossier);
            Log.Info(MessageFormat.Create("second démarrage"));

            var contenu = Attendre(FichierLog(dossier), "second démarrage");
            Assert.Equal(1, Occurrences(contenu, "Date;Niveau;"));
            Assert.Equal(1, Occurrences(contenu, "\uFEFF"));
            Assert.Contains("premier démarrage", contenu);

            // The file is locked exclusively for 300 ms while a line is logged. The test expects
            // that line to appear once the lock is released, so a locked file must not make the
            // line disappear.
            using (new FileStream(FichierLog(dossier), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Log.Info(MessageFormat.Create("pendant le verrou"));
                Thread.Sleep(300);
            }
            Attendre(FichierLog(dossier), "pendant le verrou");
        }

        [Fact]
        public void C2_LeLogDeveloppeurNEcritQueLorsquIlEstActif()
        {
            var dossier = Configurer();
            // Configurer's call to ConfigureDeveloperLogForLog4net leaves the developer log
            // active.
            Assert.True(LogManager.IsActiveDeveloperLog());

            DeveloperLog.Debug(MessageFormat.Create("ligne-active"));
            LogManager.DesactiverDeveloperLog();
            Assert.False(LogManager.IsActiveDeveloperLog());
            // A line sent while the developer log is off must not reach the file, even after it is
            // turned back on.
            DeveloperLog.Debug(MessageFormat.Create("ligne-desactivee"));
            LogManager.ActiverDeveloperLog();
            DeveloperLog.Debug(MessageFormat.Create("ligne-reactivee"));
            Log.Info(MessageFormat.Create("ligne-info"));

            var contenu = Attendre(FichierDebug(dossier), "ligne-reactivee");
            Assert.Contains("\"DEBUG\";\"0\";\"Code\";\"Tests\";", contenu);
            Assert.Contains("ligne-active", contenu);
            Assert.DoesNotContain("ligne-desactivee", contenu);
            Attendre(FichierLog(dossier), "ligne-info");
            // Log.Info goes only to the main file, never to the debug file.
            Assert.DoesNotContain("ligne-info", Lire(FichierDebug(dossier)));
        }

        /// <summary>
        /// This method only serves as the target of the MonitorContext expression; its argument
        /// lets C3 check how argument values are written.
        /// </summary>
        private void MethodeSuivie(int valeur)
        {
        }

        [Fact]
        public void C3_MonitorContextEcritLEntreeEtLaSortie()
        {
            var dossier = Configurer();

            // The entry line comes from the constructor and the exit line from Dispose, both in
            // the debug file, with each argument written as name:='value'.
            using (new MonitorContext(() => MethodeSuivie(42)))
            {
            }

            var contenu = Attendre(FichierDebug(dossier), "Sortie de la méthode MethodeSuivie");
            Assert.Contains("Entrée dans la méthode MethodeSuivie", contenu);
            Assert.Contains("MethodeSuivie(valeur:='42')", contenu);
        }

        [Fact]
        public void C3_UneExpressionQuiNEstPasUneMethodeEstLoggeeSansLigneDeSortie()
        {
            var dossier = Configurer();

            // An expression that is not a method call is reported in the main log, and Dispose
            // then writes no exit line.
            using (new MonitorContext(() => new object()))
            {
            }

            Attendre(FichierLog(dossier), "n'est pas de type méthode");
            Assert.DoesNotContain("Sortie de la méthode", Lire(FichierDebug(dossier)));
        }

        [Fact]
        public void C4_LeThreadDePurgeArchiveLesAnciensFichiersCorrespondants()
        {
            // The call makes sure the first configuration has run even if C4 runs first; the
            // folder checked is always the first one, not this call's own folder.
            Configurer();
            var dossier = _premierDossier;

            Assert.False(File.Exists(Path.Combine(dossier, "App_20200101.log.001")));
            Assert.True(File.Exists(Path.Combine(dossier, "App_20200102.log.002")));
            Assert.True(File.Exists(Path.Combine(dossier, "Autre_20200101.log.001")));
            // Single requires exactly one archive, and it must hold only the old App file.
            var archive = Directory.GetFiles(Path.Combine(dossier, "backup"), "backupLog_*.zip").Single();
            using (var zip = new ZipFile(archive))
            {
                Assert.Equal(new[] { "App_20200101.log.001" }, zip.Cast<ZipEntry>().Select(e => e.Name).ToArray());
            }
        }

        [Fact]
        public void C5_LaFermetureEcritLaDerniereLigneEtRevientAuLoggerVide()
        {
            var dossier = Configurer();
            Log.Info(MessageFormat.Create("dernière ligne"));
            DeveloperLog.Debug(MessageFormat.Create("dernière ligne debug"));

            // The file is read right away, without Attendre, so closing must already have written
            // the pending lines and the closing line to both files.
            LogManager.CloseAllLogger();

            var contenu = Lire(FichierLog(dossier));
            Assert.Contains("dernière ligne", contenu);
            Assert.Contains("CloseLogger: Fermeture du logger", contenu);
            Assert.Contains("CloseLogger: Fermeture du logger de debug", Lire(FichierDebug(dossier)));
            Assert.False(LogManager.IsActiveDeveloperLog());

            Log.Info(MessageFormat.Create("après fermeture"));
            // After closing, Log is expected to go to a logger that writes nothing, so 300 ms
            // later the line is still absent.
            Thread.Sleep(300);
            Assert.DoesNotContain("après fermeture", Lire(FichierLog(dossier)));
        }

        [Fact]
        public void C6_LesLignesAuDessusDuNiveauSontEnvoyeesAuServeur()
        {
            Configurer();
            // The local server answers 200 to every request and records each one for the checks
            // below.
            using (var serveur = new ServeurHttpDeTest((contexte, requete) => ServeurHttpDeTest.Repondre(contexte, 200, "text/plain", string.Empty)))
            {
                // With Warn as the threshold, the Info line must not be sent and the Error line
                // must be sent, with the licence key in a header and the version in the body.
                Log4NetCustomConfiguration.ConfigureClientToServerLogForLog4net(serveur.Url + "api/traces", "LICENCE-TEST", "1.2.3", Level.Warn);
                try
                {
                    Log.Info(MessageFormat.Create("info non envoyée"));
                    Log.Error(MessageFormat.Create("erreur <transmise>"));
                    for (var essai = 0; essai < 100 && serveur.Requetes.Count == 0; essai++)
                    {
                        Thread.Sleep(50);
                    }
                }
                finally
                {
                    // The finally block removes the appender even if the wait fails. The error
                    // logged afterwards must not be sent, and Single checks that only one request
                    // arrived within 500 ms.
                    Log4NetCustomConfiguration.UnconfigureClientToServerLogForLog4net();
                }
                Log.Error(MessageFormat.Create("erreur après retrait"));
                Thread.Sleep(500);

                var requete = serveur.Requetes.Single();
                Assert.Equal("POST", requete.Methode);
                Assert.Equal("LICENCE-TEST", requete.Entetes["CleLicence"]);
                var trace = JObject.Parse(requete.CorpsTexte);
                Assert.Equal("1.2.3", (string)trace["Version"]);
                Assert.Equal((int)LogOrigine.Client, (int)trace["Origine"]);
                // The message arrives in Contenu with its < and > escaped as &lt; and &gt;.
                Assert.Contains("erreur &lt;transmise&gt;", (string)trace["Contenu"]);
            }
        }

        [Fact]
        public void C7_C8_UneTableSqlInutilisableNAjouteAucunAppenderEtLeDitAuJournalDEvenements()
        {
            var journal = Path.Combine(Path.GetTempPath(), "evenements-" + Guid.NewGuid().ToString("N"));
            var precedent = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            // This variable makes Mono's event log store its entries as files under the given
            // folder, so the test can read them back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + journal);
            try
            {
                // Port 1 with a 2 s timeout makes the connection fail quickly. The test expects no
                // SQLAppender on the root logger and a message in the event log.
                Log4NetCustomConfiguration.ConfigureSQLLogForLog4net("Data Source=localhost,1;Connect Timeout=2;User ID=u;Password=p", "TraceLog", "1.0", Level.Error);

                Assert.Null(((Hierarchy)log4net.LogManager.GetRepository()).Root.GetAppender("SQLAppender"));
                var messages = string.Join("\n", Directory.GetFiles(journal, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains("La table TraceLog n'est pas utilisable", messages);

                LogManager.EventLogWriteEntry("CyteNor.Tests", "message de dernier recours", System.Diagnostics.EventLogEntryType.Warning);
                // A null source must not throw; the content of this entry is not checked.
                LogManager.EventLogWriteEntry(null, "source absente", System.Diagnostics.EventLogEntryType.Error);
                messages = string.Join("\n", Directory.GetFiles(journal, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
                Assert.Contains("message de dernier recours", messages);
            }
            finally
            {
                // The variable is restored even when an assertion fails, so later tests use the
                // previous event log setting.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", precedent);
            }
        }
    }
}
