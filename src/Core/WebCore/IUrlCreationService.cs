using System;
using System.Collections.Specialized;

namespace CyteNor.Core.WebCore
{
    /// <summary>
    /// Crée l'url d'une ressource à partir de son type ; fourni par l'appelant de <see cref="ListeRessources{TR}"/>.
    /// </summary>
    public interface IUrlCreationService
    {
        Uri CreateUri<T>(string uriName, NameValueCollection parametres);

        Uri CreateUri(Type typeRessource, NameValueCollection parametres);

        Uri CreateUri(Type typeRessource, string uriName, NameValueCollection parametres);
    }
}
