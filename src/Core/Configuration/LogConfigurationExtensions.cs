/*
 * Adds a Log() extension on CoreConfiguration that returns a new LogConfiguration on every call
 * and never reads the configuration it extends.
 */
using System.Runtime.InteropServices;

namespace CyteNor.Core.Configuration
{
    [ComVisible(true)]
    public static class LogConfigurationExtensions
    {
        #region Public methods

        public static LogConfiguration Log(this CoreConfiguration config)
        {
            return new LogConfiguration();
        }

        #endregion
    }
}
