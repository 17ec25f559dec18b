/*
 * Downloads a URL to a local file with an HTTP GET and reports the outcome as a Reponse<FileInfo>
 * rather than throwing. The public Download only forwards to the private worker. The worker builds
 * the request from statics shared with other services: the license and default timeout on
 * RequestService, and the log flags on WebClientConfiguration. Writing the body to disk, progress
 * reports and cancellation checks are left to Reponse.ExtractReponseVersFichier. Cancellation
 * reaches the caller as an exception, while other failures are turned into an invalid Reponse with
 * a status code.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;
using CyteNor.Core.Configuration;

namespace CyteNor.Core.Web.Client.HttpRequest
{
    [ComVisible(true)]
    public class DownloadService : IDownloadService
    {
        #region Public Methods

        /// <summary>
        /// The worker takes the timeout before the token, so the arguments are passed on in a
        /// different order than they arrive.
        /// </summary>
        public Reponse<System.IO.FileInfo> Download(string url, string cheminFichierDestination, CancellationToken cancellationToken, Helpers.IProgress<int> progress = null, int? timeoutEnSeconde = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            return DownloadReponseHttp(url, cheminFichierDestination, timeoutEnSeconde, cancellationToken, progress, proxy, credentials, customHeaders, clientCertificate, acceptContentType);
        }

        #endregion

        #region Private Methods

        private Reponse<System.IO.FileInfo> DownloadReponseHttp(string url, string cheminFichierDestination, int? timeoutEnSeconde, CancellationToken cancellationToken, Helpers.IProgress<int> progress = null, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null, string acceptContentType = "application/json, text/plain")
        {
            try
            {
                var reponse = new Reponse<System.IO.FileInfo>();
                // Creation de la requête
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = HttpMethod.Get.ToString();
                request.Accept = acceptContentType;
                // Gzip or deflate bodies are decoded by the framework before
                // ExtractReponseVersFichier reads them, so the file receives the decoded bytes.
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                request.Headers.Add(
                    HttpRequestHeader.AcceptCharset,
                    "utf-8");

                // The license set through WebClientConfiguration.SetLicence is static, so it goes
                // on every download; a null or blank value sends no CleLicence header.
                if (!string.IsNullOrWhiteSpace(RequestService.Licence))
                {
                    // Ajoute la licence si besoin.
                    request.Headers.Add("CleLicence", RequestService.Licence);
                }

                if (proxy != null)
                {
                    request.Proxy = proxy;
                }

                if (credentials != null)
                {
                    request.Credentials = credentials;
                    request.PreAuthenticate = true;
                }

                if (clientCertificate != null)
                {
                    request.ClientCertificates.Add(clientCertificate);
                }

                if (customHeaders != null)
                {
                    request.Headers.Add(customHeaders);
                }

                if (timeoutEnSeconde.HasValue)
                {
                    // Seconds become milliseconds, e.g. 30 gives 30000; above 2147483 seconds the
                    // product wraps negative, the Timeout setter throws, and the outer catch
                    // reports a 503.
                    request.Timeout = timeoutEnSeconde.Value * 1000;
                }
                else
                {
                    request.Timeout = RequestService.DEFAULT_TIMEOUT_EN_SECONDE * 1000; // Valeur par défaut du service.
                }

                try
                {
                    using (var response = request.GetResponse())
                    {
                        var httpWebResponse = (HttpWebResponse)response;
                        // The response is disposed as soon as extraction returns, so
                        // ExtractReponseVersFichier must finish reading the body inside this
                        // block.
                        reponse = Reponse<System.IO.FileInfo>.ExtractReponseVersFichier(httpWebResponse, cheminFichierDestination, cancellationToken, progress);
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown here so the catch-all below does not turn a cancellation raised
                    // during extraction into a 404 response.
                    throw;
                }
                catch (WebException ex)
                {
                    // GetReponsePourExceptionHttp builds the Reponse from the WebException; it is
                    // then logged only when the flag for its error class is on.
                    reponse = Reponse<System.IO.FileInfo>.GetReponsePourExceptionHttp<System.IO.FileInfo>(ex, url);
                    var errorMessageAffiche = "<Pas de message d'erreur>";
                    if (!string.IsNullOrWhiteSpace(reponse.ErrorMessage))
                    {
                        errorMessageAffiche = reponse.ErrorMessage;
                    }
                    string urlRequete = RequestService.GetFullUriPath(request.RequestUri);
                    string httpMethod = request.Method;


                    if (reponse.IsClientError && WebClientConfiguration.LogSiErreurClient)
                    {
                        Log.Error(MessageFormat.Create("Erreur {0} sur {1} ({2}): {3}", reponse.StatusCode, urlRequete, httpMethod, errorMessageAffiche), typeErreur: TypeErreur.Code, codeErreur: LogManager.CODE_ERREUR_PAR_DEFAUT);
                    }

                    // Any response not marked IsClientError counts as a server error here, so with
                    // both flags on every WebException is logged, each at most once.
                    if (!reponse.IsClientError && WebClientConfiguration.LogSiErreurServeur)
                    {
                        Log.Error(MessageFormat.Create("Erreur {0} sur {1} ({2}): {3}", reponse.StatusCode, urlRequete, httpMethod, errorMessageAffiche), typeErreur: TypeErreur.Code, codeErreur: LogManager.CODE_ERREUR_PAR_DEFAUT);
                    }
                    // en tout cas, on a bien une reponse 
                }
                catch (Exception ex)
                {
                    // Other failures while getting or reading the response become an invalid
                    // client-error Reponse with status 404, carrying the full exception text, and
                    // are not logged.
                    reponse = new Reponse<System.IO.FileInfo> { IsClientError = true, StatusCode = 404, ErrorMessage = string.Format("Le serveur distant {0} n'a pas pu être contacté pour la raison suivante : {1}", url, ex), IsValid = false };
                }
                return reponse;
            }
            catch (OperationCanceledException)
            {
                // The inner rethrow arrives here and must pass through again, otherwise the
                // catch-all below would wrap it as a 503.
                throw;
            }
            catch (Exception ex)
            {
                // Failures outside the response stage, for example a malformed url in
                // WebRequest.Create, give a 503 server error that is logged whatever the log flags
                // say.
                var response = new Reponse<System.IO.FileInfo>
                {
                    IsClientError = false,
                    StatusCode = 503,
                    IsValid = false,
                    ErrorMessage = string.Format("Erreur non gérée lors de l'envoi de la requête : {0} sur l'url {1}", ex, url)
                };

                Log.Error(MessageFormat.Create(response.ErrorMessage), ex, () => DownloadReponseHttp(url, cheminFichierDestination, timeoutEnSeconde, cancellationToken, progress, proxy, credentials, customHeaders, clientCertificate, acceptContentType), typeErreur: TypeErreur.Code, codeErreur: LogManager.CODE_ERREUR_PAR_DEFAUT);
                return response;
            }
        }

        #endregion
    }
}
