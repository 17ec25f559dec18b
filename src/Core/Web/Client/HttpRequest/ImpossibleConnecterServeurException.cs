namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Cette classe permet de décrire une exception qui vas être levée si la connexion entre le proxy et le serveur ne peux pas être établie.
    /// </summary>
    [ComVisible(true)]
    public class ImpossibleConnecterServeurException : Exception
    {
        /// <summary>
        /// Message d'erreur contenant l'url tentée
        /// </summary>
        private const string MESSAGE_ERREUR = "Impossible de se connecter à l'url {0}";

        /// <summary>
        /// URL se trouvant derrière la requête tentée
        /// </summary>
        public string UrlTentee { get; set; }

        /// <summary>
        /// Constructeur avec paramètre.
        /// </summary>
        /// <param name="urlTentee">URL se trouvant derrière la requête tentée</param>
        /// <param name="innerException">Erreur interne de la requête</param>
        public ImpossibleConnecterServeurException(string urlTentee, Exception innerException = null)
            : base(string.Format(MESSAGE_ERREUR, urlTentee), innerException)
        {
            // Kept apart from the message so that callers can read the attempted URL without
            // parsing the formatted text; the inner exception stays null when the constructor is
            // called with the URL alone.
            this.UrlTentee = urlTentee;
        }
    }
}
