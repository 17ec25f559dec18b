/*
 * Decides whether HTTP calls must go through a fixed web proxy. It resolves a fixed host name
 * once, and if any returned address equals a fixed IP, it treats the machine as on that network
 * and hands out the preconfigured proxy; otherwise it returns null. All state is static, so every
 * instance gets the same answer.
 */
using System.Linq;
using System.Net;
using CyteNor.Core.LogCore;
using CyteNor.Core.StringTools;

namespace CyteNor.Analytics.Portail.Proxies
{
    public class ProxyNotairesService
    {
        private const string URL_REAL_CHECK = "network-check.example";
        private static readonly IPAddress _ipSurReal = IPAddress.Parse("1.1.1.1");

        private static readonly IWebProxy _proxy = new WebProxy("proxy.example", 8080)
        {
            Credentials = new NetworkCredential("<proxy-user>", "<proxy-password>")
        };

        private static bool _estSurReal;

        #region Proxy
        private static readonly object InitLock = new object();
        private static bool _detectionProxyEffectuee;

        public IWebProxy GetProxySiNecessaire()
        {
            return ForcerActivationProxy() ? _proxy : null;
        }
        #endregion


        public bool PosteConnecteSurReal()
        {
            DetecterReseauSiNecessaire();
            return _estSurReal;
        }
        #region DétectionReseau
        private void DetecterReseauSiNecessaire()
        {
            // The lock makes concurrent first calls run the DNS lookup only once. A failed lookup
            // is logged and leaves the done flag unset, so the next call tries again; until one
            // succeeds, _estSurReal keeps its default false and no proxy is used.
            lock (InitLock)
            {
                if (_detectionProxyEffectuee == false)
                {
                    try
                    {
                        var ipList = Dns.GetHostEntry(URL_REAL_CHECK).AddressList;
                        _estSurReal = ipList.Any(add => add.Equals(_ipSurReal));
                        _detectionProxyEffectuee = true;
                    }
                    catch (System.Exception exception)
                    {
                        Log.Error(
                            MessageFormat.Create("Erreur lors de la résolution DNS real ({0}).", URL_REAL_CHECK),
                            exception);

                    }
                }
            }
        }        
        #endregion
        private bool ForcerActivationProxy()
        {
            if (PosteConnecteSurReal() == false)
            {
                return false;
            }

            return true;
        }
    }
}
