/*
 * Tests the system helpers on a Unix-like host: registry access through RegistreService, process
 * launching, elevation and terminal-session checks, reflection helpers that describe a call for
 * logs, file and directory tools, Windows SIDs and rights, and a thread-safe collection with the
 * Windsor service locator. Several expectations follow from that host, such as /bin/sh being
 * present, an unknown OS version and no domain SID. The registry test creates its own key and
 * deletes it in a finally block.
 */
extern alias CoreCyteNor;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using CommonServiceLocator.WindsorAdapter;
using CyteNor.Core.FileAndDirectoryTools;
using CyteNor.Core.SystemTools;
using Microsoft.Win32;
using CyteNor.Tests.Outils;
using Xunit;

namespace CyteNor.Tests
{
    public class SystemToolsTests
    {
        private const string CLE = @"SOFTWARE\CyteNor\Tests";

        [Fact]
        public void C30_RegistreCreerEcrireLire()
        {
            var registre = new RegistreService();
            try
            {
                // Each RegistreService call returns a result instead of throwing, so the test
                // checks IsValid or Valeur.
                Assert.True(registre.CreateSubKey(RegistryHive.LocalMachine, CLE).IsValid);
                Assert.True(registre.SetValue(RegistryHive.LocalMachine, CLE, "Nom", "valeur").IsValid);

                Assert.True(registre.EstCeQueLaCleExiste(RegistryHive.LocalMachine, CLE).Valeur);
                Assert.Equal("valeur", registre.GetValue(RegistryHive.LocalMachine, CLE, "Nom", null).Valeur);
                // A missing value yields the supplied default.
                Assert.Equal("défaut", registre.GetValue(RegistryHive.LocalMachine, CLE, "Absent", "défaut").Valeur);
                using (var parent = registre.OpenKey(RegistryHive.LocalMachine, @"SOFTWARE\CyteNor", false).Valeur)
                {
                    Assert.True(registre.OpenSubKey(parent, "Tests", false).IsValid);
                    // A missing subkey gives an invalid result wrapping KeyNotFoundException.
                    Assert.IsType<KeyNotFoundException>(registre.OpenSubKey(parent, "Absente", false).InnerException);
                }
            }
            finally
            {
                // Removes the whole test key even after a failure; false suppresses the error if
                // the key does not exist.
                Registry.LocalMachine.DeleteSubKeyTree(CLE, false);
            }
            // After deletion each of the calls below fails softly: existence is false, OpenKey and
            // SetValue are invalid, and GetValue falls back to the default.
            Assert.False(registre.EstCeQueLaCleExiste(RegistryHive.LocalMachine, CLE).Valeur);
            Assert.IsType<KeyNotFoundException>(registre.OpenKey(RegistryHive.LocalMachine, CLE, false).InnerException);
            Assert.False(registre.SetValue(RegistryHive.LocalMachine, CLE, "Nom", "valeur").IsValid);
            Assert.Equal("défaut", registre.GetValue(RegistryHive.LocalMachine, CLE, "Nom", "défaut").Valeur);
        }

        [Fact]
        public void C31_LancerUnProcessus()
        {
            var service = new ProcessService();

            // Exit code 0 makes the result valid; "exit 3" gives an invalid result that still
            // exposes ExitCode 3.
            var succes = service.LaunchProcess("/bin/sh", "-c \"echo sortie\"", true, false);
            var echec = service.LaunchProcess("/bin/sh", "-c \"exit 3\"", true, false);

            Assert.True(succes.IsValid);
            Assert.Equal(0, succes.Valeur.ExitCode);
            Assert.False(echec.IsValid);
            Assert.Equal(3, echec.Valeur.ExitCode);
            // A missing executable yields an invalid result instead of an exception.
            Assert.False(service.LaunchProcess("/chemin/absent", "", true, false).IsValid);
            // cat without arguments reads standard input; running it on a task with a 10-second
            // wait makes a hanging launch fail the test instead of blocking it.
            var lecture = System.Threading.Tasks.Task.Run(() => service.LaunchProcess("/bin/cat", "", true, false));
            Assert.True(lecture.Wait(10000) && lecture.Result.IsValid);
        }

        [Fact]
        public void C32_C33_C34_Systeme()
        {
            // Elevation is expected to mean running as root here.
            Assert.Equal(Environment.UserName == "root", SystemeService.EstUnProcessEleveAvecDroitsAdministrateur());
            Assert.All(SystemeService.GetLocalIpv4Addresses(), ip => Assert.Equal(AddressFamily.InterNetwork, ip.AddressFamily));

            var precedent = Environment.GetEnvironmentVariable("sessionname");
            try
            {
                // "RDP-Tcp#3" must count as a terminal-server session and "Console" must not; the
                // previous value is restored in finally.
                Environment.SetEnvironmentVariable("sessionname", "RDP-Tcp#3");
                Assert.True(TerminalSessionChecker.IsTerminalServerSession());
                Environment.SetEnvironmentVariable("sessionname", "Console");
                Assert.False(TerminalSessionChecker.IsTerminalServerSession());
            }
            finally
            {
                Environment.SetEnvironmentVariable("sessionname", precedent);
            }

            Assert.Equal(OsVersion.Inconnu, OsVersionChecker.GetOsVersion());
        }

        /// <summary>
        /// Texte and Methode are call targets for the expression tests in C35.
        /// </summary>
        public string Texte { get { return "abcd"; } }

        public string Methode(int nombre, string texte)
        {
            return texte + nombre;
        }

        /// <summary>
        /// NoInlining keeps MethodeAppelee as its own stack frame, so GetMethodeAppelante can
        /// locate it and report the test method that called it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CyteNor.Core.Helpers.Resultat<ReflectionTools.MethodeExecuteeInformation> MethodeAppelee()
        {
            return ReflectionTools.GetMethodeAppelante("MethodeAppelee");
        }

        [Fact]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void C35_InformationsDeMethodePourLesLogs()
        {
            var nombre = 4;
            // The lambda captures nombre in a closure; extraction must evaluate it to 4.
            Expression<Action> appel = () => Methode(nombre, "a");

            var information = ReflectionTools.ExtractionDesInformationsDeLaMethode(appel);

            Assert.True(information.IsValid);
            Assert.Equal(typeof(SystemToolsTests), information.Valeur.TypeDeLaClasse);
            // Each argument is written as name:='value', separated by a space.
            Assert.Equal("Methode(nombre:='4' texte:='a')", information.Valeur.ToLogString());
            Assert.Equal(new object[] { 4, "a" }, ReflectionTools.ExtractionDesParametresEx((MethodCallExpression)appel.Body).Valeur.Values.ToArray());
            Expression<Action> membres = () => Methode(Texte.Length, Texte);
            // Arguments built from member access are evaluated too: Texte.Length gives 4 and Texte
            // gives "abcd".
            Assert.Equal(new object[] { 4, "abcd" }, ReflectionTools.ExtractionDesParametresEx((MethodCallExpression)membres.Body).Valeur.Values.ToArray());
            // A lambda whose body is not a method call gives an invalid result.
            Assert.False(ReflectionTools.ExtractionDesInformationsDeLaMethode(() => new object()).IsValid);
            Assert.Equal("nombre", ReflectionTools.GetNomPropriete(() => nombre));
            // The calling method's name is reported with its full type name as prefix.
            Assert.Equal(typeof(SystemToolsTests).FullName + ".C35_InformationsDeMethodePourLesLogs", MethodeAppelee().Valeur.NomDeLaMethode);

            var comparateur = new ExpressionEqualityComparer();
            Expression<Action> meme = () => Methode(nombre, "a");
            // Two separately built lambdas with the same call and captured variable compare equal
            // and hash alike.
            Assert.True(comparateur.Equals(appel, meme));
            Assert.Equal(comparateur.GetHashCode(appel), comparateur.GetHashCode(meme));
        }

        [Fact]
        public void C36_FichiersEtDossiers()
        {
            var dossier = DossierTemporaire.Nouveau("outils");
            File.WriteAllBytes(Path.Combine(dossier, "a.log"), new byte[] { 1, 2 });
            File.WriteAllText(Path.Combine(dossier, "b.txt"), "b");

            Assert.Equal(2, DirectoryTools.GetListeDesFichiersDansLeRepertoire(dossier).Valeur.Count);
            Assert.False(DirectoryTools.GetListeDesFichiersDansLeRepertoire(Path.Combine(dossier, "absent")).IsValid);
            Assert.Equal(new byte[] { 1, 2 }, FileTools.FichierToByteArray(Path.Combine(dossier, "a.log")).Valeur);
            Assert.Equal(new byte[] { 1, 2 }, FileTools.GetByteDepuisFichier(new FileInfo(Path.Combine(dossier, "a.log"))).Valeur);
            Assert.False(FileTools.FichierToByteArray(Path.Combine(dossier, "absent")).IsValid);

            // 30 days keeps the new .log, -2 yields an invalid result, and -1 then removes that
            // one .log file.
            Assert.Equal(0, DirectoryTools.SuppressionFichiersCreeAvantNombreDeJours(dossier, "*.log", 30).Valeur);
            Assert.False(DirectoryTools.SuppressionFichiersCreeAvantNombreDeJours(dossier, "*.log", -2).IsValid);
            Assert.Equal(1, DirectoryTools.SuppressionFichiersCreeAvantNombreDeJours(dossier, "*.log", -1).Valeur);
            // Only the .txt file remains, so the pattern limited deletion to *.log.
            Assert.Equal(new[] { "b.txt" }, Directory.GetFiles(dossier).Select(Path.GetFileName).ToArray());

            Assert.True(PathTools.PathIsValid(dossier));
            Assert.False(PathTools.PathIsValid(""));
        }

        [Fact]
        public void C37_C38_C39_GroupesEtDroitsWindows()
        {
            var domaine = new DomainToolsService();
            // S-1-1-0 is the well-known Everyone SID and S-1-5-32-544 the local Administrators
            // group; without a domain, GetDomainSid fails.
            Assert.Equal("S-1-1-0", domaine.GetEveryoneSid().Valeur.Value);
            Assert.Equal("S-1-5-32-544", domaine.GetLocalAdminsSid().Valeur.Value);
            Assert.False(domaine.GetDomainSid().IsValid);

            var droits = new FileSystemRightsService(domaine);
            Assert.Equal("S-1-1-0", droits.GetGroupeAVerifier(GroupeWindows.ToutLeMonde).Value);
            // An enum value outside the mapped groups throws ApplicationException instead of
            // returning a result.
            Assert.Throws<ApplicationException>(() => droits.GetGroupeAVerifier((GroupeWindows)99));
            // Domain administrators cannot be resolved without a domain, so the rights check is
            // invalid.
            Assert.False(droits.HasGroupDirectoryRights(Path.GetTempPath(), GroupeWindows.AdministrateursDuDomain, FileSystemRights.Read).IsValid);

            Assert.False(new ShareService().IsEveryoneGivenFullPermissionOnShare("partage").IsValid);
        }

        [Fact]
        public void C42_C43_CollectionSureEtLocalisateurDeServices()
        {
            var collection = new CoreCyteNor::Castle.Core.Internal.SimpleThreadSafeCollection<int>();
            // 1000 concurrent Adds of 0 to 999 must all land; removing 10 then succeeds once,
            // leaving 999 distinct items.
            System.Threading.Tasks.Parallel.For(0, 1000, collection.Add);
            Assert.True(collection.Remove(10));
            Assert.False(collection.Remove(10));
            Assert.Equal(999, collection.Count);
            Assert.Equal(999, collection.ToArray().Distinct().Count());

            var conteneur = new WindsorContainer();
            // The component is named "partages", so the locator resolves it both by type and by
            // that name, and lists exactly one instance.
            conteneur.Register(Component.For<IShareService>().ImplementedBy<ShareService>().Named("partages"));
            var localisateur = new WindsorServiceLocator(conteneur);
            Assert.IsType<ShareService>(localisateur.GetInstance<IShareService>());
            Assert.IsType<ShareService>(localisateur.GetInstance<IShareService>("partages"));
            Assert.Single(localisateur.GetAllInstances<IShareService>());
        }
    }
}
