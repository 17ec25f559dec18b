namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using CyteNor.Core.Configuration;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.StringTools;
    using CyteNor.Core.ValidationTools;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Service pour les requêtes HTTP.
    /// </summary>
    [ComVisible(true)]
    public class RequestService : IRequestService
    {
        /// <summary>
        /// Limite par défaut pour la taille des buffers mis en cache par httpWebRequest.
        /// </summary>
        public const int DEFAULT_MAX_BUFFER_SIZE = 1966080;

        /// <summary>
        /// Timeout par défaut pour une requête web.
        /// </summary>
        public const int DEFAULT_TIMEOUT_EN_SECONDE = 60;

        /// <summary>
        /// Header de la licence.
        /// </summary>
        public const string LICENCE_KEY_HEADER = "CleLicence";

        /// <summary>
        /// Format pour les logs des erreurs.
        /// </summary>
        public const string LOG_ERREUR_FORMAT = "Erreur {0} sur {1} ({2}): {3}";

        /// <summary>
        /// Message utilisé lorsque aucun message d'erreur n'est renvoyé.
        /// </summary>
        public const string PAS_DE_MESSAGE_D_ERREUR = "<Pas de message d'erreur>";        

        /// <summary>
        /// Initialise les valeurs statiques de la classe <see cref="RequestService"/>
        /// </summary>
        static RequestService()
        {
            // Seed the statics from the process-wide ServicePointManager defaults, so a caller
            // that never sets them keeps the framework behaviour.
            ConnectionLimit = ServicePointManager.DefaultConnectionLimit;
            MaxIdleTime = ServicePointManager.MaxServicePointIdleTime;
        }

        #region Properties

        /// <summary>
        /// Cle de la licence.
        /// </summary>
        public static string Licence { get; set; }

        /// <summary>
        /// Nombre maximal de connexions réseau simultanées vers l'adresse d'un serveur distant.
        /// </summary>
        public static int ConnectionLimit { get; set; }

        /// <summary>
        /// Durée maxi pour laquelle l'objet ServicePoint s'autorisera à rester en attente aprés avoir fermé sa dernière connexion.
        /// </summary>
        /// <remarks>
        /// La valeur par défaut est de 100 000 secondes soit plus de 27 heures.
        /// Pour les applications connectées à des serveurs non HTTP/1.1 cette valeur peut être trop élevée,
        /// et si le serveur fait des déconnexions en chaine les requêtes qui suivront pourrons sembler bloquées
        /// en failure dans la console asp.net (aucune valeur d'erreur renvoyée).
        /// Abaisser cette valeur peut parfois résoudre le problème.
        /// </remarks>
        public static int MaxIdleTime { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Envoi une requête DELETE à une URL donnée.
        /// </summary>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="url">L'URL sur laquelle envoyer la requête.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <returns>La réponse.</returns>
        public Reponse<R> Delete<R>(string url, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            // DELETE carries no body, so default(R) stands in for the input value and is never
            // serialised.
            return SendHttpRequest<R, R>(url, HttpMethod.Delete, default(R), timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Envoi une requête DELETE à une URL donnée.
        /// </summary>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="baseUrl">L'URL racine du service REST à appeler.</param>
        /// <param name="ressource">La ressource sur laquelle envoyer la requête.</param>
        /// <param name="query">La query string à ajouter à l'url.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <returns>La réponse.</returns>
        public Reponse<R> Delete<R>(string baseUrl, string ressource, QueryString query, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            // Builds baseUrl + ressource + query with exactly one slash between the first two; see
            // GetFullUrl.
            string fullUrl = GetFullUrl(baseUrl, ressource, query);
            return SendHttpRequest<R, R>(fullUrl, HttpMethod.Delete, default(R), timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Envoi une requête GET à une URL donnée.
        /// </summary>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="url">L'URL sur laquelle envoyer la requête.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <returns>La réponse.</returns>
        public Reponse<R> Get<R>(string url, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null,  X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            return SendHttpRequest<R, R>(url, HttpMethod.Get, default(R), timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Envoi une requête GET à une URL donnée.
        /// </summary>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="baseUrl">L'URL racine du service REST à appeler.</param>
        /// <param name="ressource">La ressource sur laquelle envoyer la requête.</param>
        /// <param name="query">La query string à ajouter à l'url.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <returns>La réponse.</returns>
        public Reponse<R> Get<R>(string baseUrl, string ressource, QueryString query, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            string fullUrl = GetFullUrl(baseUrl, ressource, query);
            return SendHttpRequest<R, R>(fullUrl, HttpMethod.Get, default(R), timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Retourne une nouvelle instance d'un MultipartFichierUploader.
        /// </summary>
        /// <returns>Un nouvel MultipartFichierUploader.</returns>
        public IMultipartFichierUploader GetMultipartFichierUploader()
        {
            return new MultipartFichierUploader();
        }
        
        /// <summary>
        /// Envoi une requête POST à une URL donnée.
        /// </summary>
        /// <typeparam name="E">Le type d'entrée.</typeparam>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="url">L'URL sur laquelle envoyer la requête.</param>
        /// <param name="postData">Les données à poster.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <exception cref="RequestContentTypeUdefinedException">Une partie du corps de la requête n'a pas de content type défini.</exception>
        /// <exception cref="System.InvalidOperationException">Une partie du corps de la requête n'a pas de content disposition name défini.</exception>
        /// <returns>La réponse.</returns>
        public Reponse<R> Post<E, R>(string url, E postData, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            return SendHttpRequest<E, R>(url, HttpMethod.Post, postData, timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Envoi une requête POST à une URL donnée.
        /// </summary>
        /// <typeparam name="E">Le type d'entrée.</typeparam>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="baseUrl">L'URL racine du service REST à appeler.</param>
        /// <param name="ressource">La ressource sur laquelle envoyer la requête.</param>
        /// <param name="query">La query string à ajouter à l'url.</param>
        /// <param name="postData">Les données à poster.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <exception cref="RequestContentTypeUdefinedException">Une partie du corps de la requête n'a pas de content type défini.</exception>
        /// <exception cref="System.InvalidOperationException">Une partie du corps de la requête n'a pas de content disposition name défini.</exception>
        /// <returns>La réponse.</returns>
        public Reponse<R> Post<E, R>(string baseUrl, string ressource, E postData, QueryString query = null , int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            string fullUrl = GetFullUrl(baseUrl, ressource, query);
            return SendHttpRequest<E, R>(fullUrl, HttpMethod.Post, postData, timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Envoi une requête PUT à une URL donnée.
        /// </summary>
        /// <typeparam name="E">Le type d'entrée.</typeparam>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="url">L'URL sur laquelle envoyer la requête.</param>
        /// <param name="postData">Les données à poster.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <exception cref="RequestContentTypeUdefinedException">Une partie du corps de la requête n'a pas de content type défini.</exception>
        /// <exception cref="System.InvalidOperationException">Une partie du corps de la requête n'a pas de content disposition name défini.</exception>
        /// <returns>La réponse.</returns>
        public Reponse<R> Put<E, R>(string url, E postData, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            return SendHttpRequest<E, R>(url, HttpMethod.Put, postData, timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Envoi une requête PUT à une URL donnée.
        /// </summary>
        /// <typeparam name="E">Le type d'entrée.</typeparam>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="baseUrl">L'URL racine du service REST à appeler.</param>
        /// <param name="ressource">La ressource sur laquelle envoyer la requête.</param>
        /// <param name="query">La query string à ajouter à l'url.</param>
        /// <param name="postData">Les données à poster.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <exception cref="RequestContentTypeUdefinedException">Une partie du corps de la requête n'a pas de content type défini.</exception>
        /// <exception cref="System.InvalidOperationException">Une partie du corps de la requête n'a pas de content disposition name défini.</exception>
        /// <returns>La réponse.</returns>
        public Reponse<R> Put<E, R>(string baseUrl, string ressource, E postData, QueryString query = null, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null,  string acceptContentType = "application/json, text/plain")
        {
            string fullUrl = GetFullUrl(baseUrl, ressource, query);
            return SendHttpRequest<E, R>(fullUrl, HttpMethod.Put, postData, timeoutEnSeconde, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        /// <summary>
        /// Envoi une requête HTTP (GET ou POST) à une URL donnée.
        /// </summary>
        /// <typeparam name="E">Le type d'entrée.</typeparam>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="url">L'URL sur laquelle envoyer la requête.</param>
        /// <param name="method">La méthode (Get, Post, ...).</param>
        /// <param name="postData">Les données à poster (uniquement pour un POST), <c>null</c> sinon.</param>
        /// <param name="timeoutEnSeconde">Le timeout pour la requête, <c>null</c> si aucun.</param>
        /// <param name="proxy">Le proxy pour la requête, <c>null</c> si aucun.</param>
        /// <param name="credentials">Les identifiants pour les requêtes sécurisées, <c>null</c> si aucun.</param>
        /// <param name="customHeaders">Header pour ignorer l'encodage automatique des données passées en paramètre d'un POST ou d'un PUT.</param>
        /// <param name="clientCertificate">Le certificat du client a envoyer.</param>
        /// <param name="acceptContentType">Le types de données que la requête accepte en retour, application/json par défaut.</param>
        /// <returns>La réponse.</returns>
        private Reponse<R> SendHttpRequest<E, R>(string url, HttpMethod method, E postData, int? timeoutEnSeconde, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null,X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            try
            {
                Reponse<R> reponse = new Reponse<R>();
                // WebRequest.Create throws on a malformed or unsupported URL. The outer catch
                // turns that into a 503 reponse.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = method.ToString();
                httpWebRequest.Accept = acceptContentType;
                // Gzip and deflate replies are decompressed before ExtractReponse reads them, so
                // Body always holds the decompressed bytes.
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                httpWebRequest.Headers.Add(HttpRequestHeader.AcceptCharset, "utf-8");

                // The licence header is sent only when Licence holds a non-blank value. An unset
                // or blank Licence sends the request without it.
                if (!string.IsNullOrWhiteSpace(Licence))
                {
                    httpWebRequest.Headers.Add(LICENCE_KEY_HEADER, Licence);
                }

                if (proxy != null)
                {
                    httpWebRequest.Proxy = proxy;
                }

                if (credentials != null)
                {
                    httpWebRequest.Credentials = credentials;
                    // PreAuthenticate sends the credentials on later requests to the same URI
                    // without waiting for a 401 challenge first.
                    httpWebRequest.PreAuthenticate = true;
                }

                if (clientCertificate != null)
                {
                    httpWebRequest.ClientCertificates.Add(clientCertificate);
                }

                if (customHeaders != null)
                {
                    // Custom headers are added after the licence header. A restricted header such
                    // as Content-Type in this collection makes Add throw, which lands in the outer
                    // catch.
                    httpWebRequest.Headers.Add(customHeaders);
                }

                // ServicePoint is shared by every request to the same scheme, host and port, so
                // these static values apply to that whole endpoint and are reapplied on every
                // request. Changing ConnectionLimit or MaxIdleTime affects later requests,
                // including ones other callers send to the same host.
                httpWebRequest.ServicePoint.ConnectionLimit = ConnectionLimit;
                httpWebRequest.ServicePoint.MaxIdleTime = MaxIdleTime;

                // Only POST and PUT write a body. For GET and DELETE the callers pass default(R),
                // and any value given here would be ignored.
                if (method == HttpMethod.Post || method == HttpMethod.Put)
                {
                    // A null payload on POST or PUT sends no body and sets no Content-Type.
                    if (postData != null)
                    {
                        // Dates are written in ISO 8601 by IsoDateTimeConverter, so the server
                        // must parse that format.
                        string jsonOutbound = JsonConvert.SerializeObject(postData, new IsoDateTimeConverter());
                        byte[] blob = Encoding.UTF8.GetBytes(jsonOutbound);
                        httpWebRequest.ContentType = "application/json; charset=utf-8";

                        // Writing the body opens the connection. Headers, proxy, credentials and
                        // certificate must all be set before this point, or the request rejects
                        // them once it has started.
                        using (Stream stream = httpWebRequest.GetRequestStream())
                        {
                            stream.Write(blob, 0, blob.Length);
                            stream.Close();
                        }
                    }
                }

                // Timeout is set after the body is written, so it covers GetResponse, not the
                // GetRequestStream call above. For example, null gives 60 * 1000 = 60000 ms and 30
                // gives 30000 ms.
                if (timeoutEnSeconde.HasValue)
                {
                    httpWebRequest.Timeout = timeoutEnSeconde.Value * 1000;
                }
                else
                {
                    httpWebRequest.Timeout = DEFAULT_TIMEOUT_EN_SECONDE * 1000;
                }

                try
                {
                    using (WebResponse webResponse = httpWebRequest.GetResponse())
                    {
                        HttpWebResponse httpWebResponse = (HttpWebResponse)webResponse;
                        reponse = Reponse<R>.ExtractReponse<R>(httpWebResponse);
                    }
                }
                catch (WebException wex)
                {
                    // A WebException with a response carries the HTTP error status and body.
                    // Without a response, the connection itself failed and the helper builds a
                    // 503.
                    reponse = Reponse<R>.GetReponsePourExceptionHttp<R>(wex, url);
                  
                    string messageErreur = PAS_DE_MESSAGE_D_ERREUR;
                    // The logged URL drops the query string. Only scheme, host, port and path
                    // reach the log.
                    var urlSansParametre = GetFullUriPath(httpWebRequest.RequestUri);
                    string methodeHttp = httpWebRequest.Method;

                    if (!string.IsNullOrWhiteSpace(reponse.ErrorMessage))
                    {
                        messageErreur = reponse.ErrorMessage;
                    }

                    // Client (4xx) and non-client errors are logged under separate configuration
                    // switches. A 503 built for a failed connection counts as non-client.
                    if (reponse.IsClientError && WebClientConfiguration.LogSiErreurClient)
                    {
                        Log.Error(MessageFormat.Create(LOG_ERREUR_FORMAT, reponse.StatusCode, urlSansParametre, methodeHttp, messageErreur));
                    }

                    if (!reponse.IsClientError && WebClientConfiguration.LogSiErreurServeur)
                    {
                        Log.Error(MessageFormat.Create(LOG_ERREUR_FORMAT, reponse.StatusCode, urlSansParametre, methodeHttp, messageErreur));
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure while reading the response becomes a client error with
                    // status 404, and it is not logged here.
                    reponse = new Reponse<R>();
                    reponse.IsClientError = true;
                    reponse.StatusCode = 404;
                    reponse.ErrorMessage = String.Format("Le serveur distant {0} n'a pas pu être contacté pour la raison suivante : {1}", url, ex);
                    reponse.IsValid = false;
                }

                // This method does not throw. Every failure path returns a Reponse with IsValid
                // false and a status code.
                return reponse;
            }
            catch (Exception ex)
            {
                // The outer catch covers failures while building the request, such as a bad URL, a
                // refused header or a body write error. They are reported as 503 and logged with
                // the exception.
                Reponse<R> reponse = new Reponse<R>();
                reponse.IsClientError = false;
                reponse.StatusCode = 503;
                reponse.IsValid = false;
                string message = string.Format("Erreur non gérée lors de l'envoi de la requête : {0} sur l'url {1}", ex, url);
                reponse.ErrorMessage = message;
                Log.Error(MessageFormat.Create(message), ex);
                return reponse;
            }
        }

        /// <summary>
        /// Retourne le chemin complet de l'URI sans les parmètres d'URI (GET).
        /// </summary>
        /// <param name="uri">L'URI.</param>
        /// <returns>Le chemin contenant le schéma, le host, le port et le path.</returns>
        public static string GetFullUriPath(Uri uri)
        {
            return string.Format("{0}://{1}:{2}{3}", uri.Scheme, uri.Host, uri.Port, uri.AbsolutePath);
        }

        /// <summary>
        /// Retourne l'URL complète à appeler pour un appel REST.
        /// </summary>
        /// <param name="baseUrl">L'URL racine du service REST à appeler.</param>
        /// <param name="ressource">La ressource sur laquelle envoyer la requête.</param>
        /// <param name="query">La query string à ajouter à l'url.</param>
        /// <returns>L'URL complète à appeler pour un appel REST.</returns>
        private static string GetFullUrl(string baseUrl, string ressource, QueryString query = null)
        {
            // ressource is not checked, so a null ressource fails at StartsWith with a
            // NullReferenceException.
            Check.MethodParameter.NonNullEtNonVide(() => baseUrl);

            if (!baseUrl.EndsWith("/"))
            {
                baseUrl = string.Format("{0}/", baseUrl);
            }

            // Only one leading slash is removed, so "//items" becomes "/items" and yields a double
            // slash.
            if (ressource.StartsWith("/"))
            {
                ressource = ressource.Remove(0, 1);
            }

            // The query is appended as returned by QueryString.ToString(), with no separator added
            // here, so that string must supply its own "?".
            string fullUrl = string.Format("{0}{1}{2}", baseUrl, ressource, query != null ? query.ToString() : string.Empty);
            return fullUrl;
        }

        #endregion Methods
    }
}
