namespace CyteNor.Core.BusinessTools
{
    public class ContextHttpValidationMetier
    {
        /// <summary>
        /// Retourne le contenu du corps POST de l'erreur 400.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        ///  Indique si l'erreur est de type 400 <= ERROR < 500
        /// </summary>
        public bool IsClientError
        {
            // Example: 404 is a client error; 399 and 500 are not.
            get { return this.StatusCode >= 400 && this.StatusCode < 500; }
        }

        /// <summary>
        /// Verbe HTTP ayant levée l'erreur.
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// Code retour de l'URL ayant levée l'erreur.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Url ayant levée l'erreur.
        /// </summary>
        public string Url { get; set; }
    }
}
