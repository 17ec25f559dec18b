/*
 * Tests the HTTP client services against ServeurHttpDeTest instances, checking both the responses
 * decoded by RequestService and the requests the server recorded. The cases cover headers, licence
 * and basic authentication, JSON, BSON, text and byte responses, client and connection errors and
 * their logging, and content-type parsing. Multipart and form uploads, downloads with progress and
 * cancellation, and QueryString building and parsing are checked as well.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Castle.Windsor;
using CyteNor.Core.Configuration;
using CyteNor.Core.Web.Client.HttpRequest;
using CyteNor.Tests.Outils;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Xunit;

namespace CyteNor.Tests
{
    public class WebClientTests
    {
        public class Element
        {
            public int Id { get; set; }
            public string Nom { get; set; }
        }

        /// <summary>
        /// Builds a server that answers every request with the same text and status, declared as
        /// UTF-8 JSON.
        /// </summary>
        private static ServeurHttpDeTest ServeurJson(string json, int statut = 200)
        {
            return new ServeurHttpDeTest((contexte, requete) => ServeurHttpDeTest.Repondre(contexte, statut, "application/json; charset=utf-8", json));
        }

        [Fact]
        public void C21_C26_GetEtPostAvecEntetesLicenceEtCorpsJson()
        {
            var conteneur = new WindsorContainer();
            // Registers the web client services in the container and sets the licence sent in the
            // CleLicence header; finally clears it through the static RequestService.Licence.
            CoreConfiguration.Create().WebClient().Configure(conteneur).SetLicence("LICENCE-WEB");
            var service = conteneur.Resolve<IRequestService>();
            Assert.NotNull(conteneur.Resolve<IDownloadService>());
            Assert.NotNull(conteneur.Resolve<IUploadService>());
            Assert.NotNull(conteneur.Resolve<IUrlHelpersService>());
            try
            {
                using (var serveur = ServeurJson("{\"Id\":4,\"Nom\":\"élément\"}"))
                {
                    var lecture = service.Get<Element>(serveur.Url + "elements/4", credentials: new NetworkCredential("u", "p"));
                    // Post joins the base URL and the path and appends the query string with the
                    // space encoded as %20, as the recorded URL shows.
                    var envoi = service.Post<Element, Element>(serveur.Url, "/elements", new Element { Id = 5, Nom = "nouveau" }, new QueryString().Add("mode", "a b"));

                    Assert.True(lecture.IsValid);
                    Assert.Equal(200, lecture.StatusCode);
                    Assert.Equal("élément", lecture.Valeur.Nom);
                    // ContentType leaves out the charset parameter the server sent.
                    Assert.Equal("application/json", lecture.ContentType);
                    Assert.True(envoi.IsValid);
                    // Requests are recorded in order: index 0 is the GET, index 1 the POST.
                    var get = serveur.Requetes[0];
                    Assert.Equal("GET", get.Methode);
                    Assert.Equal("application/json, text/plain", get.Entetes["Accept"]);
                    Assert.Equal("utf-8", get.Entetes["Accept-Charset"]);
                    Assert.Equal("LICENCE-WEB", get.Entetes["CleLicence"]);
                    // Basic authentication carries base64 of "u:p" in UTF-8.
                    Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("u:p")), get.Entetes["Authorization"]);
                    var post = serveur.Requetes[1];
                    Assert.Equal("/elements?mode=a%20b", post.Url);
                    Assert.Equal("application/json; charset=utf-8", post.Entetes["Content-Type"]);
                    Assert.Equal(5, JsonConvert.DeserializeObject<Element>(post.CorpsTexte).Id);
                }
            }
            finally
            {
                // Licence is static, so it is reset here; the next test checks that no CleLicence
                // header is sent.
                RequestService.Licence = null;
            }
        }

        [Fact]
        public void C21_PutDeleteEtTypesDeReponse()
        {
            var service = new RequestService();
            byte[] bson;
            // Element {9, "bson"} is serialized to BSON bytes for the "bson" route.
            using (var memoire = new MemoryStream())
            {
                using (var ecrivain = new BsonWriter(memoire))
                {
                    new JsonSerializer().Serialize(ecrivain, new Element { Id = 9, Nom = "bson" });
                }
                bson = memoire.ToArray();
            }
            using (var serveur = new ServeurHttpDeTest((contexte, requete) =>
            {
                // Paths ending in "bson" get BSON; every other path gets "réponse" encoded in
                // ISO-8859-1.
                if (requete.Url.EndsWith("bson"))
                {
                    ServeurHttpDeTest.Repondre(contexte, 200, "application/bson", bson);
                }
                else
                {
                    ServeurHttpDeTest.Repondre(contexte, 200, "text/plain; charset=iso-8859-1", Encoding.GetEncoding("iso-8859-1").GetBytes("réponse"));
                }
            }))
            {
                // The text is decoded with the declared ISO-8859-1 charset, a byte[] result gets
                // the raw bytes, and Element is read from the BSON reply.
                Assert.Equal("réponse", service.Put<Element, string>(serveur.Url + "texte", new Element()).Valeur);
                Assert.Equal(Encoding.GetEncoding("iso-8859-1").GetBytes("réponse"), service.Delete<byte[]>(serveur.Url, "octets", new QueryString()).Valeur);
                Assert.Equal("bson", service.Get<Element>(serveur.Url + "bson").Valeur.Nom);
                Assert.Equal(new[] { "PUT", "DELETE", "GET" }, serveur.Requetes.Select(r => r.Methode).ToArray());
                Assert.False(serveur.Requetes[0].Entetes.ContainsKey("CleLicence"));
                // Charset is taken from the response's content type.
                Assert.Equal("iso-8859-1", service.Put<Element, string>(serveur.Url + "texte", new Element()).Charset);
            }
        }

        [Fact]
        public void C21_C26_ErreurClientEtServeurAbsentSontLoggees()
        {
            // LogTests.Configurer returns the log folder; ConfigureLog(true, true) enables the
            // logging that is switched off again in finally.
            var dossier = LogTests.Configurer();
            var configuration = CoreConfiguration.Create().WebClient().ConfigureLog(true, true);
            var service = new RequestService();
            try
            {
                using (var serveur = ServeurJson("élément introuvable", 404))
                {
                    // The logged URL drops "?cache=0", as the expected log line shows.
                    var reponse = service.Get<Element>(serveur.Url + "elements/1?cache=0");

                    Assert.False(reponse.IsValid);
                    Assert.True(reponse.IsClientError);
                    Assert.Equal(404, reponse.StatusCode);
                    // For a client error the response body becomes ErrorMessage.
                    Assert.Equal("élément introuvable", reponse.ErrorMessage);
                    LogTests.Attendre(LogTests.FichierLog(dossier), "Erreur 404 sur " + serveur.Url + "elements/1 (GET): élément introuvable");
                }

                // Nothing listens on port 1, so the connection failure is reported as 503 and not
                // as a client error.
                var absent = service.Get<Element>("http://localhost:1/elements");
                Assert.False(absent.IsValid);
                Assert.False(absent.IsClientError);
                Assert.Equal(503, absent.StatusCode);
                LogTests.Attendre(LogTests.FichierLog(dossier), "Erreur 503 sur http://localhost:1/elements (GET)");
            }
            finally
            {
                configuration.ConfigureLog(false, false);
            }
        }

        [Fact]
        public void C21_CharsetEtTypeDeContenu()
        {
            // A missing charset falls back to utf-8, as does a charset with no media type before
            // it; quotes and the parameters after the charset are stripped.
            Assert.Equal("iso-8859-1", Reponse<string>.ExtractCharsetFromContentType("application/json; charset=iso-8859-1"));
            Assert.Equal("utf-8", Reponse<string>.ExtractCharsetFromContentType("application/json"));
            Assert.Equal("utf-8", Reponse<string>.ExtractCharsetFromContentType("charset=iso-8859-1"));
            Assert.Equal("iso-8859-1", Reponse<string>.ExtractCharsetFromContentType("text/plain; charset=\"iso-8859-1\"; format=flowed"));
            // Keeps the media type and drops the charset parameter.
            Assert.Equal("text/plain", Reponse<string>.ExtractOnlyContentTypeFromContentTypeAndCharset("text/plain; charset=utf-8"));
            Assert.Equal("application/bson", Reponse<string>.ExtractOnlyContentTypeFromContentTypeAndCharset("application/bson"));
        }

        [Fact]
        public void C22_LeCorpsMultipartContientChaquePartEtSaLongueurEstAnnoncee()
        {
            var fichier = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllBytes(fichier, Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray());
            var uploader = new RequestService().GetMultipartFichierUploader();
            uploader.AjouterParametre("simple", "valeur");
            uploader.AjouterParametreComplexe("complexe", new Element { Id = 3, Nom = "c" });
            uploader.AjouterFichier("données.bin", fichier, "application/octet-stream", "fichierBinaire");

            // The uploader takes only one file and rejects a second; parameter names must be
            // unique.
            Assert.Throws<InvalidOperationException>(() => uploader.AjouterFichier("second.bin", fichier, "application/octet-stream", "autre"));
            Assert.Throws<InvalidOperationException>(() => uploader.AjouterParametre("simple", "doublon"));

            using (var serveur = ServeurJson("\"reçu\""))
            {
                var reponse = uploader.UploadToSync<string>(serveur.Url + "upload");

                Assert.True(reponse.IsValid);
                var requete = serveur.Requetes.Single();
                // The announced Content-Length must equal the number of body bytes the server
                // received.
                Assert.Equal(requete.Corps.Length.ToString(), requete.Entetes["Content-Length"]);
                Assert.StartsWith("multipart/form-data; boundary=", requete.Entetes["Content-Type"]);
                var corps = Encoding.UTF8.GetString(requete.Corps);
                // Each part carries its own Content-Type: text for plain values, JSON for complex
                // ones.
                Assert.Contains("name=\"simple\"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nvaleur", corps);
                Assert.Contains("name=\"complexe\"\r\nContent-Type: application/json; charset=utf-8\r\n\r\n{\"Id\":3,\"Nom\":\"c\"}", corps);
                // The non-ASCII file name is percent-encoded from UTF-8: "é" becomes %C3%A9.
                Assert.Contains("name=\"fichierBinaire\"; filename=\"donn%C3%A9es.bin\"", corps);
            }

            var uploaderAsync = new MultipartFichierUploader();
            uploaderAsync.UploadTo<string>("http://localhost:1/");
            // Once an asynchronous upload has started, adding parameters throws.
            Assert.Throws<InvalidOperationException>(() => uploaderAsync.AjouterParametre("tard", "x"));
            // GetTempFileName creates an empty file, which AjouterFichier refuses.
            Assert.Throws<InvalidOperationException>(() => new MultipartFichierUploader().AjouterFichier("vide", Path.GetTempFileName(), "text/plain", "f"));
        }

        [Fact]
        public void C22_UnSecondEnvoiAvecLeMemeUploaderAnnonceSaPropreLongueur()
        {
            var uploader = new RequestService().GetMultipartFichierUploader();
            uploader.AjouterParametre("simple", "valeur");

            using (var serveur = ServeurJson("\"reçu\""))
            {
                Assert.True(uploader.UploadToSync<string>(serveur.Url + "upload").IsValid);
                Assert.True(uploader.UploadToSync<string>(serveur.Url + "upload").IsValid);

                // Both sends carry bodies of the same length, so reusing the uploader does not
                // grow the body.
                Assert.Equal(serveur.Requetes[0].Corps.Length, serveur.Requetes[1].Corps.Length);
            }
        }

        [Fact]
        public void C23_LeTelechargementEcritLeFichierEtRapporteLAvancementEnRemplacantUnFichierPlusLong()
        {
            // 300000 bytes cycling through 0 to 250.
            var contenu = Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray();
            using (var serveur = new ServeurHttpDeTest((contexte, requete) => ServeurHttpDeTest.Repondre(contexte, 200, "application/octet-stream", contenu)))
            {
                var destination = Path.GetTempFileName();
                // The destination starts with 500000 bytes, more than the download, so the
                // assertion checks the file ends exactly at the downloaded content.
                File.WriteAllBytes(destination, new byte[500000]);
                var pourcentages = new System.Collections.Generic.List<int>();

                var reponse = new DownloadService().Download(serveur.Url + "fichier", destination, CancellationToken.None, new Core.Helpers.Progress<int>(pourcentages.Add));

                Assert.True(reponse.IsValid);
                Assert.Equal(contenu, File.ReadAllBytes(destination));
                Assert.Equal(100, pourcentages.Last());
                // Progress values never decrease and end at 100.
                Assert.Equal(pourcentages.OrderBy(p => p), pourcentages);

                var annulation = new CancellationTokenSource();
                annulation.Cancel();
                // A token cancelled beforehand makes Download throw OperationCanceledException or
                // a subclass.
                Assert.ThrowsAny<OperationCanceledException>(() => new DownloadService().Download(serveur.Url + "fichier", Path.GetTempFileName(), annulation.Token));
            }
        }

        [Fact]
        public void C24_LeFormulaireEstEnvoyeUrlEncodeEnUtf8()
        {
            using (var serveur = ServeurJson("{\"Id\":1}"))
            {
                var formulaire = new FormRequestService();
                formulaire.AjouterParametre("nom", "Dupré & fils");
                // A null value is sent as an empty field, while a blank name is refused with an
                // invalid result.
                formulaire.AjouterParametre("vide", null);
                Assert.False(formulaire.AjouterParametre(" ", "x").IsValid);

                var reponse = formulaire.SendTo<Element>(serveur.Url + "formulaire");

                Assert.Equal(1, reponse.Valeur.Id);
                var requete = serveur.Requetes.Single();
                // UTF-8 URL-encoding: "é" becomes %c3%a9, spaces become "+", "&" becomes %26, and
                // fields keep their insertion order.
                Assert.Equal("nom=Dupr%c3%a9+%26+fils&vide=", requete.CorpsTexte);
                Assert.Equal(FormRequestService.CONTENT_TYPE_FORM_URL_ENCODED, requete.Entetes["Content-Type"]);
            }
        }

        [Fact]
        public void C25_QueryString()
        {
            var query = new QueryString().Add("a", "x y").Add("vide", "").AddBool("b", true).AddDate("d", new DateTime(2020, 1, 31, 14, 5, 9)).AddDate("n", (DateTime?)null);

            // Empty and null values are left out, true becomes 1, dates are written to the second
            // with colons encoded as %3A, and spaces become %20.
            Assert.Equal("?a=x%20y&b=1&d=2020-01-31T14%3A05%3A09", query.ToString());
            Assert.Equal(string.Empty, new QueryString().ToString());
            // Parsing keeps only parameters with a non-empty value, so r and s are dropped; a
            // string without a leading "?" throws FormatException.
            Assert.Equal(new[] { "p", "q" }, new QueryString("?p=1&q=2&r&s=").GetParameters().Keys.ToArray());
            Assert.Throws<FormatException>(() => new QueryString("p=1"));
        }

        [Fact]
        public void C25_UneQueryStringLueGardeSesValeursEchappees()
        {
            // Values that are already escaped are kept as they are, and a repeated key is merged
            // into one comma-joined value.
            Assert.Equal("?depuis=2021-03-04T05%3A06%3A07&nom=a%20b", new QueryString("?depuis=2021-03-04T05%3A06%3A07&nom=a%20b").ToString());
            Assert.Equal("?statut=a,b", new QueryString("?statut=a&statut=b").ToString());
        }
    }
}
