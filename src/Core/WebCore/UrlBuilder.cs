/*
 * Builds URL strings from a base that may hold {name} placeholders. Segment values are substituted
 * into those placeholders, and query-string values are appended after the base. Values passed to
 * the Add methods are converted by their exact runtime type through _typeToActionMap, and unknown
 * types are escaped. CreateFromFullUrl instead parses an existing URL and keeps its raw query
 * values. Generate rebuilds the string on every call, so a builder can be edited with
 * ChangeQueryStringVariable and regenerated, as ListeRessources does for its next and previous
 * links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.WebCore
{
    public class UrlBuilder
    {
        /// <summary>
        /// Query parameters by name, with values already in their final string form. Null or
        /// whitespace values are kept here but left out by Generate.
        /// </summary>
        private readonly Dictionary<string, string> _queryStringVariables;
        /// <summary>
        /// Values substituted for {name} placeholders in _urlBase each time Generate runs.
        /// </summary>
        private readonly Dictionary<string, string> _segmentVariables;

        /// <summary>
        /// Everything before the query string; it is never modified, so each Generate starts from
        /// it afresh.
        /// </summary>
        private readonly string _urlBase;

        /// <summary>
        /// Looked up by the value's exact runtime type. A boxed int? is found as int, but any type
        /// not listed here goes to GetValueForUnknownType.
        /// </summary>
        private static readonly Dictionary<Type, Func<object, string>> _typeToActionMap = new Dictionary<Type, Func<object, string>>
        {
            { typeof(int), GetValueForInt },
            { typeof(DateTime), GetValueForDate },
            { typeof(decimal), GetValueForDecimal},
            { typeof(bool), GetValueForBool },
            { typeof(double), GetValueForDouble },
            { typeof(float), GetValueForFloat }
        };


        public UrlBuilder(string urlBase)
        {
            Check.MethodParameter.NonNullEtNonVide(() => urlBase);

            _queryStringVariables = new Dictionary<string, string>();
            _segmentVariables = new Dictionary<string, string>();
            _urlBase = urlBase;
        }


        /// <summary>
        /// Dictionary.Add throws ArgumentException when the name is already present;
        /// ChangeQueryStringVariable is the way to replace a value. A null value is stored and
        /// later skipped.
        /// </summary>
        public void AddQueryStringVariables(string name, object value)
        {
            Check.MethodParameter.NonNullEtNonVide(() => name);

            #region Transform Entree En String

            string parameterValue;

            if (value == null)
            {
                parameterValue = null;
            }
            else
            {
                var type = value.GetType();

                if (_typeToActionMap.ContainsKey(type))
                {
                    parameterValue = _typeToActionMap[type](value);
                }
                else
                {
                    parameterValue = GetValueForUnknownType(value);
                }
            }

            #endregion

            _queryStringVariables.Add(name, parameterValue);
        }

        /// <summary>
        /// Unlike query variables, a segment value may not be null, and a duplicate name also
        /// throws from Dictionary.Add.
        /// </summary>
        public void AddSegmentVariables(string name, object value)
        {
            Check.MethodParameter.NonNullEtNonVide(() => name);
            Check.MethodParameter.NonNull(() => value);

            #region Transform Entree En String

            var typeEntree = value.GetType();
            string parameterValue = _typeToActionMap.ContainsKey(typeEntree)
                ? _typeToActionMap[typeEntree](value)
                : GetValueForUnknownType(value);

            #endregion

            _segmentVariables.Add(name, parameterValue);
        }

        /// <summary>
        /// The indexer adds or overwrites, and the value is stored verbatim, with no conversion or
        /// escaping.
        /// </summary>
        public void ChangeQueryStringVariable(string nomParametre, string valeurParametre)
        {
            Check.MethodParameter.NonNullEtNonVide(() => nomParametre);

            _queryStringVariables[nomParametre] = valeurParametre;
        }


        public string Generate()
        {
            var url = new StringBuilder(_urlBase);

            foreach (var segmentVariable in _segmentVariables)
            {
                // Replaces every occurrence of the placeholder; a placeholder with no matching
                // segment stays literally in the output.
                url.Replace("{" + segmentVariable.Key + "}", segmentVariable.Value);
            }

            bool isFirstParameter = true;
            // Parameters whose value is null, empty or whitespace are dropped, e.g. limit "10"
            // with start "" produces only "?limit=10".
            foreach (var queryParametre in _queryStringVariables.Where(queryParametre => !string.IsNullOrWhiteSpace(queryParametre.Value)))
            {
                if (isFirstParameter)
                {
                    isFirstParameter = false;
                    url.Append("?");
                }
                else
                {
                    url.Append("&");
                }

                // Keys are written as given and values as stored; any escaping comes only from the
                // conversion done when the value was added.
                url.Append(string.Format("{0}={1}", queryParametre.Key, queryParametre.Value));
            }

            return url.ToString();
        }


        public string GetValueOfQueryStringParameter(string nomParametre)
        {
            // Returns null for an absent name. Otherwise it returns the stored string, which may
            // be comma-joined or still escaped.
            return _queryStringVariables.ContainsKey(nomParametre) ? _queryStringVariables[nomParametre] : null;
        }


        public override string ToString()
        {
            return Generate();
        }


        public static UrlBuilder CreateFromFullUrl(string fullUrl)
        {
            Check.MethodParameter.NonNullEtNonVide(() => fullUrl);

            // Only the first '?' splits base from query, so any later '?' stays inside a parameter
            // value.
            var indiceQueryString = fullUrl.IndexOf('?');

            UrlBuilder urlBuilder;

            if (indiceQueryString != -1)
            {
                var urlBase = fullUrl.Substring(0, indiceQueryString);
                urlBuilder = new UrlBuilder(urlBase);

                string queryString = fullUrl.Substring(indiceQueryString + 1);
                // Empty pieces, such as the one between the ampersands in "a=1&&b=2", are
                // discarded.
                var parametres = queryString.Split(new[] {'&'}, System.StringSplitOptions.RemoveEmptyEntries);

                if (parametres.Length > 0)
                {
                    foreach (var queryParametre in parametres)
                    {
                        int indiceEgalParametre = queryParametre.IndexOf('=');

                        // Pieces without '=', such as a bare "debug", are dropped without error.
                        if (indiceEgalParametre != -1)
                        {
                            var nomParametre = queryParametre.Substring(0, indiceEgalParametre);
                            // Splits at the first '=' only, so "q=a=b" yields name q and value
                            // "a=b"; the value is kept undecoded.
                            var valeurParametre = queryParametre.Substring(indiceEgalParametre + 1);
                            // A repeated name is joined with commas, e.g. "id=1&id=2" stores id as
                            // "1,2".
                            urlBuilder._queryStringVariables[nomParametre] = urlBuilder._queryStringVariables.ContainsKey(nomParametre) ? urlBuilder._queryStringVariables[nomParametre] + "," + valeurParametre : valeurParametre;
                        }
                    }
                }
            }
            else
            {
                // With no '?', the whole URL becomes the base and there are no query variables.
                urlBuilder = new UrlBuilder(fullUrl);
            }

            return urlBuilder;
        }

		/// <summary>
		/// Booleans become "1" or "0" rather than True or False.
		/// </summary>
		public static string GetValueForBool(object value)
        {
            var valeurTyped = (bool)value;

            var outputValue = valeurTyped ? "1" : "0";

            return outputValue;
        }

        public static string GetValueForDate(object value)
        {
            var valeurTyped = (DateTime)value;
            // The sortable "s" format gives yyyy-MM-ddTHH:mm:ss with no time zone, and escaping
            // then turns each ':' into %3A.
            var dateString = valeurTyped.ToString("s");
            var outputValue = Uri.EscapeDataString(dateString);
            return outputValue;
        }

        public static string GetValueForDecimal(object value)
        {
            var valeurTyped = (decimal)value;

            // The invariant culture keeps '.' as the decimal separator, so 1.5m gives "1.5" even
            // under a culture that writes "1,5"; the double and float converters below do the
            // same.
            var outputValue = valeurTyped.ToString(CultureInfo.InvariantCulture);

            return outputValue;
        }

        public static string GetValueForDouble(object value)
        {
            var valeurTyped = (double)value;

            var outputValue = valeurTyped.ToString(CultureInfo.InvariantCulture);

            return outputValue;
        }

        public static string GetValueForFloat(object value)
        {
            var valeurTyped = (float)value;

            var outputValue = valeurTyped.ToString(CultureInfo.InvariantCulture);

            return outputValue;
        }

        public static string GetValueForInt(object value)
        {
            // Plain ToString without escaping.
            return value.ToString();
        }

        public static string GetValueForUnknownType(object value)
        {
            var valeurTyped = value.ToString();
            // Escapes reserved characters, e.g. "a b&c" becomes "a%20b%26c", so the value cannot
            // split the query string.
            var outputValue = Uri.EscapeDataString(valeurTyped);
            return outputValue;
        }

    }
}
