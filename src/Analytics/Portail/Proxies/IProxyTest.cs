using System.Net;
using CyteNor.Analytics.Portail.Ressource;
using CyteNor.Core.Helpers;

namespace CyteNor.Analytics.Portail.Proxies
{
    /// <summary>
    /// Appel de la ressource de test api/V1/Test du portail.
    /// </summary>
    public interface IProxyTest
    {
        ResultatWeb<TestDto> Get(int id, ICredentials credentials = null);
    }
}
