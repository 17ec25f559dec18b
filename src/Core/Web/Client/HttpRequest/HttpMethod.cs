using System;
using System.Runtime.InteropServices;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.Web.Client.HttpRequest
{
    /// <summary>
    /// HTTP method compared without regard to case. The static instances let callers use Get, Post
    /// and the others without allocating.
    /// </summary>
    [ComVisible(true)]
    public class HttpMethod : IEquatable<HttpMethod>
    {
        private static readonly HttpMethod _getMethod = new HttpMethod("GET");
        private static readonly HttpMethod _putMethod = new HttpMethod("PUT");
        private static readonly HttpMethod _postMethod = new HttpMethod("POST");
        private static readonly HttpMethod _deleteMethod = new HttpMethod("DELETE");
        private static readonly HttpMethod _headMethod = new HttpMethod("HEAD");
        private static readonly HttpMethod _optionsMethod = new HttpMethod("OPTIONS");
        private static readonly HttpMethod _traceMethod = new HttpMethod("TRACE");                
        private string _method;

        /// <summary>Represents an HTTP GET protocol method.</summary>
        /// <returns>Returns <see cref="HttpMethod"/>.Represents an HTTP GET protocol method.</returns>
        public static HttpMethod Get
        {
            get { return _getMethod; }
        }

        /// <summary>Represents an HTTP PUT protocol method.</summary>
        /// <returns>Returns <see cref="HttpMethod"/>.Represents an HTTP PUT protocol method that is used to replace an entity identified by a URI.</returns>
        public static HttpMethod Put
        {
            get { return _putMethod; }
        }

        /// <summary>Represents an HTTP POST protocol method that is used to post a new entity as an addition to a URI.</summary>
        /// <returns>Returns <see cref="HttpMethod"/>.Represents an HTTP POST protocol method that is used to post a new entity as an addition to a URI.</returns>
        public static HttpMethod Post
        {
            get { return _postMethod; }
        }

        /// <summary>Represents an HTTP DELETE protocol method.</summary>
        /// <returns>Returns <see cref="HttpMethod"/>.Represents an HTTP DELETE protocol method.</returns>
        public static HttpMethod Delete
        {
            get { return _deleteMethod; }
        }

        /// <summary>Represents an HTTP HEAD protocol method. The HEAD method is identical to GET except that the server only returns message-headers in the response, without a message-body.</summary>
        /// <returns>Returns <see cref="HttpMethod"/>. Represents an HTTP HEAD protocol method.</returns>
        public static HttpMethod Head
        {
            get { return _headMethod; }
        }

        /// <summary>Represents an HTTP OPTIONS protocol method.</summary>
        /// <returns>Returns <see cref="HttpMethod"/>.Represents an HTTP OPTIONS protocol method.</returns>
        public static HttpMethod Options
        {
            get { return _optionsMethod; }
        }

        /// <summary>Represents an HTTP TRACE protocol method.</summary>
        /// <returns>Returns <see cref="HttpMethod"/>.Represents an HTTP TRACE protocol method.</returns>
        public static HttpMethod Trace
        {
            get { return _traceMethod; }
        }

        /// <summary>Gets the HTTP method represented by this instance.</summary>
        /// <returns>Returns <see cref="T:System.String"/>.The HTTP method represented by this instance.</returns>
        public string Method
        {
            get { return _method; }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="HttpMethod"/> with a specific HTTP method.
        /// </summary>
        /// <returns>
        /// Returns <see cref="HttpMethod"/>.A new HTTP method.
        /// </returns>
        /// <param name="method">HTTP method.</param>
        public HttpMethod(string method)
        {           
            Check.MethodParameter.NonNullEtNonVide(() => method);
            // Stored in upper case, so ToString and Method always return the upper-case form, e.g.
            // "post" gives "POST".
            _method = method.ToUpperInvariant();
        }        

        /// <summary>
        /// Determines whether the current HTTP method is equal to another object.
        /// </summary>
        /// <returns>
        /// Returns <see cref="T:System.Boolean"/>.true if <paramref name="other"/> is an HTTP method that has the same value as the current object; otherwise, false.
        /// </returns>
        /// <param name="other">The HTTP method to compare with the current object. </param>
        public bool Equals(HttpMethod other)
        {
            // Cast to object so this test does not call the overloaded == operator, which would
            // recurse back into Equals.
            if ((object)other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Quick path when both instances hold the same string object.
            if (object.ReferenceEquals(_method, other.Method))
            {
                return true;
            }

            // Case-insensitive, to stay in line with GetHashCode; since both values are already
            // upper case, this only matters for extra safety.
            return (string.Compare(this.Method, other.Method, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// Returns <see cref="T:System.String"/>.An HTTP method represented as a <see cref="T:System.String"/>.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            return this.Method;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// Returns <see cref="T:System.Boolean"/>.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            // Any object that is not an HttpMethod, or is null, compares as not equal.
            return (this.Equals(obj as HttpMethod));
        }
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// Returns <see cref="T:System.Int32"/>.A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Upper-cases again so equal methods in any case give the same hash, as Equals
            // requires.
            return _method.ToUpperInvariant().GetHashCode();
        }

        /// <summary>
        /// Compares two <see cref="HttpMethod"/> instances for equality.
        /// </summary>
        /// <returns>
        /// Returns <see cref="T:System.Boolean"/>.true if <paramref name="left"/> and <paramref name="right"/> are the same HTTP method; otherwise, false.
        /// </returns>
        /// <param name="left">The first instance of <see cref="HttpMethod"/> to compare.</param>
        /// <param name="right">The second instance of <see cref="HttpMethod"/> to compare.</param>
        public static bool operator ==(HttpMethod left, HttpMethod right)
        {
            // Casts to object here to avoid calling == recursively; two nulls are equal, and a
            // null is never equal to an instance.
            if ((object)left == null)
            {
                return ((object)right == null);
            }

            if ((object)right == null)
            {
               return ((object)left == null);
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Compares two <see cref="HttpMethod"/> instances for inequality.
        /// </summary>
        /// <returns>
        /// Returns <see cref="T:System.Boolean"/>.true if <paramref name="left"/> and <paramref name="right"/> are not the same HTTP method; otherwise, false.
        /// </returns>
        /// <param name="left">The first instance of <see cref="HttpMethod"/> to compare.</param>
        /// <param name="right">The second instance of <see cref="HttpMethod"/> to compare.</param>
        public static bool operator !=(HttpMethod left, HttpMethod right)
        {
            return !(left == right);
        }      
    }
}
