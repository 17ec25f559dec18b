/*
 * Gives a CoreConfiguration an entry point that returns a new WebClientConfiguration for chaining
 * web client settings.
 */
using System.Runtime.InteropServices;

namespace CyteNor.Core.Configuration
{
    [ComVisible(true)]
    public static class WebClientConfigurationExtensions
    {
        #region Public methods

        public static WebClientConfiguration WebClient(this CoreConfiguration config)
        {
            return new WebClientConfiguration();
        }

        #endregion
    }
}
