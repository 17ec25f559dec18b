/*
 * Exercises the portal proxies resolved from the Windsor container that TestApiConfiguration
 * builds, against the server held by the shared PortailAnalyticsFixture and, in one case, a local
 * ServeurHttpDeTest. Successes must come back as valid results. Business refusals, HTTP errors and
 * an unreachable server must come back as invalid results carrying the status code, method, URL
 * and a message from GetMessageErreurParCodeErreur. Further cases cover credentials read from a
 * token and from the registry, and proxy detection off the internal network.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using CyteNor.Analytics.Portail.Proxies;
using CyteNor.Analytics.Portail.Ressource;
using CyteNor.Analytics.UploadLogs;
using CyteNor.Core.BusinessTools;
using CyteNor.Core.WebCore.Token;
using CyteNor.Tests.Outils;
using Microsoft.Win32;
using Xunit;

namespace CyteNor.Tests
{
    /// <summary>
    /// Proxies du portail, joints par Windsor comme le fait le programme, contre le stand-in.
    /// </summary>
    [Collection("Portail")]
    public class ProxiesTests
    {
        private readonly AnalyticsServeurProxies _proxies;

        public ProxiesTests(PortailAnalyticsFixture portail)
        {
            // The fixture's login and URL configure the container, so the proxies are wired as in
            // the program; xUnit builds a new instance, and so a new container, for each test.
            var configuration = new TestApiConfiguration().ConfigureIoC(true)
                                                          .SetUtilisateur(PortailAnalyticsFixture.Login, PortailAnalyticsFixture.MotDePasse)
                                                          .SetUrlServeur(PortailAnalyticsFixture.Url);
            _proxies = configuration.Container.Resolve<AnalyticsServeurProxies>();
        }

        /// <summary>
        /// Writes contenu to a new temp file and builds an upload DTO for it. Md5 defaults to the
        /// file's MD5 as uppercase hex with the dashes of BitConverter removed, for example bytes
        /// AB 01 give "AB-01" and then "AB01"; passing md5 overrides it to provoke a checksum
        /// refusal.
        /// </summary>
        private static UploadDocumentDto Document(string contenu, string md5 = null)
        {
            var chemin = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(chemin, contenu);
            using (var algorithme = MD5.Create())
            {
                return new UploadDocumentDto { IdDocument = 1, Md5 = md5 ?? BitConverter.ToString(algorithme.ComputeHash(File.ReadAllBytes(chemin))).Replace("-", string.Empty), CheminSource = chemin };
            }
        }

        [Fact]
        public void A1_A2_UnDocumentEnvoyeSeRelitParSonId()
        {
            var document = Document("contenu envoyé");

            // Post uploads the file at CheminSource, and the id it returns is then read back with
            // Get.
            var envoi = _proxies.Logs.Post(document);

            Assert.True(envoi.IsValid);
            Assert.Equal(document.Md5, envoi.Valeur.Md5);
            var lecture = _proxies.Logs.Get(envoi.Valeur.IdDocument);
            Assert.True(lecture.IsValid);
            Assert.Equal(envoi.Valeur.IdDocument, lecture.Valeur.Id);
            // The document is reported under the uploaded file's name, here the GUID-based temp
            // name.
            Assert.Equal(Path.GetFileName(document.CheminSource), lecture.Valeur.Nom);
        }

        [Fact]
        public void A1_RefusMetierEtRefusHttpDonnentUnResultatInvalide()
        {
            // "00" cannot match the content's MD5, so the refusal arrives as a
            // ValidationMetierException whose text mentions MD5.
            var metier = _proxies.Logs.Post(Document("contenu", "00"));
            Assert.IsType<ValidationMetierException>(metier.InnerException);
            Assert.Contains("MD5", metier.ValidationMetier.ToDisplayedString());

            // Explicit credentials with a wrong password replace the configured ones for this
            // call; the result carries status 503 and the unavailable-service message.
            var refus = _proxies.Logs.Post(Document("contenu"), new NetworkCredential(PortailAnalyticsFixture.Login, "faux"));
            Assert.False(refus.IsValid);
            Assert.Equal(503, refus.ContextHttpValidationMetier.StatusCode);
            Assert.StartsWith("Service non disponible", refus.InnerException.Message);
        }

        [Fact]
        public void A2_IdInconnu_ResultatInvalideAvecLeMessageDuCodeEtLeContexte()
        {
            var resultat = _proxies.Logs.Get(99999);

            Assert.False(resultat.IsValid);
            // The expected text is built by the same static mapper from the server's detail, so
            // the test follows any rewording of the 404 message.
            Assert.Equal(AnalyticsServeurProxies.GetMessageErreurParCodeErreur(404, "Aucun document d'id 99999"), resultat.InnerException.Message);
            Assert.Equal(404, resultat.ContextHttpValidationMetier.StatusCode);
            Assert.Equal("GET", resultat.ContextHttpValidationMetier.Method);
            Assert.Contains("api/V1/Logs/Get", resultat.ContextHttpValidationMetier.Url);
        }

        [Fact]
        public void A2_CorpsValidationMetier_ErreurMetierDansLeResultat()
        {
            // This local server answers 400 with a JSON body shaped like ValidationMetier, whose
            // Messages must surface as a business error.
            using (var serveur = new ServeurHttpDeTest((contexte, requete) =>
                ServeurHttpDeTest.Repondre(contexte, 400, "application/json", "{\"Messages\":[\"Id refusé\"]}")))
            {
                // SetUrl is a static setter, so it also redirects the proxies already resolved in
                // the constructor to this local server.
                SimpleWaAnalyticsContexteServeurService.SetUrl(serveur.Url);

                var resultat = _proxies.Logs.Get(1);

                Assert.False(resultat.IsValid);
                Assert.True(resultat.HasErreurMetier);
                Assert.Contains("Id refusé", resultat.ValidationMetier.Messages);
            }
        }

        [Fact]
        public void A3_LeTestRenvoieLeLoginDeLAppelant()
        {
            var resultat = _proxies.Test.Get(7);

            Assert.True(resultat.IsValid);
            Assert.Equal(7, resultat.Valeur.Id);
            Assert.Equal(PortailAnalyticsFixture.Login, resultat.Valeur.Nom);
        }

        [Fact]
        public void A3_SansServeur_MessageDuCode503()
        {
            // Nothing listens on port 1 of localhost, so the connection fails and the proxy
            // reports status 503.
            SimpleWaAnalyticsContexteServeurService.SetUrl("http://localhost:1");

            var resultat = _proxies.Test.Get(1);

            Assert.False(resultat.IsValid);
            Assert.Equal(503, resultat.ContextHttpValidationMetier.StatusCode);
            Assert.StartsWith("Service non disponible. Merci de nous contacter s'il vous plaît", resultat.InnerException.Message);
        }

        [Fact]
        public void A4_GetByLink()
        {
            // GetByLink takes a complete URL, query string included, instead of building it from a
            // route.
            var valide = _proxies.GetByLink<TestDto>(PortailAnalyticsFixture.Url + "/api/V1/Test/Get?id=3");
            Assert.True(valide.IsValid);
            Assert.Equal(3, valide.Valeur.Id);

            var invalide = _proxies.GetByLink<TestDto>(PortailAnalyticsFixture.Url + "/api/V1/Logs/Get?id=99999");
            Assert.False(invalide.IsValid);
            // Unlike Logs.Get, the invalid result's message here is the server's raw detail and
            // not the mapper's text.
            Assert.Equal("Aucun document d'id 99999", invalide.InnerException.Message);
        }

        [Fact]
        public void A5_MessageParCodeErreur()
        {
            // 504 and 403 give fixed texts whatever the detail; for 404 the mapper appends two
            // newlines, a support instruction, a newline and the detail.
            Assert.Equal("une error timeout hors délai, merci de nous contacter l'il vous plaît", AnalyticsServeurProxies.GetMessageErreurParCodeErreur(504, null));
            Assert.Equal("Utilisateur non habilité à accéder à cette zone.", AnalyticsServeurProxies.GetMessageErreurParCodeErreur(403, ""));
            var nl = Environment.NewLine;
            Assert.Equal("Retour du serveur non reconnu. Merci de nous contacter s'il vous plaît" + nl + nl
                         + "Veuillez contacter le support technique en indiquant le détail ci dessous." + nl + "détail",
                         AnalyticsServeurProxies.GetMessageErreurParCodeErreur(404, "détail"));
        }

        [Fact]
        public void A6_IdentifiantsDepuisUnJetonEtLeRegistre()
        {
            var service = new SimpleWaAnalyticsUtilisateurCourantService();
            var jeton = TokenAuthentification.Create("Registre", "secret").Valeur.TokenEncrypte;
            try
            {
                // The true flag also stores the token in the registry, where GetTokenFromRegistre
                // reads it back.
                SimpleWaAnalyticsUtilisateurCourantService.SetCredentials(jeton, true);
                Assert.Equal("Registre", ((NetworkCredential)service.GetCredentials()).UserName);
                Assert.Equal(jeton, SimpleWaAnalyticsUtilisateurCourantService.GetTokenFromRegistre());

                // Without the flag only the in-memory credentials change; SetCredentialsRegistre
                // then reloads the stored token, bringing back the password "secret".
                SimpleWaAnalyticsUtilisateurCourantService.SetCredentials(TokenAuthentification.Create("Autre", "x").Valeur.TokenEncrypte);
                Assert.True(SimpleWaAnalyticsUtilisateurCourantService.SetCredentialsRegistre());
                Assert.Equal("secret", ((NetworkCredential)service.GetCredentials()).Password);

                // An unreadable token and a blank one are both ignored: neither the current user
                // nor the stored token changes.
                SimpleWaAnalyticsUtilisateurCourantService.SetCredentials("jeton abîmé", true);
                SimpleWaAnalyticsUtilisateurCourantService.SetCredentials("  ", true);
                Assert.Equal("Registre", ((NetworkCredential)service.GetCredentials()).UserName);
                Assert.Equal(jeton, SimpleWaAnalyticsUtilisateurCourantService.GetTokenFromRegistre());
            }
            finally
            {
                // The stored value is removed even when an assertion fails; false means no error
                // if it is already gone.
                using (var cle = Registry.LocalMachine.OpenSubKey(SimpleWaAnalyticsUtilisateurCourantService.GENAPIKEY, true))
                {
                    cle.DeleteValue(SimpleWaAnalyticsUtilisateurCourantService.USERTOKENVALUE, false);
                }
            }
            // Once the value is gone the registry read gives an empty string and the reload
            // reports false.
            Assert.Equal(string.Empty, SimpleWaAnalyticsUtilisateurCourantService.GetTokenFromRegistre());
            Assert.False(SimpleWaAnalyticsUtilisateurCourantService.SetCredentialsRegistre());
        }

        [Fact]
        public void A7_HorsReseauInterne_AucunProxy()
        {
            var service = new ProxyNotairesService();

            Assert.Null(service.GetProxySiNecessaire());
            Assert.False(service.PosteConnecteSurReal());
        }
    }
}
