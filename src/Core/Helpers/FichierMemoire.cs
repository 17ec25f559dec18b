using System.IO;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.Helpers
{
    /// <summary>
    /// Représente un fichier chargé en memoire dans un tableau de byte.
    /// </summary>
    public class FichierMemoire : IFichierMemoire
    {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        /// <param name="nom">Nom du fichier</param>
        /// <param name="contenu">Contenu du fichier</param>
        public FichierMemoire(string nom, byte[] contenu)
        {
            Nom = nom;
            Contenu = contenu;
        }

        #region Implementation IContenuBinaire

        /// <summary>
        /// Contenu binarisé du fichier.
        /// </summary>
        public byte[] Contenu { get; set; }

        #endregion
        #region Implementation IFichierMemoire

        /// <summary>
        /// Nom complet du fichier (incluant le nom, le chemin et l'extension)
        /// </summary>
        public string Nom { get; set; }

        #endregion

        public override string ToString()
        {
            return string.Format("{0} - {1} octets.", Nom ?? "[Fichier non nommé]", Contenu != null ? Contenu.Length : -1);
        }
        public static Resultat<FichierMemoire> FromFile(string cheminFichier)
        {
            return Resultat<FichierMemoire>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => cheminFichier);

                if (File.Exists(cheminFichier))
                {
                    var fileContent = File.ReadAllBytes(cheminFichier);
                    resultat.Valeur = new FichierMemoire(Path.GetFileName(cheminFichier), fileContent);
                }
                else
                {
                    throw new FileNotFoundException(string.Format(@"Le fichier {0} n'existe pas.", cheminFichier));
                }
            });
        }
    }
}
