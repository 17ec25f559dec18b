/*
 * Tests for paged and unpaged resource lists, URL building and token encryption. A local URL
 * service returns predictable addresses, so each test can compare generated links with exact
 * strings. The paging tests check the self, next and previous links, the page numbers and each
 * item's detail link for a given start and limit. The other tests cover URL escaping and how token
 * decryption rejects bad input.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using CyteNor.Core.ValidationTools;
using CyteNor.Core.WebCore;
using CyteNor.Core.WebCore.Token;
using Xunit;

namespace CyteNor.Tests
{
    public class WebCoreTests
    {
        /// <summary>
        /// Minimal resource whose Id is the only value placed in detail links, so each item's link
        /// can be told apart.
        /// </summary>
        public class Dossier : RessourceBase
        {
            public int Id { get; set; }
        }

        /// <summary>
        /// Service d'url de l'appelant : "http://api/&lt;type&gt;/&lt;nom&gt;?paramètres".
        /// </summary>
        private class UrlCreation : IUrlCreationService, IHandlerUrlCreationService
        {
            public Uri CreateUri<T>(string uriName, NameValueCollection parametres)
            {
                return CreateUri(typeof(T), uriName, parametres);
            }

            public Uri CreateUri(Type typeRessource, NameValueCollection parametres)
            {
                // Overloads without a URL name fall back to "defaut".
                return CreateUri(typeRessource, "defaut", parametres);
            }

            public Uri CreateUri(Type typeRessource, string uriName, NameValueCollection parametres)
            {
                // Query parameters are joined in AllKeys order, so the expected URLs also show the
                // order in which the list adds its parameters. The self, next and previous links
                // carry "ListeRessources`1", the CLR Name of the list's own generic type.
                return new Uri(string.Format("http://api/{0}/{1}?{2}", typeRessource.Name, uriName, string.Join("&", parametres.AllKeys.Select(k => k + "=" + parametres[k]))));
            }

            public string CreateGetUri<THandler>(Expression<Action<THandler>> appelHandler)
            {
                // The handler expression is ignored. The fixed start=5, limit=5 URL stands in for
                // the current page, so the list's next and previous links must come from it.
                return "http://api/handler?start=5&limit=5";
            }
        }

        /// <summary>
        /// Ids run from 1 to nombre. total is set separately, so a short list can stand for one
        /// page of a larger result.
        /// </summary>
        private static ListeRessources<Dossier> Liste(int nombre, int total)
        {
            return new ListeRessources<Dossier>(Enumerable.Range(1, nombre).Select(i => new Dossier { Id = i }).ToList(), total);
        }

        [Fact]
        public void C27_LiensSuivantPrecedentEtDetailDepuisStartEtLimit()
        {
            var liste = Liste(10, 35);

            // With start 10, limit 10 and total 35: page = 10/10 + 1 = 2, pages = ceil(35/10) = 4,
            // next start = 20, previous start = 0. The anonymous object becomes the filtre
            // parameter ahead of limit and start.
            liste.PopulateNextPreviousLinks(new UrlCreation(), 10, 10, new { filtre = "actif" }, "dossiers", typeof(Dossier), "detail");

            Assert.Equal("http://api/ListeRessources`1/dossiers?filtre=actif&limit=10&start=10", liste.Links[ListeRessources<Dossier>.PARAM_SELF]);
            Assert.Equal("http://api/ListeRessources`1/dossiers?filtre=actif&limit=10&start=20", liste.Links[ListeRessources<Dossier>.PARAM_NEXT]);
            Assert.Equal("http://api/ListeRessources`1/dossiers?filtre=actif&limit=10&start=0", liste.Links[ListeRessources<Dossier>.PARAM_PREVIOUS]);
            Assert.Equal(2, liste.PageActuelle);
            Assert.Equal(4, liste.NombreTotalDePages);
            Assert.Equal(10, liste.NombreElementsRetournes);
            // Items[2] has Id 3, and its detail link uses the Dossier type and the "detail" name.
            Assert.Equal("http://api/Dossier/detail?Id=3", liste.Items[2].Links[ListeRessources<Dossier>.KEY_DETAIL]);

            // When start and limit already appear in the given collection, they keep their
            // positions instead of being appended.
            liste.PopulateNextPreviousLinks(new UrlCreation(), 10, 10, new NameValueCollection { { "filtre", "actif" }, { "start", "10" }, { "limit", "10" } }, "dossiers");
            Assert.Equal("http://api/ListeRessources`1/dossiers?filtre=actif&start=10&limit=10", liste.Links[ListeRessources<Dossier>.PARAM_SELF]);
        }

        [Fact]
        public void C27_BordsDeLaPagination()
        {
            var premiere = Liste(10, 35);
            // Start 0 means no previous page.
            premiere.PopulateNextPreviousLinks(new UrlCreation(), 0, 10, null);
            Assert.False(premiere.Links.ContainsKey(ListeRessources<Dossier>.PARAM_PREVIOUS));
            Assert.Equal(1, premiere.PageActuelle);

            var derniere = Liste(5, 35);
            // Start 30 plus limit 10 reaches past total 35, so no next link is added. The page is
            // 30/10 + 1 = 4.
            derniere.PopulateNextPreviousLinks(new UrlCreation(), 30, 10, null);
            Assert.False(derniere.Links.ContainsKey(ListeRessources<Dossier>.PARAM_NEXT));
            Assert.Equal(4, derniere.PageActuelle);
            Assert.Equal(4, derniere.NombreTotalDePages);

            // A limit of 0 is rejected with CheckException.
            Assert.Throws<CheckException>(() => Liste(1, 1).PopulateNextPreviousLinks(new UrlCreation(), 0, 0, null));
        }

        [Fact]
        public void C27_C28_LiensDepuisLUrlDuHandlerEtListeNonPaginee()
        {
            var liste = Liste(5, 20);

            liste.PopulateNextPreviousLinksWithHandler<object>(new UrlCreation(), h => h.ToString(), (dossier, service) => "http://api/dossiers/" + dossier.Id);

            // Start 5 from the handler URL plus limit 5 gives next start 10. Start 5 minus 5 gives
            // previous start 0. Only start changes.
            Assert.Equal("http://api/handler?start=10&limit=5", liste.Links[ListeRessources<Dossier>.PARAM_NEXT]);
            Assert.Equal("http://api/handler?start=0&limit=5", liste.Links[ListeRessources<Dossier>.PARAM_PREVIOUS]);
            Assert.Equal("http://api/dossiers/4", liste.Items[3].Links[ListeRessources<Dossier>.KEY_DETAIL]);

            var nonPaginee = new ListeRessourcesNonPaginee<Dossier>(new List<Dossier> { new Dossier(), new Dossier() });
            // AddItem also updates the returned-element count, not only Items.
            nonPaginee.AddItem(new Dossier());
            Assert.Equal(3, nonPaginee.NombreElementsRetournes);
            Assert.Equal(3, nonPaginee.Items.Count);
        }

        [Fact]
        public void C28_UrlBuilder()
        {
            var url = UrlBuilder.CreateFromFullUrl("http://api/{dossier}/actes?start=0&limit=10");
            // The {dossier} placeholder in the path is replaced by 12.
            url.AddSegmentVariables("dossier", 12);
            url.AddQueryStringVariables("montant", 1.5m);
            url.AddQueryStringVariables("actif", true);
            url.AddQueryStringVariables("nom", "a b");
            url.AddQueryStringVariables("absent", null);
            url.ChangeQueryStringVariable("start", "20");

            Assert.Equal("10", url.GetValueOfQueryStringParameter("limit"));
            Assert.Null(url.GetValueOfQueryStringParameter("inconnu"));
            // The expected string shows that 1.5m is written with a dot, true as "1" and a space
            // as %20. The null parameter is left out, and start is changed where it already sits.
            Assert.Equal("http://api/12/actes?start=20&limit=10&montant=1.5&actif=1&nom=a%20b", url.ToString());
        }

        [Fact]
        public void C27_C28_LesLiensGardentLesFiltresEchappesDeLUrlSelf()
        {
            const string urlSelf = "http://api/actes?depuis=2021-03-04T05%3A06%3A07&nom=a%20b&start=10&limit=10";
            // Values that are already escaped, such as %3A, are neither decoded nor escaped a
            // second time.
            Assert.Equal(urlSelf, UrlBuilder.CreateFromFullUrl(urlSelf).Generate());

            var liste = Liste(10, 35);
            liste.PopulateNextPreviousLinks(urlSelf, 10, 10, null);

            // Only start moves, to 10 + 10 = 20. The escaped filters and the parameter order are
            // kept.
            Assert.Equal("http://api/actes?depuis=2021-03-04T05%3A06%3A07&nom=a%20b&start=20&limit=10", liste.Links[ListeRessources<Dossier>.PARAM_NEXT]);
        }

        [Fact]
        public void C29_LeJetonSeDechiffreEtUnJetonAbimeDonneUnResultatInvalide()
        {
            var jeton = TokenAuthentification.Create("utilisateur", "mot ¤ de passe");
            Assert.True(jeton.IsValid);

            // The encrypted text round-trips login and password, including the non-ASCII
            // character.
            var dechiffre = TokenAuthentification.Decrypt(jeton.Valeur.TokenEncrypte);

            Assert.True(dechiffre.IsValid);
            Assert.Equal("utilisateur", dechiffre.Valeur.Login);
            Assert.Equal("mot ¤ de passe", dechiffre.Valeur.Password);
            // Each bad input yields a result with IsValid false rather than an exception.
            Assert.False(TokenAuthentification.Decrypt("pas un jeton").IsValid);
            // The input is well-formed Base64 that still does not decrypt to a token.
            Assert.False(TokenAuthentification.Decrypt(Convert.ToBase64String(new byte[16])).IsValid);
            // An empty login is refused when the token is created.
            Assert.False(TokenAuthentification.Create("", "x").IsValid);
        }
    }
}
