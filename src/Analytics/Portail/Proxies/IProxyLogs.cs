using System.Net;
using CyteNor.Analytics.Portail.Ressource;
using CyteNor.Core.Helpers;

namespace CyteNor.Analytics.Portail.Proxies
{
    /// <summary>
    /// Appels de la ressource api/V1/Logs du portail.
    /// </summary>
    public interface IProxyLogs
    {
        ResultatWeb<TestDto> Get(int id, ICredentials credentials = null);

        ResultatWeb<UploadDocumentDto> Post(UploadDocumentDto document, ICredentials credentials = null);
    }
}
