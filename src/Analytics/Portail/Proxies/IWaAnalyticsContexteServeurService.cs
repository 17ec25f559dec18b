namespace CyteNor.Analytics.Portail.Proxies
{
    /// <summary>
    /// Url de base du portail.
    /// </summary>
    public interface IWaAnalyticsContexteServeurService
    {
        string GetBaseUrl();
    }
}
