namespace CyteNor.Core.Web.Client.HttpRequest
{
    using CyteNor.Core.ValidationTools;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Cette classe permet de créer des parts en binaire à partir d'un formulaire POST HTML simple
    /// </summary>
    [ComVisible(true)]
    public class ParametreSimplePart : IPart
    {
        /// <summary>
        /// Template du formulaire POST de chaque part sous forme de string
        /// </summary>
        protected const string PARAMETRE_TEMPLATE_TXT = "Content-Disposition: form-data; name=\"{0}\"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n{1}";

        /// <summary>
        /// Gets ou sets le nom du paramètre du form POST
        /// </summary>
        public string Nom { get; set; }

        /// <summary>
        /// Gets ou sets la valeur du paramètre du form POST
        /// </summary>
        public string Valeur { get; set; }

        /// <summary>
        /// Gets ou sets le boundary du form POST sous forme de byte[]
        /// </summary>
        public byte[] BoundaryEnBinaire { get; set; }

        /// <summary>
        /// Gets ou sets le contenu du paramètre en binaire du form POST
        /// </summary>
        public byte[] ContenuBinaire { get; set; }

        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        protected ParametreSimplePart()
        {
        }

        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        /// <param name="nom">Gets ou sets le nom du paramètre du form POST</param>
        /// <param name="valeur">Gets ou sets la valeur du paramètre du form POST</param>
        /// <param name="boundaryEnBinaire">Gets ou sets le boundary du form POST sous forme de byte[]</param>
        public ParametreSimplePart(string nom, string valeur, byte[] boundaryEnBinaire)
        {
            // Validated before any encoding because the name goes straight into the
            // Content-Disposition header.
            if (string.IsNullOrWhiteSpace(nom))
            {
                throw new ArgumentException("nom ne doit pas être vide");
            }

            // A null value is sent as an empty field instead of failing in string.Format.
            if (valeur == null)
            {
                valeur = string.Empty;
            }

            this.Nom = nom;
            this.Valeur = valeur;
            this.BoundaryEnBinaire = boundaryEnBinaire;
            // The name and value are inserted as they are, without escaping, so a quote or a CRLF
            // in either one changes the part headers.
            var dataParametre = Encoding.UTF8.GetBytes(string.Format(PARAMETRE_TEMPLATE_TXT, this.Nom, this.Valeur));
            // The boundary is stored at the front of the content, so the length returned below
            // already includes it and the uploader only needs to add the closing delimiter.
            this.ContenuBinaire = this.BoundaryEnBinaire.Concat(dataParametre).ToArray();
        }

        /// <summary>
        /// Retourner la longueur du part
        /// </summary>
        /// <returns>Longueur du part</returns>
        public long GetLongueurPart()
        {
            return this.ContenuBinaire.Length;
        }

        /// <summary>
        /// Écrit le contenu du paramètre en binaire dans le stream de la requête
        /// </summary>
        /// <param name="requestStream">Stream de la requête</param>
        public void WriteTo(Stream requestStream)
        {
            requestStream.Write(this.ContenuBinaire, 0, this.ContenuBinaire.Length);
        }
    }
}
