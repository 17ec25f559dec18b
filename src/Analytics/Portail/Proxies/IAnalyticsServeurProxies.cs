namespace CyteNor.Analytics.Portail.Proxies
{
    /// <summary>
    /// Façade de l'API du portail Analytics.
    /// </summary>
    public interface IAnalyticsServeurProxies
    {
        IProxyLogs Logs { get; set; }
    }
}
