namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System.Net;
    using CyteNor.Core.Web.Client.Interfaces;

    /// <summary>
    /// Envoi d'un document et de ses métadonnées en multipart.
    /// </summary>
    public interface IUploadService
    {
        Reponse<T> UploadDocument<T>(string url, T document, ICredentials credentials, IWebProxy proxy = null) where T : class, IUploadDocument;
    }
}
