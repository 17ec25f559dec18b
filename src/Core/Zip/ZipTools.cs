/*
 * Builds and reads zip archives with SharpZipLib, either between files and folders on disk or
 * entirely in byte arrays and streams. Most public methods run inside Resultat.SafeExecute and
 * hand back their output through resultat.Valeur. Wrappers that call another Resultat-returning
 * method copy its Valeur when IsValid and otherwise pass it to EngloberException. ZipFichier goes
 * through ZipListeFichiers, and ZipListeFichiersInMemory calls ZipListeFichiersInStream directly;
 * both paths share its entry-writing loop. EnumereArchiveZip is the exception: it is a lazy
 * iterator returning plain IFichierMemoire values with no Resultat wrapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyteNor.Core.Helpers;
using CyteNor.Core.ValidationTools;
using ICSharpCode.SharpZipLib.Zip;

namespace CyteNor.Core.Zip
{
    /// <summary>
    /// Stateless helper with only static members, so calls share no state.
    /// </summary>
    public class ZipTools
    {
        /// <summary>
        /// Exposed for callers; no method below appends or checks this extension.
        /// </summary>
        public const string ZIP_EXTENSION = ".zip";

        /// <summary>
        /// Totals the declared size of each entry by reading the archive sequentially, without
        /// extracting anything; an archive with no entries yields 0.
        /// </summary>
        public static Resultat<long> GetUncompressedFileSize(FileInfo fichierSource)
        {
            return Resultat<long>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => fichierSource);

                long uncompressedSize = 0;
                // The file is opened read-only, so the archive is not locked against other readers
                // by this method.
                using (FileStream fileStreamIn = new FileStream(fichierSource.FullName, FileMode.Open, FileAccess.Read))
                using (ZipInputStream zipInStream = new ZipInputStream(fileStreamIn))
                {
                    ZipEntry entry;
                    while ((entry = zipInStream.GetNextEntry()) != null)
                    {
                        // Adds the size recorded in the entry header rather than counting
                        // decompressed bytes, so no entry data is read.
                        uncompressedSize += entry.Size;
                    }
                }
                resultat.Valeur = uncompressedSize;
            });
        }

        /// <summary>
        /// Méthode permettant de dé-zipper un fichier en spécifiant tous les paramètres attendus.
        /// </summary>
        /// <param name="fichierADeZipper">Le fichier à dé-zipper.</param>
        /// <param name="repertoireDeDestination">Le répertoire qui recevra les éléments dé-zippés.</param>
        /// <param name="motDePasse">[Optionnel] Le mot de passe permettant d'accéder aux éléments du document .zip</param>
        /// <returns>Un flag indiquant si l'action s'est déroulée avec succès.</returns>
        public static Resultat<DirectoryInfo> UnZip(FileInfo fichierADeZipper, string repertoireDeDestination, string motDePasse = null)
        {
            return Resultat<DirectoryInfo>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => fichierADeZipper);
                Check.MethodParameter.NonNullEtNonVide(() => repertoireDeDestination);

                // FastZip drives the whole extraction; these flags recreate empty folders and
                // restore attributes and timestamps from the archive.
                FastZip fz = new FastZip();
                fz.CreateEmptyDirectories = true;
                fz.RestoreAttributesOnExtract = true;
                fz.RestoreDateTimeOnExtract = true;

                // A null or empty password leaves FastZip without one, so only unencrypted entries
                // can be read in that case.
                if (!string.IsNullOrEmpty(motDePasse))
                {
                    fz.Password = motDePasse;
                }

                // Overwrite.Always replaces existing files without prompting, which is also why no
                // confirm delegate is passed; the empty strings are the file and directory
                // filters.
                fz.ExtractZip(fichierADeZipper.FullName, repertoireDeDestination, FastZip.Overwrite.Always, null, string.Empty, string.Empty, fz.RestoreDateTimeOnExtract);
                // Returns the destination path as given; DirectoryInfo does not check that
                // anything was written there.
                resultat.Valeur = new DirectoryInfo(repertoireDeDestination);
            });
        }

        /// <summary>
        /// Lazy iterator with no Resultat wrapper: nothing is read until enumeration starts, so the
        /// caller must keep the stream open until enumeration ends. A null stream yields an empty
        /// sequence.
        /// </summary>
        public static IEnumerable<IFichierMemoire> EnumereArchiveZip(Stream streamArchiveZip)
        {
            if (streamArchiveZip != null)
            {
                // The ZipFile is disposed when enumeration finishes or the enumerator is disposed
                // early.
                using (ZipFile zip = new ZipFile(streamArchiveZip))
                {
                    // TestArchive(true) checks all entry data before anything is yielded; a
                    // failing archive yields nothing rather than throwing.
                    if (zip.TestArchive(true))
                    {
                        foreach (ZipEntry zipEntry in zip)
                        {
                            // Directory entries are skipped, so only files appear in the sequence.
                            if (zipEntry.IsFile)
                            {
                                using (Stream zipStream = zip.GetInputStream(zipEntry))
                                using (MemoryStream contenu = new MemoryStream())
                                {
                                    // Copies the entry in 4096-byte chunks until Read returns 0;
                                    // each file is fully buffered in memory before it is yielded.
                                    byte[] buffer = new byte[4096];
                                    while (true)
                                    {
                                        int lus = zipStream.Read(buffer, 0, buffer.Length);
                                        if (lus <= 0)
                                        {
                                            break;
                                        }
                                        contenu.Write(buffer, 0, lus);
                                    }

                                    // The entry name is kept as stored, including any folder
                                    // prefix inside the archive.
                                    yield return new FichierMemoire(zipEntry.Name, contenu.ToArray());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the single file in a one-item list and delegates to ZipListeFichiers, so the same
        /// rules apply: the zip must not already exist.
        /// </summary>
        public static Resultat<FileInfo> ZipFichier(FileInfo fichierAZipper, string repertoireDeDestination, string nomDuFichierZip, int tauxCompression = 9)
        {
            return Resultat<FileInfo>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => fichierAZipper);

                List<FileInfo> fichiersAZipper = new List<FileInfo>();
                fichiersAZipper.Add(fichierAZipper);

                Resultat<FileInfo> resultatZip = ZipListeFichiers(fichiersAZipper, repertoireDeDestination, nomDuFichierZip, tauxCompression);

                if (resultatZip.IsValid)
                {
                    resultat.Valeur = resultatZip.Valeur;
                }
                else
                {
                    // On failure the inner result is passed on and Valeur stays unset.
                    resultat.EngloberException(resultatZip);
                }
            });
        }

        /// <summary>
        /// Produces a one-entry archive in memory. tauxCompression follows SharpZipLib levels, 0
        /// for stored up to 9 for maximum compression.
        /// </summary>
        public static Resultat<byte[]> ZipFichierInMemory(byte[] documentBuffer, string nomDuDocument, int tauxCompression = 9)
        {
            return Resultat<byte[]>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => documentBuffer);
                Check.MethodParameter.NonNullEtNonVide(() => nomDuDocument);

                using (MemoryStream fluxDestination = new MemoryStream())
                {
                    using (ZipOutputStream zipOutStream = new ZipOutputStream(fluxDestination))
                    {
                        zipOutStream.SetLevel(tauxCompression);

                        // Path.GetFileName strips any folder part, so "docs/a.txt" becomes an
                        // entry named "a.txt".
                        ZipEntry entry = new ZipEntry(Path.GetFileName(nomDuDocument));
                        // Entries are stamped with the current local time, not the source's date.
                        entry.DateTime = DateTime.Now;

                        zipOutStream.PutNextEntry(entry);
                        zipOutStream.Write(documentBuffer, 0, documentBuffer.Length);
                        // Finish writes the central directory; without it the bytes would not form
                        // a readable archive.
                        zipOutStream.Finish();
                        zipOutStream.Close();

                        // MemoryStream.ToArray still returns the content after the stream has been
                        // closed, so reading it after Close works.
                        byte[] buffer = fluxDestination.ToArray();

                        resultat.Valeur = buffer;
                    }
                }
            });
        }

        /// <summary>
        /// Each dictionary key names an entry and its value is the entry content; an empty
        /// dictionary gives an archive with no entries.
        /// </summary>
        public static Resultat<byte[]> ZipFichiersInMemory(Dictionary<string, byte[]> files, int tauxCompression = 9)
        {
            return Resultat<byte[]>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => files);
                using (MemoryStream fluxDestination = new MemoryStream())
                {
                    using (ZipOutputStream zipOutStream = new ZipOutputStream(fluxDestination))
                    {
                        zipOutStream.SetLevel(tauxCompression);

                        foreach (var file in files)
                        {
                            // Only the file name part of the key is kept, so keys in different
                            // folders can give the same entry name.
                            ZipEntry entry = new ZipEntry(Path.GetFileName(file.Key));
                            entry.DateTime = DateTime.Now;

                            zipOutStream.PutNextEntry(entry);
                            zipOutStream.Write(file.Value, 0, file.Value.Length);
                        }

                        zipOutStream.Finish();
                        zipOutStream.Close();

                        byte[] buffer = fluxDestination.ToArray();

                        resultat.Valeur = buffer;
                    }
                }
            });
        }

        /// <summary>
        /// Decodes every entry as UTF-8 text, but each entry overwrites Valeur, so only the last
        /// entry's text is returned. For example, entries "a" then "b" give b's text; an archive
        /// with no entries leaves Valeur unset.
        /// </summary>
        public static Resultat<string> UnzipContenuTexteInMemory(byte[] contenuTexteZippe)
        {
            return Resultat<string>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => contenuTexteZippe);

                // The MemoryStream is built over the caller's array, so no copy of the compressed
                // bytes is made here.
                using (var zipStream = new ZipInputStream(new MemoryStream(contenuTexteZippe)))
                {
                    while (zipStream.GetNextEntry() != null)
                    {
                        using (MemoryStream data = new MemoryStream())
                        {
                            byte[] buffer = new byte[4096];
                            while (true)
                            {
                                int len = zipStream.Read(buffer, 0, buffer.Length);
                                if (len > 0)
                                {
                                    data.Write(buffer, 0, len);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            resultat.Valeur = System.Text.Encoding.UTF8.GetString(data.ToArray());
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Creates the destination folder if it is missing, then writes the archive through
        /// ZipListeFichiersInStream.
        /// </summary>
        public static Resultat<FileInfo> ZipListeFichiers(List<FileInfo> listDocumentAZipper, string repertoireDeDestination, string nomDuFichierZip, int tauxCompression = 9)
        {
            return Resultat<FileInfo>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => repertoireDeDestination);
                Check.MethodParameter.NonNullEtNonVide(() => nomDuFichierZip);
                Check.MethodParameter.NonNull(() => listDocumentAZipper);

                if (!Directory.Exists(repertoireDeDestination))
                {
                    Directory.CreateDirectory(repertoireDeDestination);
                }

                // FileMode.CreateNew fails if a file with that name already exists, so an existing
                // archive is never overwritten.
                using (FileStream fluxDestination = new FileStream(Path.Combine(repertoireDeDestination, nomDuFichierZip), FileMode.CreateNew))
                {
                    Resultat resultatZip = ZipListeFichiersInStream(listDocumentAZipper, fluxDestination, tauxCompression);

                    if (resultatZip.IsValid)
                    {
                        // The path is rebuilt from the same two arguments used to create the
                        // stream.
                        resultat.Valeur = new FileInfo(Path.Combine(repertoireDeDestination, nomDuFichierZip));
                    }
                    else
                    {
                        resultat.EngloberException(resultatZip);
                    }
                }
            });
        }

        /// <summary>
        /// Same entry loop as ZipListeFichiers but into a MemoryStream, returning the finished
        /// bytes.
        /// </summary>
        public static Resultat<byte[]> ZipListeFichiersInMemory(List<FileInfo> listDocumentAZipper, int tauxCompression = 9)
        {
            return Resultat<byte[]>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => listDocumentAZipper);

                using (MemoryStream fluxDestination = new MemoryStream())
                {
                    Resultat resultatZip = ZipListeFichiersInStream(listDocumentAZipper, fluxDestination, tauxCompression);

                    if (resultatZip.IsValid)
                    {
                        // ToArray is read after the helper has closed the zip stream, which works
                        // for MemoryStream.
                        resultat.Valeur = fluxDestination.ToArray();
                    }
                    else
                    {
                        resultat.EngloberException(resultatZip);
                    }

                }
            });
        }

        /// <summary>
        /// Méthode privée permettant de créer 1 fichier zip avec plusieurs fichiers à l'intérieur, en écrivant directement sur un stream.
        /// </summary>
        private static Resultat ZipListeFichiersInStream(List<FileInfo> listDocumentAZipper, Stream fluxSortie, int tauxCompression = 9)
        {
            // Shared by the file and in-memory variants: one entry per FileInfo, in list order,
            // with no folder structure kept.
            return Resultat.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => listDocumentAZipper);

                // Disposing the ZipOutputStream here also ends writing to fluxSortie, so callers
                // must not write more to it afterwards.
                using (ZipOutputStream zipOutStream = new ZipOutputStream(fluxSortie))
                {
                    zipOutStream.SetLevel(tauxCompression);

                    // A single buffer is reused for every file; it is only used inside this loop.
                    byte[] buffer = new byte[4096];
                    foreach (FileInfo documentAZipper in listDocumentAZipper)
                    {
                        // Name is already the bare file name, so entries are flat and files with
                        // equal names from different folders keep the same entry name.
                        ZipEntry entry = new ZipEntry(Path.GetFileName(documentAZipper.Name));
                        entry.DateTime = DateTime.Now;

                        zipOutStream.PutNextEntry(entry);

                        // Each source file is opened only while its entry is written; a missing
                        // file throws inside SafeExecute.
                        using (FileStream fsInput = File.OpenRead(documentAZipper.FullName))
                        {
                            int sourceBytes;
                            do
                            {
                                // The do-while ends with one zero-length Write after the last
                                // chunk, which adds no data.
                                sourceBytes = fsInput.Read(buffer, 0, buffer.Length);
                                zipOutStream.Write(buffer, 0, sourceBytes);
                            }
                            while (sourceBytes > 0);
                        }
                    }

                    // Finish writes the central directory, which makes the archive readable.
                    zipOutStream.Finish();
                    zipOutStream.Close();
                }
            });
        }



        /// <summary>
        /// Méthode permettant de compresser tous les documents recherchés dans paramêtre <paramref name="cheminRepertoireAZipper"/> en un seul document ZIP.
        /// </summary>
        /// <param name="cheminRepertoireAZipper">Le chemin du répertoire contenant les documents à zipper.</param>
        /// <param name="cheminFichierDestination">Le nom du fichier compressé(zip) résultant de cette opération.</param>
        /// <param name="filtreFichiers">
        /// Une expression régulière qui indique les fichiers qui devront être compressés.
        /// Dans le cas où l'on souhaite compresser tous les fichiers du répertoire <paramref name="cheminRepertoireAZipper"/>,
        /// cette méthode pourra être appelée avec un "nul" ou une chaîne vide.
        /// </param>
        /// <param name="inclureSousDossier">Indique si l'opération devra effectuer une recherche récursive dans tous les sous-dossiers du dossier debase.</param>
        /// <param name="motDePasse">[Optionnel] Le mot de passe utilisé pour protéger le document ZIP.</param>
        /// <returns>Un flag indiquant si l'action s'est déroulée avec succès.</returns>
        public static Resultat<FileInfo> ZipRepertoire(string cheminRepertoireAZipper, string cheminFichierDestination, string filtreFichiers, bool inclureSousDossier = true, string motDePasse = null)
        {
            return Resultat<FileInfo>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => cheminRepertoireAZipper);
                Check.MethodParameter.NonNullEtNonVide(() => cheminFichierDestination);

                // Unlike UnZip, only empty-folder creation is set; attribute and time settings
                // keep FastZip defaults.
                FastZip fz = new FastZip();
                fz.CreateEmptyDirectories = true;

                if (!string.IsNullOrEmpty(motDePasse))
                {
                    fz.Password = motDePasse;
                }

                // filtreFichiers is passed to FastZip as the file filter; the doc comment above
                // states that null or empty selects all files. cheminFichierDestination is a full
                // path, not only a name.
                fz.CreateZip(cheminFichierDestination, cheminRepertoireAZipper, inclureSousDossier, filtreFichiers);
                // Wraps the path given; nothing checks that the file now exists.
                resultat.Valeur = new FileInfo(cheminFichierDestination);
            });
        }

        /// <summary>
        /// Méthode permettant de compresser tous les documents trouvés dans paramêtre <paramref name="cheminRepertoireAZipper"/> en un seul document ZIP.
        /// </summary>
        /// <param name="cheminRepertoireAZipper">Le chemin du répertoire contenant les documents à zipper.</param>
        /// <param name="cheminFichierDestination">Le nom du fichier compressé(zip) résultant de cette opération.</param>
        /// <param name="inclureSousDossier">Indique si l'opération devra effectuer une recherche récursive dans tous les sous-dossiers du dossier debase.</param>
        /// <param name="motDePasse">[Optionnel] Le mot de passe utilisé pour protéger le document ZIP.</param>
        /// <returns>Un flag indiquant si l'action s'est déroulée avec succès.</returns>
        public static Resultat<FileInfo> ZipRepertoire(string cheminRepertoireAZipper, string cheminFichierDestination, bool inclureSousDossier = true, string motDePasse = null)
        {
            // Convenience overload with no filter: it forwards string.Empty as the filter, which
            // the overload above documents as selecting all files.
            return Resultat<FileInfo>.SafeExecute(resultat =>
            {
                // Validation of the paths happens in the called overload, so its failures come
                // back through resultatZip.
                Resultat<FileInfo> resultatZip = ZipRepertoire(cheminRepertoireAZipper, cheminFichierDestination, string.Empty, inclureSousDossier, motDePasse);

                if (resultatZip.IsValid)
                {
                    resultat.Valeur = resultatZip.Valeur;
                }
                else
                {
                    resultat.EngloberException(resultatZip);
                }

            });
        }
    }
}
