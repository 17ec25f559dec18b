/*
 * Loads a whole file into a byte array in two ways, each run inside Resultat.SafeExecute, with the
 * bytes stored in Valeur.
 */
using System;
using System.IO;
using CyteNor.Core.Helpers;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.FileAndDirectoryTools
{
    public class FileTools
    {
        public static Resultat<byte[]> FichierToByteArray(string cheminDuFichier)
        {
            return Resultat<byte[]>.SafeExecute(resultat =>
            {
                using (var fs = new FileStream(cheminDuFichier, FileMode.Open, FileAccess.Read))
                {
                    using (var br = new BinaryReader(fs))
                    {
                        var fileInfo = new FileInfo(cheminDuFichier);
                        // The length comes from a separate FileInfo and is cast to int; ReadBytes
                        // returns fewer bytes without failing if the stream ends earlier.
                        resultat.Valeur = br.ReadBytes((int)fileInfo.Length);
                    }
                }
            });
        }

        public static Resultat<byte[]> GetByteDepuisFichier(FileInfo fichier)
        {
            return Resultat<byte[]>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => fichier);

                using (FileStream fs = File.OpenRead(fichier.FullName))
                {
                    byte[] octetsDuFichier;
                    octetsDuFichier = new byte[fs.Length];

                    // A single Read call may return fewer bytes than requested, so a short read
                    // throws rather than yield a partly filled array.
                    int nombreOctetsLus = fs.Read(octetsDuFichier, 0, (int)fs.Length);

                    if (nombreOctetsLus != fs.Length)
                    {
                        throw new ApplicationException(string.Format("Le nombre d'octet lus ne correspond pas à la taille réel du fichier. Fichier: {0}", fichier.FullName));
                    }

                    resultat.Valeur = octetsDuFichier;
                }
            });
        }
    }
}
