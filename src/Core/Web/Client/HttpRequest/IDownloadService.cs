/*
 * Declares one download call that writes a URL's content to a destination path and returns a
 * Reponse holding the resulting FileInfo. Progress is reported as int values through the project's
 * own Helpers.IProgress, not System.IProgress. Cancellation comes through the token.
 */
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace CyteNor.Core.Web.Client.HttpRequest
{
    /// <summary>
    /// Téléchargement d'une url vers un fichier, avec avancement et annulation.
    /// </summary>
    public interface IDownloadService
    {
        Reponse<System.IO.FileInfo> Download(string url, string cheminFichierDestination, CancellationToken cancellationToken, Helpers.IProgress<int> progress = null, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain");
    }
}
