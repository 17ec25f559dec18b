using System.Runtime.InteropServices;
using CyteNor.Core.Configuration;

namespace CyteNor.Core.Configuration
{
    [ComVisible(true)]
    public static class WebClientConfigurationExtensions
    {
        #region Public methods

        public static WebClientConfiguration WebClient(this CoreConfiguration config)
        {
            var instance = new WebClientConfiguration();
            return instance;
        }

        #endregion
    }
}
