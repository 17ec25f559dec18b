/*
 * Holds one process-wide base URL for server calls. SetUrl stores it and GetBaseUrl reads it under
 * the same lock; until SetUrl runs, GetBaseUrl returns null.
 */
using System;
namespace CyteNor.Analytics.Portail.Proxies
{
    public class SimpleWaAnalyticsContexteServeurService : IWaAnalyticsContexteServeurService
    {
        private static String _baseUrl;
        private static readonly object _baseUrlLockObject = new object();

        public string GetBaseUrl()
        {
            lock (_baseUrlLockObject)
            {
                return _baseUrl;
            }
        }
        public static void SetUrl(string baseUrl)
        {
            lock (_baseUrlLockObject)
            {
                _baseUrl = baseUrl;
            }
        }

    }
}
