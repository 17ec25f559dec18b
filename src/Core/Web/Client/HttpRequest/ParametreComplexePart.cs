namespace CyteNor.Core.Web.Client.HttpRequest
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using CyteNor.Core.ValidationTools;

    /// <summary>
    /// Cette classe permet de créer des parts en binaire à partir d'un formulaire POST HTML simple avec un objet
    /// </summary>
    [ComVisible(true)]
    public class ParametreComplexePart : ParametreSimplePart
    {
        /// <summary>
        /// Template du formulaire POST de chaque part sous forme de string
        /// </summary>
        private const string PARAMETRE_TEMPLATE_JSON = "Content-Disposition: form-data; name=\"{0}\"\r\nContent-Type: application/json; charset=utf-8\r\n\r\n{1}";

        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        /// <param name="nom">Gets ou sets le nom du paramètre du form POST</param>
        /// <param name="valeur">Gets ou sets la valeur du paramètre du form POST</param>
        /// <param name="boundaryEnBinaire">Gets ou sets le boundary du form POST sous forme de byte[]</param>
        public ParametreComplexePart(string nom, object valeur, byte[] boundaryEnBinaire)
        {
            // Null is rejected here, which means the null-to-empty branch below is never reached
            // after this check passes.
            Check.MethodParameter.NonNull(() => valeur);

            if (string.IsNullOrWhiteSpace(nom))
            {
                throw new ArgumentException("nom ne doit pas être vide");
            }

            if (valeur == null)
            {
                valeur = string.Empty;
            }

            this.Nom = nom;
            // The ISO converter fixes the date format; a string value is serialised as a quoted
            // JSON string.
            this.Valeur = JsonConvert.SerializeObject(valeur, new IsoDateTimeConverter());
            this.BoundaryEnBinaire = boundaryEnBinaire;
            // UTF-8 is used because the part header declares charset=utf-8; the byte count, not
            // the character count, is what enters ContentLength.
            var dataParametre = Encoding.UTF8.GetBytes(string.Format(PARAMETRE_TEMPLATE_JSON, this.Nom, this.Valeur));
            this.ContenuBinaire = this.BoundaryEnBinaire.Concat(dataParametre).ToArray();
        }
    }
}
