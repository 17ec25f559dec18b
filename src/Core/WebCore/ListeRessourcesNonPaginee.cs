/*
 * Holds a whole, unpaged list of resources along with a link dictionary and an item count kept in
 * NombreElementsRetournes. The constructor sets the count from the list, and AddItem refreshes it.
 * Items added straight to Items are not counted until the next AddItem call.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using CyteNor.Core.LogCore;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.WebCore
{
    public class ListeRessourcesNonPaginee<TR> : IListeRessource where TR : IRessource
    {
        #region Properties
        [DocMetadata.DescriptionMetadata("La liste interne concrète des ressources de type T de cette liste non paginée.")]
        public IList<TR> Items { get; set; }

        [DocMetadata.DescriptionMetadata("La collection de liens représentant la liste des ressources associées à cette liste non paginée.")]
        public Dictionary<string, string> Links { get; set; }

        [DocMetadata.DescriptionMetadata("Le nombre d'éléments retournés dans cette liste non paginée.")]
        public int NombreElementsRetournes { get; set; }
        #endregion


        public ListeRessourcesNonPaginee()
            : this(new List<TR>())
        {
        }

        public ListeRessourcesNonPaginee(IList<TR> items)
        {
            // A null list is rejected before Items.Count is read below.
            Check.MethodParameter.NonNull(() => items);

            Links = new Dictionary<string, string>();

            Items = items;
            // The list is kept by reference, so items the caller later adds through its own
            // reference appear in Items but not in this count.
            NombreElementsRetournes = items.Count;
        }


        #region Methodes

        /// <summary>
        /// Ajout toutes les ressources dans la liste
        /// </summary>
        /// <param name="ressource">ressource a ajouter dans la liste</param>
        public void AddItem(object ressource)
        {
            // The cast throws InvalidCastException when ressource is not a TR.
            Items.Add((TR)ressource);
            NombreElementsRetournes = Items.Count;
        }
        #endregion
    }
}
