/*
 * Runs UploadLogs.exe under mono as a separate process against the fixture's portal, then checks
 * its exit code and what reached the fixture's reception folder. Each run gets its own data
 * directory through XDG_DATA_HOME, where the tool writes its application log. The cases cover an
 * explicit folder, the "inot" and "iis" modes, a missing folder or empty file, and a portal
 * expecting another password.
 */
using System;
using System.Diagnostics;
using System.IO;
using CyteNor.Analytics.UploadLogs;
using CyteNor.Tests.Outils;
using Microsoft.Win32;
using Xunit;

namespace CyteNor.Tests
{
    /// <summary>
    /// UploadLogs lancé comme un utilisateur le lance, contre le stand-in du portail.
    /// </summary>
    [Collection("Portail")]
    public class UploadLogsTests
    {
        private readonly PortailAnalyticsFixture _portail;

        public UploadLogsTests(PortailAnalyticsFixture portail)
        {
            _portail = portail;
        }

        /// <summary>
        /// Lance UploadLogs.exe ; ses logs vont sous dossierDonnees (LocalApplicationData).
        /// </summary>
        private static ExitCode Lancer(string argument, string dossierDonnees)
        {
            // The executable path is quoted here, but argument is passed as given, so callers
            // quote folder paths themselves.
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", PortailAnalyticsFixture.Chemin("UploadLogs.exe"), argument)) { UseShellExecute = false };
            // Under mono, LocalApplicationData resolves beneath XDG_DATA_HOME, which sends the
            // tool's logs into dossierDonnees.
            info.EnvironmentVariables["XDG_DATA_HOME"] = dossierDonnees;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // A run longer than 60 seconds fails the test instead of hanging it.
                Assert.True(process.WaitForExit(60000));
                return (ExitCode)process.ExitCode;
            }
        }

        private string EcrireFichier(string dossier, string contenu)
        {
            var chemin = Path.Combine(dossier, Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(chemin, contenu);
            return chemin;
        }

        private void AssertRecu(string fichier)
        {
            // The file must arrive byte for byte, under the same name, in the reception folder.
            Assert.Equal(File.ReadAllBytes(fichier), File.ReadAllBytes(Path.Combine(_portail.DossierReception, Path.GetFileName(fichier))));
        }

        [Fact]
        public void P1_UnDossierEstEnvoyeEtLeLogApplicatifEstEcrit()
        {
            var dossier = DossierTemporaire.Nouveau("uploadlogs");
            var donnees = DossierTemporaire.Nouveau("uploadlogs");
            var premier = EcrireFichier(dossier, "première ligne de log");
            // 70000 bytes, more than 64 KiB, next to a one-line file.
            var second = EcrireFichier(dossier, new string('x', 70000));

            Assert.Equal(ExitCode.Success, Lancer("\"" + dossier + "\"", donnees));

            AssertRecu(premier);
            AssertRecu(second);
            // The application log is expected under the data directory, named with today's date in
            // yyyyMMdd form.
            var log = Path.Combine(donnees, "CyteNor", "Analytics", "Log", "Analytics_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.True(File.Exists(log));
        }

        [Fact]
        public void P2_InotLitLeDossierDansLeRegistre()
        {
            var installation = DossierTemporaire.Nouveau("uploadlogs");
            var fichier = EcrireFichier(Directory.CreateDirectory(Path.Combine(installation, "iNot")).FullName, "log iNot");
            // In "inot" mode the tool reads InstallLocation from this key and uploads the iNot
            // folder beneath it; the key is removed in finally.
            using (var cle = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CyteNor\RedactionActe\iNot"))
            {
                cle.SetValue("InstallLocation", installation);
            }

            try
            {
                Assert.Equal(ExitCode.Success, Lancer("inot", DossierTemporaire.Nouveau("uploadlogs")));
                AssertRecu(fichier);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\CyteNor\RedactionActe\iNot", false);
            }
        }

        [Fact]
        public void P3_LeDossierIisEstAbsentIci()
        {
            // No IIS log folder exists on this host, so the run ends with FailToPostDocument.
            Assert.Equal(ExitCode.FailToPostDocument, Lancer("iis", DossierTemporaire.Nouveau("uploadlogs")));
        }

        [Fact]
        public void DossierAbsentOuFichierVide_EchecSansEnvoi()
        {
            Assert.Equal(ExitCode.FailToPostDocument, Lancer("\"" + Path.Combine(DossierTemporaire.Nouveau("uploadlogs"), "absent") + "\"", DossierTemporaire.Nouveau("uploadlogs")));

            var dossier = DossierTemporaire.Nouveau("uploadlogs");
            var vide = EcrireFichier(dossier, string.Empty);
            Assert.Equal(ExitCode.FailToPostDocument, Lancer("\"" + dossier + "\"", DossierTemporaire.Nouveau("uploadlogs")));
            // The empty file must not have been received.
            Assert.False(File.Exists(Path.Combine(_portail.DossierReception, Path.GetFileName(vide))));
        }

        [Fact]
        public void MauvaisMotDePasse_EchecSansEnvoi()
        {
            var dossier = DossierTemporaire.Nouveau("uploadlogs");
            var fichier = EcrireFichier(dossier, "refusé");
            // Restarting the portal with another password makes the tool's credentials fail;
            // finally restores the fixture's password for the other tests in the collection.
            _portail.Demarrer(PortailAnalyticsFixture.Login, "UnAutreMotDePasse");
            try
            {
                Assert.Equal(ExitCode.FailToPostDocument, Lancer("\"" + dossier + "\"", DossierTemporaire.Nouveau("uploadlogs")));
            }
            finally
            {
                _portail.Demarrer(PortailAnalyticsFixture.Login, PortailAnalyticsFixture.MotDePasse);
            }
            Assert.False(File.Exists(Path.Combine(_portail.DossierReception, Path.GetFileName(fichier))));
        }
    }
}
