using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyteNor.Core.Helpers;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.FileAndDirectoryTools
{
    public class DirectoryTools
    {
        /// <summary>
        /// Retourne la liste des fichiers du répertoire passé en paramètre
        /// </summary>
        /// <param name="repertoire">Répertoire sur lequel lister les fichiers</param>
        /// <returns>Liste des fichiers</returns>
        public static Resultat<List<FileInfo>> GetListeDesFichiersDansLeRepertoire(string repertoire)
        {
            // "*" matches every file directly in the folder. Subfolders are not searched.
            return GetListeDesFichiersDansLeRepertoire(repertoire, "*");
        }

        /// <summary>
        /// Retourne la liste des fichiers du répertoire passé en paramètre
        /// </summary>
        /// <param name="repertoire">Répertoire sur lequel effectuer la recherche</param>
        /// <param name="patternDeRechercheDesFichiers">La chaine de caractères servant de pattern pour filtrer les noms de fichier</param>
        /// <returns>null si le résultat n'est pas valide, liste des fichiers sinon</returns>
        public static Resultat<List<FileInfo>> GetListeDesFichiersDansLeRepertoire(string repertoire, string patternDeRechercheDesFichiers)
        {
            // SafeExecute reports a failed check or an I/O exception through the Resultat. The
            // caller must test IsValid before reading Valeur.
            return Resultat<List<FileInfo>>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => repertoire);
                // The folder is checked before the pattern. A missing folder is reported even when
                // the pattern is also empty.
                Check.Assert(Directory.Exists(repertoire), string.Format("Le répertoire \"{0}\" n'existe pas ou n'est pas accessible", repertoire));
                Check.MethodParameter.NonNullEtNonVide(() => patternDeRechercheDesFichiers);

                DirectoryInfo dossier = new DirectoryInfo(repertoire);

                // GetFiles searches the top folder only.
                FileInfo[] listeFichiers = dossier.GetFiles(patternDeRechercheDesFichiers);

                // Valeur is never null when the call succeeds. An empty folder gives an empty
                // list.
                resultat.Valeur = listeFichiers.Length > 0 ? listeFichiers.ToList() : new List<FileInfo>();
            });
        }

        /// <summary>
        /// Supprime tous les fichiers du répertooire indiqué en paramètre qui ont plus de x jours
        /// </summary>
        /// <param name="repertoire">Répertoire de recherche</param>
        /// <param name="patternDeRechercheDesFichiers">patern de recheche des fichiers a supprimer</param>
        /// <param name="ancienneteEnJour">Nombre de jour d'ancienneté dont pourra ne pas dépasser un fichier</param>
        /// <returns></returns>
        public static Resultat<int> SuppressionFichiersCreeAvantNombreDeJours(string repertoire, string patternDeRechercheDesFichiers, int ancienneteEnJour)
        {
            return Resultat<int>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => repertoire);
                // -1 is a sentinel that means delete every matching file whatever its age. Any
                // value below -1 is rejected.
                Check.Assert(ancienneteEnJour >= -1, "Le nombre de jour d'ancienneté doit être supérieur à -1");

                var listeFichierResultat = GetListeDesFichiersDansLeRepertoire(repertoire, patternDeRechercheDesFichiers);

                if (listeFichierResultat.IsValid)
                {
                    // With 7 days on the 10th, files created on the 3rd or earlier are deleted.
                    // Only dates are compared, so the time of day is ignored. A value of 0 deletes
                    // files created today or earlier.
                    var datePeremptionDesLogs = DateTime.Now.AddDays(ancienneteEnJour * (-1));

                    var listeFichiers = listeFichierResultat.Valeur;

                    var i = 0;
                    // The local CreationTime is used, not the last write time. A copied file gets
                    // a new creation time.
                    foreach (var fichier in listeFichiers.Where(fichier => ancienneteEnJour != -1 ? fichier.CreationTime.Date <= datePeremptionDesLogs.Date : true ))
                    {
                        // If a deletion throws, the loop stops. Files already deleted stay
                        // deleted.
                        fichier.Delete();
                        i++;
                    }

                    resultat.Valeur = i;
                }
                else
                {
                    // A listing failure is passed on to this result instead of reporting zero
                    // deletions.
                    resultat.EngloberException(listeFichierResultat);
                }
            });
        }
    }
}
