/*
 * Calls the Logs endpoints of the analytics server. Get fetches one item by id and Post uploads a
 * document. Both build the URL from the base URL held by the server-context service. They send the
 * credentials passed in or, when none are given, the current user's, and go through the proxy that
 * ProxyNotairesService returns, which may be null. Each call runs inside SafeExecute and records
 * status, verb and URL on the result. On failure it tries to read the error body as a
 * ValidationMetier, then wraps a message chosen from the HTTP status by
 * AnalyticsServeurProxies.GetMessageErreurParCodeErreur.
 */
using System;
using System.Globalization;
using System.Net;
using CyteNor.Analytics.Portail.Ressource;
using CyteNor.Core.BusinessTools;
using CyteNor.Core.Helpers;
using CyteNor.Core.Web.Client.HttpRequest;
using Newtonsoft.Json;

namespace CyteNor.Analytics.Portail.Proxies
{
    public class ProxyLogs : IProxyLogs
    {
        public IWaAnalyticsUtilisateurCourantService UtilisateurCourantService { get; private set; }
        public IWaAnalyticsContexteServeurService ContexteServeurService { get; private set; }
        public IRequestService RequestService { get; private set; }
        public IDownloadService DownloadService { get; private set; }
        public IUploadService UploadService { get; private set; }
        

        /// <summary>
        /// Static, so all ProxyLogs instances share it and each constructor call replaces it; the
        /// network-detection state behind it is also static, so replacing it keeps the detection
        /// result.
        /// </summary>
        private static ProxyNotairesService ProxyNotairesService { get; set; }
        public ProxyLogs(IWaAnalyticsUtilisateurCourantService utilisateurCourantService, IWaAnalyticsContexteServeurService contexteServeurService, IRequestService requestService, IDownloadService downloadService, IUploadService uploadService)
        {
            UtilisateurCourantService = utilisateurCourantService;
            ContexteServeurService = contexteServeurService;
            RequestService = requestService;
            DownloadService = downloadService;
            UploadService = uploadService;

            ProxyNotairesService = new ProxyNotairesService();
        }


        /// <param name="id">Id de l'objet a retrouver.</param>
        /// <param name="credentials">Credentials qui seront utilisées pour la connection, si null on utilise les credentials courants</param>
        /// <returns>Return un objet du type <see cref="t:TResultat" /> en cas de succés, sinon retourne <see cref="ResultatWeb{}" /> invalide avec le message d'erreur.</returns>
        public ResultatWeb<TestDto> Get(int id, ICredentials credentials = null)
        {
            return ResultatWeb<TestDto>.SafeExecute(resultat =>
                {
                    // A null or relative base URL makes the Uri constructor throw here, before any
                    // request is sent.
                    var baseUrl = new Uri(ContexteServeurService.GetBaseUrl());
                    var callUrl = "api/V1/Logs/Get";
                    var queryString = new QueryString();

                    // Invariant culture keeps the id's text independent of the current thread
                    // culture.
                    queryString.Add("id", id.ToString(CultureInfo.InvariantCulture));
                    var url = baseUrl.Append(callUrl, queryString.ToString());

                    // The proxy argument is null unless network detection says a proxy is needed;
                    // the Accept header asks for JSON or plain text.
                    var reponse = RequestService.Get<TestDto>(url.ToString(), null, ProxyNotairesService.GetProxySiNecessaire(), credentials ?? UtilisateurCourantService.GetCredentials(), accept:"application/json, text/plain");
                    // Filled in before the validity check so status, verb and URL are on the
                    // result whether the call succeeded or failed.
                    resultat.ContextHttpValidationMetier = new ContextHttpValidationMetier
                    {
                        StatusCode = reponse.StatusCode,
                        Method = "GET",
                        Url = url.ToString()
                    };

                    if (!reponse.IsValid)
                    {
                        // The server may put a serialized ValidationMetier in the error body; a
                        // null or blank body skips the parse.
                        if (!string.IsNullOrWhiteSpace(reponse.ErrorMessage))
                        {
                            // A body that is not ValidationMetier JSON, or that deserializes to
                            // null, leaves the result's existing ValidationMetier as it was; the
                            // status-based message below still reports the failure.
                            try
                            {
                                var validationMetier = JsonConvert.DeserializeObject<ValidationMetier>(reponse.ErrorMessage);
                                if (validationMetier != null)
                                {
                                    resultat.ValidationMetier = validationMetier;
                                }
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }

                        // LeverExceptionMetierSiErreurMetier runs on the business validation
                        // first; the generic message is wrapped after it. For example, status 404
                        // is not in the switch, so it gets the unknown-code text, then a blank
                        // line, the detail label and the raw error body.
                        resultat.ValidationMetier.LeverExceptionMetierSiErreurMetier();
                        resultat.EngloberException(new Exception(AnalyticsServeurProxies.GetMessageErreurParCodeErreur(reponse.StatusCode, reponse.ErrorMessage)));
                    }

                    // Also reached after a failure, so Valeur takes whatever the response carried
                    // even once EngloberException has been called.
                    resultat.Valeur = reponse.Valeur;
                }
            );

        }
        /// <param name="document">objet a uploader au format de type <see cref="t:UploadDocumentDto" />.</param>
        /// <param name="credentials">Credentials qui seront utilisées pour la connection, si null on utilise les credentials courants</param>
        /// <returns>Return un objet du type <see cref="UploadDocumentDto" /> en cas de succés, sinon retourne <see cref="ResultatWeb{}" /> invalide avec le message d'erreur.</returns>
        public ResultatWeb<UploadDocumentDto> Post(UploadDocumentDto document, ICredentials credentials = null)
        {
            return ResultatWeb<UploadDocumentDto>.SafeExecute(resultat =>
                {
                    // Throws if no base URL has been set; inside SafeExecute that becomes an
                    // invalid result, as do a failed upload and a business error.
                    var baseUrl = new Uri(ContexteServeurService.GetBaseUrl());
                    var callUrl = "api/V1/Logs";

                    var url = baseUrl.Append(callUrl);
                    // The upload goes to the collection URL with no query string; the same
                    // AbsoluteUri text is used for the request and the recorded context.
                    var reponse = UploadService.UploadDocument<UploadDocumentDto>(url.AbsoluteUri, document, credentials ?? UtilisateurCourantService.GetCredentials(), ProxyNotairesService.GetProxySiNecessaire());

                    resultat.ContextHttpValidationMetier = new ContextHttpValidationMetier
                    {
                        StatusCode = reponse.StatusCode,
                        Method = "POST",
                        Url = url.AbsoluteUri
                    };

                    // Unlike Get, Valeur is copied only when the upload succeeded.
                    if (reponse.IsValid)
                    {
                        resultat.Valeur = reponse.Valeur;
                    }
                    else
                    {

                        // Same error-body handling as Get: a parsed ValidationMetier replaces the
                        // result's, and a parse failure is ignored.
                        if (!string.IsNullOrWhiteSpace(reponse.ErrorMessage))
                        {
                            try
                            {
                                var validationMetier = JsonConvert.DeserializeObject<ValidationMetier>(reponse.ErrorMessage);
                                if (validationMetier != null)
                                {
                                    resultat.ValidationMetier = validationMetier;
                                }
                            }
                            catch
                            {
                                //Do nothing
                            }
                        }

                        resultat.ValidationMetier.LeverExceptionMetierSiErreurMetier();
                        resultat.EngloberException(new Exception(AnalyticsServeurProxies.GetMessageErreurParCodeErreur(reponse.StatusCode, reponse.ErrorMessage)));
                    }
                }
            );
        }

      
    }
}
