using CyteNor.Core.BusinessTools;
using CyteNor.Core.Helpers;
using System;
using System.Collections.Specialized;
using System.Net;
using CyteNor.Analytics.Portail.Proxies.Properties;
using CyteNor.Core.Web.Client.HttpRequest;
using System.Security.Cryptography.X509Certificates;

namespace CyteNor.Analytics.Portail.Proxies
{
    /// <summary>
    /// Facade over the portal API: the generic JSON fetch, the status-to-message mapping, and the
    /// Logs and Test sub-proxies that are set from outside after construction.
    /// </summary>
    public class AnalyticsServeurProxies:IAnalyticsServeurProxies
    {
        public IWaAnalyticsUtilisateurCourantService UtilisateurCourantService { get; private set; }
        public IWaAnalyticsContexteServeurService ContexteServeurService { get; private set; }
        public IRequestService RequestService { get; private set; }

        public AnalyticsServeurProxies(IWaAnalyticsUtilisateurCourantService utilisateurCourantService,IWaAnalyticsContexteServeurService contexteServeurService, IRequestService requestService)
        {
            UtilisateurCourantService = utilisateurCourantService;
            ContexteServeurService = contexteServeurService;
            RequestService = requestService;
        }

        #region methode génériques
        /// <summary>
        /// Récupére un flux xml specifié par le lien, <see cref="Resultat{}"/> porte un objet de type <see cref="t:T"/> en cas de succés.
        /// </summary>
        /// <typeparam name="T">Type du resultat xml</typeparam>
        /// <param name="link">Link du fichier a récupérer</param>
        /// <param name="credentials">Credentials qui seront utilisées pour la connection, si null on utilise les credentials courants</param>
        /// <param name="customHeaders">Permet d'ajouter ou de specifier une valeur dans les headers</param>
        /// <returns>Fichier désérialisé sous forme d'objet de type <see cref="t:T" /> en cas de succés ou <see cref="Resultat{}"/> invalide.</returns>
        public Resultat<T> GetByLink<T>(string link, ICredentials credentials = null, NameValueCollection customHeaders = null)
        {
            // Any exception thrown inside the lambda, including the one raised for an invalid
            // response, ends up as an invalid Resultat instead of reaching the caller.
            return Resultat<T>.SafeExecute(resultat =>
            {
                // No proxy is passed here, unlike the sub-proxies, so this call never goes through
                // the internal network proxy.
                var reponse = RequestService.Get<T>(link, null, null, credentials
                    ?? UtilisateurCourantService.GetCredentials(), customHeaders, accept: "application/json, text/plain");
                if (!reponse.IsValid)
                {
                    throw new Exception(reponse.ErrorMessage);
                }
                resultat.Valeur = reponse.Valeur;
            });

        }

    /// <summary>
        /// Fournis un message par code retour.
        /// </summary>
        /// <param name="statusCode">Status http</param>
        /// <param name="messageException">Message déja deserializé si existant</param>
        /// <returns>Message d'erreur correspondant au status http</returns>
        public static string GetMessageErreurParCodeErreur(int statusCode, string messageException)
        {
            var message = string.Empty;
            // Only the 5xx codes listed plus 417 and 403 have a dedicated message; every other
            // code, 404 and 401 included, gets the unknown-code text even though resources exist
            // for them.
            switch (statusCode)
            {
                case 500:
                    message = Resources.ProxyBaseProxyServiceCodeErreur500;
                    break;

                case 501:
                    message = Resources.ProxyBaseProxyServiceCodeErreur501;
                    break;

                case 502:
                    message = Resources.ProxyBaseProxyServiceCodeErreur502;
                    break;

                case 503:
                    message = Resources.ProxyBaseProxyServiceCodeErreur503;
                    break;

                case 504:
                    message = Resources.ProxyBaseProxyServiceCodeErreur504;
                    break;

                case 505:
                    message = Resources.ProxyBaseProxyServiceCodeErreur505;
                    break;

                case 507:
                    message = Resources.ProxyBaseProxyServiceCodeErreur507;
                    break;

                case 509:
                    message = Resources.ProxyBaseProxyServiceCodeErreur509;
                    break;

                case 417:
                    message = Resources.ProxyBaseProxyServiceCodeErreur417;
                    break;

                case 403:
                    message = Resources.ProxyBaseProxyServiceCodeErreur403;
                    break;

                default:
                    message = Resources.ProxyBaseProxyServiceCodeErreurInconnu;
                    break;
            }

            //If an exception was serialized in the response we add it to the default message
            if (!string.IsNullOrEmpty(messageException))
            {
                message += Environment.NewLine;
                message += Environment.NewLine;
                message += Resources.ProxyBaseProxyServiceDetailErreur;
                message += Environment.NewLine;
                message += messageException;
            }

            return message;
        }
        #endregion

        #region Regions
        
        /// <summary>
        /// Settable and not assigned by the constructor, so these stay null unless the container or
        /// caller sets them.
        /// </summary>
        public IProxyLogs Logs { get; set; }
        public IProxyTest Test { get; set; }
        #endregion
    }
}
