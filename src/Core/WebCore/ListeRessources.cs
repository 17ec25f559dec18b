using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

using System.Reflection;
using System.ComponentModel.DataAnnotations;
using CyteNor.Core.LogCore;
using CyteNor.Core.ValidationTools;
using System.Linq.Expressions;


namespace CyteNor.Core.WebCore
{
    /// <summary>
    /// One page of a paginated list of resources, with its navigation links (_self, next, previous)
    /// and page counters. Only the PopulateNextPreviousLinks methods set the counters and links.
    /// The constructors and AddItem leave them unchanged.
    /// </summary>
    public class ListeRessources<TR> : IListeRessource where TR : IRessource
    {
        #region Properties
       
        [DocMetadata.DescriptionMetadata("La liste interne concrète des ressources de type T de cette page de la liste paginée.")]
        public IList<TR> Items { get; set; }

        [DocMetadata.DescriptionMetadata("La collection de liens représentant la liste des ressources associées à cette page de la liste paginée.")]
        public Dictionary<string, string> Links { get; set; }

        [DocMetadata.DescriptionMetadata("Le nombre d'éléments retournés dans cette page de la liste paginée.")]
        public int NombreElementsRetournes { get; set; }

        [DocMetadata.DescriptionMetadata("Le nombre total de pages de la liste paginée.")]
        public int NombreTotalDePages { get; set; }

        [DocMetadata.DescriptionMetadata("Le nombre total d'éléments de la liste paginée (sur toutes les pages).")]
        public int NombreTotalElements { get; set; }

        [DocMetadata.DescriptionMetadata("Le numéro de cette page de la liste paginée (la première page est la page 1, il n'y a pas de page 0).")]
        public int PageActuelle { get; set; }

        #endregion


        public ListeRessources()
        {
            Items = new List<TR>();
            Links = new Dictionary<string, string>();
        }

        /// <summary>
        /// NombreTotalElements must be the count over all pages, because the total page count is
        /// computed from it. Items is stored as given.
        /// </summary>
        public ListeRessources(IList<TR> items, int nombreTotalElements)
        {
            Items = items;
            NombreTotalElements = nombreTotalElements;
            Links = new Dictionary<string, string>();
        }

        #region Methods

        /// <summary>
        /// Page size the page helpers fall back to when a limit of zero reaches them.
        /// </summary>
        public const int LIMIT_DEFAULT = 10;
        public const string PARAM_LIMIT = "limit";
        public const string PARAM_NEXT = "next";
        public const string PARAM_PREVIOUS = "previous";
        public const string PARAM_SELF = "_self";
        public const string PARAM_START = "start";
        public const string KEY_DETAIL = "detail";
        public const string RESSOURCE_ID = "Id";

        /// <summary>
        /// Ajout toutes les ressources dans la liste
        /// </summary>
        /// <param name="ressource">ressource a ajouter dans la liste</param>
        public void AddItem(object ressource)
        {
            // Throws InvalidCastException if the object is not a TR. NombreElementsRetournes is
            // not updated here; it is only set when the links are populated.
            Items.Add((TR)ressource);
        }


        /// <summary>
        /// Peuple les liens de pagination de la liste des ressources : uri courant (self), précédent (previous) et suivant (next).
        ///
        /// Les paramètres nécessaires pour générer les URI sont les suivants :
        /// <list type="bullet">
        /// <item> <description>
        ///     <paramref name="start"/> : 
        ///     la position <i>(en base 0)</i> de l'élément de début de la page actuelle de la liste paginée parmi tous les éléments de la liste paginée
        ///     <i>(par rapport au premier élément/enregistrement en base de la liste paginée complète)</i>;
        /// </description> </item>
        /// <item> <description>
        ///     <paramref name="limit"/> : 
        ///     le nombre maximum d'éléments par page de la liste paginée;
        /// </description> </item>
        /// <item> <description>
        ///     <paramref name="parametres"/> : 
        ///      <c>NameValueCollection</c> contenant ou libellé des paramètres ou des paramètres de « query string ».
        /// </description> </item>
        /// </list>
        ///
        /// Autres paramètres optionels :
        /// <list type="bullet">
        /// <item> <description>
        ///     <paramref name="uriName"/> : 
        ///     Uri name permettant de génerer des liens qui seront injectés dans les objets <see cref="TR"/> de la liste.
        ///     <para>
        ///     Si <c>null</c> alors c'est le nom du handler injecté avec l'interface <see cref="IHandlerUrlCreationService"/>
        ///     qui est utilisé pour générer ces liens;
        ///     </para>
        /// </description> </item>
        /// <item> <description>
        ///     <paramref name="typeDetailRessource"/> : 
        ///     permet de gérer liens vers les ressources target si applicable.
        ///     <para>
        ///     Le lien self est calculé avec la méthode <c>IUrlCreationService.CreateUri</c>.
        ///     </para>
        /// </description> </item>
        /// <item> <description>
        ///     <paramref name="uriDetailRessource"/> : 
        ///     uri des ressources qui seront injectées dans les objets <see cref="TR"/> de la liste.
        ///     <para>
        ///     Si renseigné alors le handler associé à <paramref name="uriDetailRessource"/> est utilisé pour la génération mais la signature de cette méthode
        ///     est différente de celle par défaut.
        ///     </para>
        ///     Ex : <c>"/TransfoMessagesDetail"</c>;
        /// </description> </item>
        /// </list>
        /// </summary>
        /// <param name="urlCreationService">L'objet permettant de construire des URI pour les Web Services.</param>
        /// <param name="start">
        /// La position <i>(en base 0)</i> de l'élément de début de la page actuelle de la liste paginée parmi tous les éléments de la liste paginée
        /// <i>(par rapport au premier élément/enregistrement en base de la liste paginée complète)</i>.
        /// </param>
        /// <param name="limit">Le nombre maximum d'éléments par page de la liste paginée.</param>
        /// <param name="parametres">Une liste de paramètres complémentaires pour appeler l'URI de cette page ou des pages suivante ou précédente.Peut être <c>null</c> s'il n'y a pas de paramètre de ce type.</param>
        /// <param name="uriName">Uri name permettant de génerer des liens qui seront injectés dans les objets <see cref="TR"/> de la liste.</param>
        /// <param name="typeDetailRessource">type des ressources qui seront injectées dans les objets <see cref="TR"/> de la liste.</param>
        /// <param name="uriDetailRessource">uri des ressources qui seront injectées dans les objets <see cref="TR"/> de la liste.</param>
        public void PopulateNextPreviousLinks(
            IUrlCreationService urlCreationService,
            int start, int limit, object parametres,
            string uriName = null, Type typeDetailRessource = null, string uriDetailRessource = null)
        {
            Check.Assert(start >= 0, "L'indice du premier élément de la page de la liste paginée doit être supérieur ou égal à 0.");
            Check.Assert(limit > 0, "Le nombre d'éléments maximum de chaque page de la liste paginée doit être strictement supérieur à 0.");
           
            

            NameValueCollection parametresAdditionnels;

            // Extra parameters come either as a NameValueCollection, which is copied so the
            // caller's collection is left unchanged, or as any object whose public properties
            // become name/value pairs. A null property value is added as null.
            if (parametres is NameValueCollection)
            {
                parametresAdditionnels = new NameValueCollection((NameValueCollection)parametres);
            }
            else
            {
                parametresAdditionnels = new NameValueCollection();

                if (parametres != null)
                {
                    parametres
                        .GetType()
                        .GetProperties()
                        .ToList()
                        .ForEach(property =>
                            parametresAdditionnels.Add(
                                property.Name,
                                property.GetValue(parametres, null) == null ? null : property.GetValue(parametres, null).ToString())
                        );
                }
            }

            // The limit argument always wins over any limit passed in parametres. start is set
            // separately for each link below.
            parametresAdditionnels[PARAM_LIMIT] = limit.ToString(CultureInfo.InvariantCulture);

            var self = new NameValueCollection(parametresAdditionnels);
            self[PARAM_START] = start.ToString(CultureInfo.InvariantCulture);

            // Links is a Dictionary, so Add would throw on a second call; the old entry is removed
            // first. The next and previous blocks do the same.
            if (Links.ContainsKey(PARAM_SELF))
            {
                Links.Remove(PARAM_SELF);
            }

            Links.Add(PARAM_SELF, urlCreationService.CreateUri<ListeRessources<TR>>(uriName, self).ToString());

            // Example: start 20, limit 10 and 45 elements in all give page 3 of 5.
            int numeroPageActuelle = GetNumeroPageActuelle(start, limit);
            int nombreTotalPages = GetNombreTotalPages(numeroPageActuelle, start, limit);

            // The last page gets no next link.
            if (numeroPageActuelle < nombreTotalPages)
            {
                var suivant = start + limit;
                var next = new NameValueCollection(parametresAdditionnels);

                if (next.AllKeys.Contains<string>(PARAM_START))
                {
                    next[PARAM_START] = suivant.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    next.Add(PARAM_START, suivant.ToString(CultureInfo.InvariantCulture));
                }

                if (Links.ContainsKey(PARAM_NEXT))
                {
                    Links.Remove(PARAM_NEXT);
                }

                Links.Add(PARAM_NEXT, urlCreationService.CreateUri<ListeRessources<TR>>(uriName, next).ToString());
            }

            if (numeroPageActuelle > 1)
            {
                // Clamped at 0: start 5 with limit 10 gives a previous start of 0, not -5.
                var precedent = (start - limit < 0) ? 0 : start - limit;
                var previous = new NameValueCollection(parametresAdditionnels);

                if (previous.AllKeys.Contains<string>(PARAM_START))
                {
                    previous[PARAM_START] = precedent.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    previous.Add(PARAM_START, precedent.ToString(CultureInfo.InvariantCulture));
                }

                if (Links.ContainsKey(PARAM_PREVIOUS))
                {
                    Links.Remove(PARAM_PREVIOUS);
                }

                Links.Add(PARAM_PREVIOUS, urlCreationService.CreateUri<ListeRessources<TR>>(uriName, previous).ToString());
            }

            PageActuelle = numeroPageActuelle;
            NombreTotalDePages = nombreTotalPages;
            // Counts Items as they are at this moment; items added afterwards are not reflected
            // until links are populated again.
            NombreElementsRetournes = Items.Count;

            if (typeDetailRessource != null)
                InjectParentLink(typeDetailRessource, urlCreationService, uriDetailRessource);
        }

        /// <summary>
        /// Peuple les liens de pagination de la liste des ressources : uri courant (self), précédent (previous) et suivant (next).
        /// </summary>
        /// <param name="urlSelf">Url courante de la page appelante.</param>
        /// <param name="start">Indice du premier élement retourné.</param>
        /// <param name="limit">Nombre total d'éléménts retournés.</param>
        /// <param name="actionPourGenererDetail">Delegate permettant de générer des url de détail pour chaque élément retourné.</param>
        public void PopulateNextPreviousLinks(
            string urlSelf,
            int start, int limit,
            Func<TR, string> actionPourGenererDetail)
        {
            #region Populate Links

            if (Links.ContainsKey(PARAM_SELF))
            {
                Links.Remove(PARAM_SELF);
            }

            // urlSelf is stored as given. Next and previous are rebuilt from its query string, so
            // every other parameter, including any limit already in it, is kept and only start is
            // replaced.
            Links.Add(PARAM_SELF, urlSelf);

            var urlBuilder = UrlBuilder.CreateFromFullUrl(urlSelf);
            // start and limit are not checked in this overload; a limit of zero falls back to
            // LIMIT_DEFAULT inside the helpers.
            int numeroPageActuelle = GetNumeroPageActuelle(start, limit);
            int nombreTotalPages = GetNombreTotalPages(numeroPageActuelle, start, limit);

            if (numeroPageActuelle < nombreTotalPages)
            {
                var suivant = start + limit;
                urlBuilder.ChangeQueryStringVariable(PARAM_START, suivant.ToString());

                if (Links.ContainsKey(PARAM_NEXT))
                {
                    Links.Remove(PARAM_NEXT);
                }
                Links.Add(PARAM_NEXT, urlBuilder.Generate());
            }

            // The same builder serves both links. Next is generated before start is overwritten
            // for previous, so these two blocks must stay in this order.
            if (numeroPageActuelle > 1)
            {
                var precedent = (start - limit < 0) ? 0 : start - limit;
                urlBuilder.ChangeQueryStringVariable(PARAM_START, precedent.ToString());

                if (Links.ContainsKey(PARAM_PREVIOUS))
                {
                    Links.Remove(PARAM_PREVIOUS);
                }
                Links.Add(PARAM_PREVIOUS, urlBuilder.Generate());
            }

            PageActuelle = numeroPageActuelle;
            NombreTotalDePages = nombreTotalPages;
            NombreElementsRetournes = Items.Count;

            #endregion


            if (actionPourGenererDetail != null)
            {
                foreach (TR entite in Items)
                {
                    // An existing detail link is kept; the delegate is only called for items that
                    // have none.
                    if (!entite.Links.ContainsKey(KEY_DETAIL))
                    {
                        // on génere l'url de detail pour chaque élément retourné.
                        entite.Links.Add(KEY_DETAIL, actionPourGenererDetail(entite));
                    }
                }
            }
        }

        /// <summary>
        /// Peuple les liens de pagination de la liste des ressources : uri courant (self), précédent (previous) et suivant (next).
        /// Utilise le handler <see cref="THandler"/> pour calculer ces urls.
        /// </summary>
        /// <typeparam name="THandler">Le handler/service implémentant le service web permettant d'enrichier le lien self.</typeparam>
        /// <param name="urlCreationService">L'objet permettant de construire des URI pour les Web Services.</param>
        /// <param name="appelHandler">Expression appelant le handler permettant d'enrichier le lien self.</param>
        /// <param name="actionPourGenererDetail">Delegate permettant de générer des url de détail pour chaque élément retourné.</param>
        public void PopulateNextPreviousLinksWithHandler<THandler>(
            IHandlerUrlCreationService urlCreationService,
            Expression<Action<THandler>> appelHandler,
            Func<TR, IHandlerUrlCreationService, string> actionPourGenererDetail)
        {
            // The self URL must carry start and limit in its query string, because both are read
            // back from it below.
            string urlSelf = urlCreationService.CreateGetUri(appelHandler);

            #region Populate Links

            if (Links.ContainsKey(PARAM_SELF))
            {
                Links.Remove(PARAM_SELF);
            }

            Links.Add(PARAM_SELF, urlSelf);

            var urlBuilder = UrlBuilder.CreateFromFullUrl(urlSelf);

            string startParam = urlBuilder.GetValueOfQueryStringParameter(ListeRessources<TR>.PARAM_START);

            if (string.IsNullOrWhiteSpace(startParam))
            {
                throw new InvalidOperationException(
                    string.Format("Impossible de créer le lien suivant / précédant car l'url de base ne contient pas de paramètre 'start'"));
            }

            int start;

            // A start repeated in the URL is merged by CreateFromFullUrl into a value such as
            // "0,10" and fails to parse here.
            if (!Int32.TryParse(startParam, out start))
            {
                throw new InvalidOperationException(
                    string.Format("Impossible de créer le lien suivant / précédant car le paramètre 'start' {0} n'est pas convertible en int", startParam));
            }

            string limitParam = urlBuilder.GetValueOfQueryStringParameter(ListeRessources<TR>.PARAM_LIMIT);

            if (string.IsNullOrWhiteSpace(limitParam))
            {
                throw new InvalidOperationException(
                    string.Format("Impossible de créer le lien suivant / précédent car l'url de base ne contient pas de paramètre 'limit'"));
            }

            int limit;

            if (!Int32.TryParse(limitParam, out limit))
            {
                throw new InvalidOperationException(
                    string.Format("Impossible de créer le lien suivant / précédant car le paramètre 'limit' {0} n'est pas convertible en int", limitParam));
            }
            
            #endregion


            // Captures urlCreationService so the two-argument delegate fits the one-argument
            // overload. A null delegate stays null and no detail links are made.
            Func<TR,string> action = null;

            if (actionPourGenererDetail != null)
            {
                action = ressource => actionPourGenererDetail(ressource, urlCreationService);
            }

            PopulateNextPreviousLinks(urlSelf, start, limit, action);
        }

        /// <summary>
        /// Counts pages from the current one to the end. Example: page 3, start 20, limit 10 and 45
        /// elements leave 15 after this page. That is one full page plus 5, so 3 + 1 + 1 = 5. When
        /// this page reaches the end, the current page is the last.
        /// </summary>
        private int GetNombreTotalPages(int numeroPageActuelle, int start, int limit)
        {
            if (limit == 0)
            {
                limit = LIMIT_DEFAULT;
            }

            int nombreTotalPages = numeroPageActuelle;

            if (start + limit < NombreTotalElements) // On donne les pages restantes jusqu'à la fin
            {
                int reste = ((NombreTotalElements - start) - limit);
                int remainder;
                int nombreCalcule = Math.DivRem(reste, limit, out remainder);

                nombreTotalPages = numeroPageActuelle + nombreCalcule + (remainder > 0 ? 1 : 0);
            }

            return nombreTotalPages;
        }

        /// <summary>
        /// 1-based page number of start. Start 20 with limit 10 gives 3. Start 25 gives 4, because
        /// the partial page 20–24 is counted before it.
        /// </summary>
        private int GetNumeroPageActuelle(int start, int limit)
        {
            if (limit == 0)
            {
                limit = LIMIT_DEFAULT;
            }

            int remainder;

            var numeroPage = Math.DivRem(start, limit, out remainder);
            var page = numeroPage + 1 + (remainder > 0 ? 1 : 0);

            return page;
        }

        /// <summary>
        /// Each item's runtime type must expose a public property named Id; otherwise GetProperty
        /// returns null and the GetValue call fails. Items with a null Id, or that already hold a
        /// detail link, are left unchanged.
        /// </summary>
        private void InjectParentLink(Type typeDetailRessource, IUrlCreationService urlCreationService, string uriDetailRessource)
        {
            foreach (var ressource in Items)
            {
                if (!ressource.Links.ContainsKey(KEY_DETAIL))
                {
                    var identifiant = ressource.GetType()
                                        .GetProperty(RESSOURCE_ID)
                                        .GetValue(ressource, null);

                    if (identifiant != null)
                    {
                        var param = new NameValueCollection();
                        param.Add(RESSOURCE_ID, identifiant.ToString());

                        // Without uriDetailRessource the default URI for the type is used;
                        // otherwise the given one.
                        string nouveauLien = string.IsNullOrWhiteSpace(uriDetailRessource)
                            ? urlCreationService.CreateUri(typeDetailRessource, param).ToString()
                            : urlCreationService.CreateUri(typeDetailRessource, uriDetailRessource, param).ToString();

                        ressource.Links.Add(KEY_DETAIL, nouveauLien);
                    }
                }
            }
        }


        #endregion
    }
}
