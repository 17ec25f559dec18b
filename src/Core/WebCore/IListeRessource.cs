using System.Collections.Generic;

namespace CyteNor.Core.WebCore
{
    /// <summary>
    /// Liste de ressources REST, paginée ou non.
    /// </summary>
    public interface IListeRessource
    {
        Dictionary<string, string> Links { get; set; }

        int NombreElementsRetournes { get; set; }

        void AddItem(object ressource);
    }
}
