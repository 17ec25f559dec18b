/*
 * Stateless type whose private constructor leaves Create as the only way to obtain an instance.
 */
namespace CyteNor.Core.Configuration
{
    public class CoreConfiguration
    {
        private CoreConfiguration()
        {

        }

        public static CoreConfiguration Create()
        {
            return new CoreConfiguration();
        }
    }
}
