/*
 * Fetches one TestDto by id from the analytics server's api/V1/Test/Get endpoint. It takes the
 * base URL from the server-context service and uses the credentials passed in or, if null, the
 * current user's. The request goes through the proxy returned by ProxyNotairesService when network
 * detection asks for one. Everything runs inside SafeExecute, the HTTP context is recorded on the
 * result, and failures are reported through a parsed ValidationMetier plus a status-based message
 * from AnalyticsServeurProxies.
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
    public class ProxyTest : IProxyTest
    {
        public IWaAnalyticsUtilisateurCourantService UtilisateurCourantService { get; private set; }
        public IWaAnalyticsContexteServeurService ContexteServeurService { get; private set; }
        public IRequestService RequestService { get; private set; }
        public IDownloadService DownloadService { get; private set; }
        public IUploadService UploadService { get; private set; }
        

        /// <summary>
        /// Static and replaced by every constructor call; detection state lives in static fields of
        /// ProxyNotairesService, so the answer is shared anyway.
        /// </summary>
        private static ProxyNotairesService ProxyNotairesService { get; set; }
        public ProxyTest(IWaAnalyticsUtilisateurCourantService utilisateurCourantService, IWaAnalyticsContexteServeurService contexteServeurService, IRequestService requestService, IDownloadService downloadService, IUploadService uploadService)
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
                    // Throws on a null or relative base URL, so
                    // SimpleWaAnalyticsContexteServeurService.SetUrl must have been given an
                    // absolute URL first.
                    var baseUrl = new Uri(ContexteServeurService.GetBaseUrl());
                    var callUrl = "api/V1/Test/Get";
                    var queryString = new QueryString();

                    queryString.Add("id", id.ToString(CultureInfo.InvariantCulture));
                    var url = baseUrl.Append(callUrl, queryString.ToString());

                    var reponse = RequestService.Get<TestDto>(url.ToString(), null, ProxyNotairesService.GetProxySiNecessaire(), credentials ?? UtilisateurCourantService.GetCredentials(), accept:"application/json, text/plain");
                    // Recorded before the validity check so status, verb and URL are kept on both
                    // success and failure.
                    resultat.ContextHttpValidationMetier = new ContextHttpValidationMetier
                    {
                        StatusCode = reponse.StatusCode,
                        Method = "GET",
                        Url = url.ToString()
                    };

                    if (!reponse.IsValid)
                    {
                        if (!string.IsNullOrWhiteSpace(reponse.ErrorMessage))
                        {
                            try
                            {
                                // Only a non-blank error body is parsed; invalid JSON or a null
                                // result is swallowed and the existing ValidationMetier stays.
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

                        // The business validation is handled first; then the status text, such as
                        // the 503 resource message, is wrapped with the raw error body appended as
                        // detail.
                        resultat.ValidationMetier.LeverExceptionMetierSiErreurMetier();
                        resultat.EngloberException(new Exception(AnalyticsServeurProxies.GetMessageErreurParCodeErreur(reponse.StatusCode, reponse.ErrorMessage)));
                    }

                    // Runs whether or not the response was valid, so Valeur is set from the
                    // response in both cases.
                    resultat.Valeur = reponse.Valeur;
                }
            );

        }
    }
}
