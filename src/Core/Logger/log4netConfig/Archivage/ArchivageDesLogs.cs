using System;
using System.IO;
using System.Linq;
using CyteNor.Core.Helpers;
using CyteNor.Core.Zip;

namespace CyteNor.Core.Logger.log4netConfig.Archivage
{
    /// <summary>
    /// Archive les anciens fichiers de log dans un zip.
    /// </summary>
    public static class ArchivageDesLogs
    {
        private const string FORMAT_DATE_ARCHIVE = "yyyyMMddHHmmss";

        /// <summary>
        /// Zippe dans repertoireArchive les fichiers de repertoire correspondant au pattern et non
        /// modifiés depuis nombreDeJoursHistorique jours, puis les supprime si demandé.
        /// Valeur vaut true si des fichiers ont été archivés. Un échec est rendu dans le résultat,
        /// sans passer par Log : l'appelant décide de ce qu'il en fait.
        /// </summary>
        public static Resultat<bool> Archivage(string repertoire, string patternFichiers, string nomArchive, string repertoireArchive, int nombreDeJoursHistorique, bool supprimerFichiersArchives)
        {
            var resultat = new Resultat<bool>();
            try
            {
                var dateLimite = DateTime.Now.AddDays(-nombreDeJoursHistorique);
                var fichiers = new DirectoryInfo(repertoire).GetFiles(patternFichiers)
                                                            .Where(fichier => fichier.LastWriteTime < dateLimite)
                                                            .ToList();
                if (fichiers.Count > 0)
                {
                    var nomDuFichierZip = string.Format("{0}_{1}{2}", nomArchive, DateTime.Now.ToString(FORMAT_DATE_ARCHIVE), ZipTools.ZIP_EXTENSION);
                    var resultatZip = ZipTools.ZipListeFichiers(fichiers, repertoireArchive, nomDuFichierZip);
                    if (!resultatZip.IsValid)
                    {
                        resultat.EngloberException(resultatZip);
                        return resultat;
                    }

                    if (supprimerFichiersArchives)
                    {
                        fichiers.ForEach(fichier => fichier.Delete());
                    }

                    resultat.Valeur = true;
                }
            }
            catch (Exception exception)
            {
                resultat.EngloberException(exception);
            }

            return resultat;
        }
    }
}
