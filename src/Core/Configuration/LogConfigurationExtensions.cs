using System.Runtime.InteropServices;

namespace CyteNor.Core.Configuration
{
    [ComVisible(true)]
    public static class LogConfigurationExtensions
    {
        #region Public methods

        public static LogConfiguration Log(this CoreConfiguration config)
        {
            var instance = new LogConfiguration();
            return instance;
        }

        #endregion
    }
}
