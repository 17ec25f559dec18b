/*
 * Holds one file field of a multipart form body and writes it as boundary, part header and raw
 * file bytes. The constructor checks the file, records its size and prebuilds the ASCII header, so
 * GetLongueurPart can give the exact byte count WriteTo will emit before any writing starts.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.Web.Client.HttpRequest
{
    [ComVisible(true)]
    public class FichierPart : IPart
    {
        private const string FILE_TEMPLATE = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";

        public string NomFichier { get; set; }

        public string NomInputHtml { get; set; }

        public string TypeMime { get; set; }

        public byte[] ContenuSansFichier { get; set; }

        public string CheminFichier { get; set; }

        public long TailleFichier { get; set; }

        public byte[] BoundaryEnBinaire { get; set; }

        public FichierPart(string nomFichier, string cheminFichier, string nomInputHtml, string typeMime, byte[] boundaryEnBinaire)
        {
            // PreConditions.
            Check.MethodParameter.NonNullEtNonVide(() => nomFichier);
            Check.MethodParameter.NonNullEtNonVide(() => nomInputHtml);
            Check.MethodParameter.NonNullEtNonVide(() => typeMime);
            Check.MethodParameter.NonNullEtNonVide(() => cheminFichier);
            Check.MethodParameter.NonNull(() => boundaryEnBinaire);

            if (!File.Exists(cheminFichier))
            {
                throw new ArgumentException(string.Format("Le fichier {0} n'existe pas", cheminFichier));
            }

            var fileInfo = new FileInfo(cheminFichier);
            // Empty files are refused at construction, before any part of the request body is
            // built.
            if (fileInfo.Length == 0)
            {
                throw new InvalidOperationException("L'api ne supporte pas l'upload de fichier de taille 0");
            }

            // The size is read once here; if the file grows or shrinks before WriteTo, the bytes
            // written no longer match GetLongueurPart.
            TailleFichier = fileInfo.Length;

            NomFichier = nomFichier;
            CheminFichier = cheminFichier;
            NomInputHtml = nomInputHtml;
            BoundaryEnBinaire = boundaryEnBinaire;

            TypeMime = typeMime;

            // Only the file name is percent-escaped, e.g. "rapport final.pdf" becomes
            // "rapport%20final.pdf"; the input name and MIME type go in as they are, so they must
            // be ASCII to survive the ASCII encoding.
            ContenuSansFichier = Encoding.ASCII.GetBytes(string.Format(FILE_TEMPLATE, NomInputHtml, Uri.EscapeDataString(NomFichier), TypeMime));
        }

        /// <summary>
        /// Example: a 1000-byte file, a 120-byte header and a 40-byte boundary give 1160, the same
        /// total WriteTo writes.
        /// </summary>
        public long GetLongueurPart()
        {
            // un bloc de contenu se compose d'un boundary, d'un contenu fixe, ce contenu est l'extrait d'entete de partie http pour le fichier,
            // ensuite du fichier dont la taille n'évolue pas pendant l'upload.
            return TailleFichier + ContenuSansFichier.Length + BoundaryEnBinaire.Length;
        }

        public void WriteTo(Stream requestStream)
        {
            requestStream.Write(BoundaryEnBinaire, 0, BoundaryEnBinaire.Length);
            requestStream.Write(ContenuSansFichier, 0, ContenuSansFichier.Length);

            // The file is streamed in 4096-byte chunks and never held whole in memory; the last
            // read may return fewer bytes, hence writing only nombreOctetsLus.
            byte[] buffer = new byte[4096];
            using (var stream = File.OpenRead(CheminFichier))
            {
                int nombreOctetsLus;
                while ((nombreOctetsLus = stream.Read(buffer, 0, 4096)) > 0)
                {
                    requestStream.Write(buffer, 0, nombreOctetsLus);
                }

            }
        }
    }
}
