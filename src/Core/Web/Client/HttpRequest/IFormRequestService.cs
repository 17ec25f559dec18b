/*
 * Declares a form sender that holds state: parameters are added one by one with AjouterParametre,
 * then SendTo posts them url-encoded and reads the response as R.
 */
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using CyteNor.Core.Helpers;

namespace CyteNor.Core.Web.Client.HttpRequest
{
    /// <summary>
    /// Envoi d'un formulaire url-encodé en POST.
    /// </summary>
    public interface IFormRequestService
    {
        Resultat AjouterParametre(string nom, string valeur);

        /// <summary>
        /// Unlike IRequestService, proxy and credentials come before the timeout here, so
        /// positional arguments don't carry over between the two; named arguments avoid mixing them
        /// up.
        /// </summary>
        Reponse<R> SendTo<R>(string url, IWebProxy proxy = null, ICredentials credentials = null, int? timeoutEnSeconde = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null);
    }
}
