using System;
using System.Linq;

namespace CyteNor.Analytics.Portail.Proxies
{
    /// <summary>
    /// Extensions for the <see cref="Uri" /> class.
    /// </summary>
    public static class UriExtensions
    {
        #region Methods

        /// <summary>
        /// Appends the specified paths to the specified <see cref="Uri" />.
        /// </summary>
        /// <param name="uri">Uri to which the appends must be added.</param>
        /// <param name="paths">Paths to append.</param>
        /// <returns>The updated <see cref="Uri" />.</returns>
        public static Uri Append(this Uri uri, params string[] paths)
        {
            return new Uri(paths.Aggregate(
                uri.AbsoluteUri,
                (current, path) => string.Format("{0}/{1}", current.TrimEnd('/'), path.TrimStart('/'))));
        }

        #endregion
    }
}
