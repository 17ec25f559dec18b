using System.Net;

namespace CyteNor.Analytics.Portail.Proxies
{
    /// <summary>
    /// Identifiants de l'utilisateur courant envoyés au portail.
    /// </summary>
    public interface IWaAnalyticsUtilisateurCourantService
    {
        ICredentials GetCredentials();
    }
}
