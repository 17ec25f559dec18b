namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyteNor.Core.ValidationTools;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Cette classe permet de générer des querystring pour requêtes HTTP
    /// </summary>
    [ComVisible(true)]
    public class QueryString
    {
        public const string POINT_INTERROGATION = "?";

        public const string ET_COMMERCIAL = "&";

        private const string EGAL = "=";

        private const string TRUE_NOMBRE = "1";

        private const string FALSE_NOMBRE = "0";

        /// <summary>
        /// Paramètres de la query string
        /// </summary>
        private Dictionary<string, string> _params = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryString"/> class.
        /// </summary>
        public QueryString()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryString"/> class.
        /// </summary>
        /// <param name="urlParametres">Url avec les paramètres</param>
        /// <remarks>
        /// Ici l'entrée doit démarrer par '?' et les paramètres doivent être séparés par '&amp;'
        /// </remarks>
        public QueryString(string urlParametres)
        {
            this.ConstruireQueryString(urlParametres);
        }

        #region Membres publics

        /// <summary>
        /// Reourne la chaine representant la querystring pour l'insertion dans l'url de la page.
        /// </summary>
        /// <returns>Querystring pour être ajouté dans l'url</returns>
        public override string ToString()
        {
            if (this._params.Count > 0)
            {
                List<string> querystring = new List<string>();

                foreach (KeyValuePair<string, string> param in this._params)
                {
                    querystring.Add(string.Format("{0}={1}", param.Key, param.Value));
                }

                // Pairs are joined in dictionary order, prefixed by "?", and an empty collection
                // gives an empty string, so the result can be appended to a URL unchanged.
                return QueryString.POINT_INTERROGATION + string.Join(QueryString.ET_COMMERCIAL, querystring.ToArray());
            }

            return string.Empty;
        }

        /// <summary>
        /// Ajoute un noveau paramètre à la querystring
        /// </summary>
        /// <param name="nomDuParametre">Nom du paramètre.</param>
        /// <param name="valeurDuParametre">Valeur du paramètre.</param>
        /// <returns>Classe QueryString</returns>
        public QueryString Add(string nomDuParametre, string valeurDuParametre)
        {
            Check.MethodParameter.NonNullEtNonVide(() => nomDuParametre);

            if (!string.IsNullOrEmpty(valeurDuParametre))
            {
                // Null or empty values are dropped entirely; a repeated name throws because
                // Dictionary.Add refuses duplicate keys.
                this._params.Add(nomDuParametre, Uri.EscapeDataString(valeurDuParametre));
            }

            return this;
        }

        /// <summary>
        /// Ajoute un noveau paramètre de type DateTime à la querystring
        /// </summary>
        /// <param name="nomDuParametre">Nom du paramètre.</param>
        /// <param name="date">Valeur du paramètre.</param>
        /// <returns>Classe QueryString</returns>
        public QueryString AddDate(string nomDuParametre, DateTime date)
        {
            Check.MethodParameter.NonNullEtNonVide(() => nomDuParametre);

            // The sortable "s" pattern has no time zone and drops fractions of a second, for
            // example 2020-01-31T14:05:09.
            var valeurDate = date.ToString("s"); // format ISO pour URL
            this._params.Add(nomDuParametre, Uri.EscapeDataString(valeurDate));

            return this;
        }

        /// <summary>
        /// Ajoute un noveau paramètre de type DateTime à la querystring
        /// </summary>
        /// <param name="nomDuParametre">Nom du paramètre.</param>
        /// <param name="date">Valeur du paramètre nullable.</param>
        /// <returns>Classe QueryString</returns>
        public QueryString AddDate(string nomDuParametre, DateTime? date)
        {
            Check.MethodParameter.NonNullEtNonVide(() => nomDuParametre);

            if (date.HasValue)
            {
                return this.AddDate(nomDuParametre, date.Value);
            }

            return this;
        }

        /// <summary>
        /// Ajoute un noveau paramètre de type bool à la querystring
        /// </summary>
        /// <param name="nomDuParametre">Nom du paramètre.</param>
        /// <param name="valeurBooleen">Valeur booléen du paramètre.</param>
        /// <returns>Classe QueryString</returns>
        public QueryString AddBool(string nomDuParametre, bool valeurBooleen)
        {
            Check.MethodParameter.NonNullEtNonVide(() => nomDuParametre);

            var valeur = valeurBooleen ? QueryString.TRUE_NOMBRE : QueryString.FALSE_NOMBRE;
            // Booleans are sent as 1 or 0, not as the words true and false.
            this._params.Add(nomDuParametre, valeur);

            return this;
        }

        /// <summary>
        /// Gets la liste des paramètres
        /// </summary>
        /// <returns>Liste de paramètres</returns>
        public Dictionary<string, string> GetParameters()
        {
            // The internal dictionary itself is returned, so a caller's changes to it affect
            // ToString.
            return this._params;
        }

        /// <summary>
        /// Construire la querystring à envoyé sur la page de serveur
        /// </summary>
        /// <param name="entree">Chaîne d'entrée (Ex: ?parametre=valeur&amp;parametre=valeur)</param>
        private void ConstruireQueryString(string entree)
        {
            if (!string.IsNullOrEmpty(entree))
            {
                // Input that is not empty must start with "?"; null or empty input leaves the
                // collection empty without throwing.
                if (entree.Substring(0, 1) == QueryString.POINT_INTERROGATION)
                {
                    entree = entree.Remove(0, count: 1);
                    string[] parameters = entree.Split(QueryString.ET_COMMERCIAL.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    foreach (string parameter in parameters)
                    {
                        // The pair is split at its first "=", so a value keeps any "=" it contains;
                        // "a=" and "a" are skipped. The value is kept as read, since it is already
                        // escaped, and the values of a repeated name are joined with ",".
                        string[] champs = parameter.Split(QueryString.EGAL.ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);

                        if (champs.Length == 2)
                        {
                            this._params[champs[0]] = this._params.ContainsKey(champs[0]) ? this._params[champs[0]] + "," + champs[1] : champs[1];
                        }
                    }
                }
                else
                {
                    throw new FormatException("La chaîne d'entrée doit démarrer par un '?' et les paramètres séparés par des '&'.");
                }
            }
        }

        #endregion
    }
}
