/*
 * Declares REST calls that return Reponse<R>, with each verb offered in two forms: by full URL, or
 * by base URL, resource path and QueryString. Every overload shares an optional timeout in
 * seconds, proxy, credentials, custom headers, client certificate, and an Accept value defaulting
 * to JSON or plain text. GetMultipartFichierUploader supplies the uploader used for multipart
 * sends.
 */
namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System.Collections.Specialized;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Appels REST (GET, POST, PUT, DELETE) dont la réponse est désérialisée dans un <see cref="Reponse{T}"/>.
    /// </summary>
    public interface IRequestService
    {
        Reponse<R> Delete<R>(string url, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");

        /// <summary>
        /// In this split form Delete and Get require a QueryString, whereas Post and Put default
        /// theirs to null.
        /// </summary>
        Reponse<R> Delete<R>(string baseUrl, string ressource, QueryString query, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");

        /// <summary>
        /// R appears only in the return type, so it can't be inferred and must always be written,
        /// e.g. Get&lt;TestDto&gt;(url).
        /// </summary>
        Reponse<R> Get<R>(string url, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");

        Reponse<R> Get<R>(string baseUrl, string ressource, QueryString query, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");

        IMultipartFichierUploader GetMultipartFichierUploader();

        /// <summary>
        /// E is the type of the body sent and R the type the response is read into. Because R can't
        /// be inferred and C# doesn't infer type arguments partially, both are written out, e.g.
        /// Post&lt;Dto, Resultat&gt;(url, dto).
        /// </summary>
        Reponse<R> Post<E, R>(string url, E postData, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");

        /// <summary>
        /// Here postData comes before the optional query, so the body is always the third
        /// positional argument.
        /// </summary>
        Reponse<R> Post<E, R>(string baseUrl, string ressource, E postData, QueryString query = null, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");

        Reponse<R> Put<E, R>(string url, E postData, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");

        /// <summary>
        /// The timeout follows the body in Post and Put but follows the URL or query in Get and
        /// Delete, so positional calls differ between the verbs.
        /// </summary>
        Reponse<R> Put<E, R>(string baseUrl, string ressource, E postData, QueryString query = null, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string accept = "application/json, text/plain");
    }
}
