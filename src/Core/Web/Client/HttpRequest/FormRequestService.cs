/*
 * Collects name/value pairs on the instance and sends them as a URL-encoded form POST, returning
 * the outcome as a Reponse<R>. AjouterParametre calls must come before SendTo, and the pairs stay
 * after sending, so a second SendTo posts the same set again. Request options match those of
 * DownloadService: the shared license header, optional proxy, credentials, client certificate and
 * custom headers, and a timeout that falls back to RequestService's default.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;
using CyteNor.Core.Configuration;

namespace CyteNor.Core.Web.Client.HttpRequest
{
    [ComVisible(true)]
    public class FormRequestService : IFormRequestService
    {
        #region Public methods
        public Resultat AjouterParametre(string nom, string valeur)
        {
            return Resultat.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => nom);

                // Null, empty or whitespace-only values are sent as an empty value, e.g. "  "
                // posts as "nom=".
                if (string.IsNullOrWhiteSpace(valeur))
                {
                    valeur = string.Empty;
                }

                // The indexer replaces an earlier value under the same name, so each name appears
                // once in the body.
                _parametres[nom] = valeur;
            });
        }

        public Reponse<R> SendTo<R>(string url, IWebProxy proxy = null, ICredentials credentials = null, int? timeoutEnSeconde = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null)
        {
            try
            {
                // Préparation du contenu du formulaire
                string messageBody = GetContenuFormulaireEntierEnString();
            
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Accept = ACCEPT_ALL_HEADER;

                if (credentials != null)
                {
                    req.Credentials = credentials;
                    req.PreAuthenticate = true;
                }

                if (proxy != null)
                {
                    req.Proxy = proxy;
                }
                if (!string.IsNullOrWhiteSpace(RequestService.Licence))
                {
                    // Ajoute la licence si besoin.
                    req.Headers.Add("CleLicence", RequestService.Licence);
                }

                // Par défaut, la requête attends une réponse en 60 secondes max.
                if (timeoutEnSeconde.HasValue)
                {
                    // Seconds become milliseconds, e.g. 45 gives 45000.
                    req.Timeout = timeoutEnSeconde.Value * 1000;
                }
                else
                {
                    req.Timeout = RequestService.DEFAULT_TIMEOUT_EN_SECONDE * 1000; // Valeur par défaut du service.
                }

                if (clientCertificate != null)
                {
                    req.ClientCertificates.Add(clientCertificate);
                }

                if (customHeaders != null)
                {
                    req.Headers.Add(customHeaders);
                }

                req.Method = "POST";
                req.ContentType = CONTENT_TYPE_FORM_URL_ENCODED;
                req.KeepAlive = true;

                // The body is sent as UTF-8 bytes, matching the charset in
                // CONTENT_TYPE_FORM_URL_ENCODED, and the request stream is closed before
                // GetResponse sends the request.
                byte[] bytes = Encoding.UTF8.GetBytes(messageBody);
                using (var writeStream = req.GetRequestStream())
                {
                    writeStream.Write(bytes, 0, bytes.Length);
                    writeStream.Close();
                }

                HttpWebResponse httpWebResponse;
                Reponse<R> resultat;
                try
                {
                    using (var webResponse = req.GetResponse())
                    {
                        httpWebResponse = (HttpWebResponse)webResponse;
                        resultat = Reponse<R>.ExtractReponse<R>(httpWebResponse);
                    }
                }
                catch (WebException ex)
                {
                    // A WebException becomes a Reponse built by GetReponsePourExceptionHttp, and
                    // unlike in DownloadService nothing is logged for it here.
                    resultat = Reponse<R>.GetReponsePourExceptionHttp<R>(ex, url);
                }

                return resultat;
            }
            catch (Exception ex)
            {
                // Any other exception, including one from writing the body or from a malformed
                // url, gives a 503 server error that is logged.
                var response = new Reponse<R>
                {
                    IsClientError = false,
                    StatusCode = 503,
                    IsValid = false,
                    ErrorMessage = string.Format("Erreur non gérée lors de l'envoi de la requête : {0} sur l'url {1} (POST)", ex, url)
                };

                Log.Error(MessageFormat.Create(response.ErrorMessage), ex, () => SendTo<R>(url, proxy, credentials, timeoutEnSeconde, customHeaders, clientCertificate), typeErreur: TypeErreur.Code, codeErreur: LogManager.CODE_ERREUR_PAR_DEFAUT);
                return response;
            }   
        }
        #endregion

        #region Private methods
        private string GetContenuFormulaireEntierEnString()
        {
            var builder = new StringBuilder();

            // Pairs are joined with '&' in the dictionary's enumeration order, each side encoded
            // as UTF-8; e.g. a="x y" and b="é" give "a=x+y&b=%c3%a9". With no pairs the body is
            // empty.
            foreach (var parametre in _parametres)
            {
                if (builder.Length != 0)
                    builder.Append("&");
                builder.Append(HttpUtility.UrlEncode(parametre.Key, Encoding.UTF8));
                builder.Append("=");
                builder.Append(HttpUtility.UrlEncode(parametre.Value, Encoding.UTF8));
            }

            return builder.ToString();
        }

        #endregion

        #region Private fields

        private const string ACCEPT_ALL_HEADER = "*/*";

        public const string CONTENT_TYPE_FORM_URL_ENCODED = "application/x-www-form-urlencoded; charset=utf-8";

        /// <summary>
        /// Keyed by parameter name with the default case-sensitive comparer, so names that differ
        /// only in case are sent as separate fields.
        /// </summary>
        private readonly System.Collections.Generic.IDictionary<string, string> _parametres = new System.Collections.Generic.Dictionary<string,string>();

        #endregion
    }
}
