/*
 * Tests for the zip utilities, which write archives to disk and to byte arrays and read them back.
 * Each test builds files in fresh temporary folders, zips them, and then unzips or enumerates the
 * entries to compare names, contents and sizes. Together they cover name filtering, password
 * protection, subfolders, overwrite refusal and null input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyteNor.Core.Zip;
using CyteNor.Tests.Outils;
using Xunit;

namespace CyteNor.Tests
{
    public class ZipTests
    {
        [Fact]
        public void C40_C41_UnRepertoireZippeAvecFiltreEtMotDePasseRevientALIdentique()
        {
            var source = DossierTemporaire.Nouveau("zip");
            Directory.CreateDirectory(Path.Combine(source, "sous"));
            File.WriteAllText(Path.Combine(source, "a.log"), "contenu a");
            File.WriteAllText(Path.Combine(source, "sous", "b.log"), new string('b', 10000));
            File.WriteAllText(Path.Combine(source, "ignore.txt"), "non");
            var archive = Path.Combine(DossierTemporaire.Nouveau("zip"), "logs.zip");

            // The "\.log$" pattern keeps a.log and sous/b.log and leaves out ignore.txt. The
            // archive is protected with "secret".
            Assert.True(ZipTools.ZipRepertoire(source, archive, @"\.log$", true, "secret").IsValid);

            var destination = DossierTemporaire.Nouveau("zip");
            // A wrong password gives an invalid result. The same destination is then used for the
            // correct password.
            Assert.False(ZipTools.UnZip(new FileInfo(archive), destination, "faux").IsValid);
            Assert.True(ZipTools.UnZip(new FileInfo(archive), destination, "secret").IsValid);
            Assert.Equal("contenu a", File.ReadAllText(Path.Combine(destination, "a.log")));
            // The subfolder path inside the archive is restored on extraction.
            Assert.Equal(new string('b', 10000), File.ReadAllText(Path.Combine(destination, "sous", "b.log")));
            Assert.False(File.Exists(Path.Combine(destination, "ignore.txt")));
        }

        [Fact]
        public void C40_C41_FichiersZippesPuisLusEtTailleNonCompressee()
        {
            var dossier = DossierTemporaire.Nouveau("zip");
            var a = new FileInfo(Path.Combine(dossier, "a.txt"));
            var b = new FileInfo(Path.Combine(dossier, "b.txt"));
            File.WriteAllText(a.FullName, "aaa");
            File.WriteAllText(b.FullName, new string('b', 5000));

            var zip = ZipTools.ZipListeFichiers(new List<FileInfo> { a, b }, Path.Combine(dossier, "sortie"), "liste.zip");
            var seul = ZipTools.ZipFichier(a, Path.Combine(dossier, "sortie"), "seul.zip");

            Assert.True(zip.IsValid);
            // Uncompressed sizes are summed over the entries: 3 + 5000 = 5003.
            Assert.Equal(5003, ZipTools.GetUncompressedFileSize(zip.Valeur).Valeur);
            Assert.Equal(3, ZipTools.GetUncompressedFileSize(seul.Valeur).Valeur);
            // Zipping again to an existing archive name is refused, not overwritten.
            Assert.False(ZipTools.ZipFichier(a, Path.Combine(dossier, "sortie"), "seul.zip").IsValid);
            using (var flux = File.OpenRead(zip.Valeur.FullName))
            {
                var fichiers = ZipTools.EnumereArchiveZip(flux).ToList();
                // Entries come back in the order the files were given.
                Assert.Equal(new[] { "a.txt", "b.txt" }, fichiers.Select(f => f.Nom).ToArray());
                Assert.Equal("aaa", Encoding.UTF8.GetString(fichiers[0].Contenu));
            }
            // A null stream yields an empty sequence rather than an exception.
            Assert.Empty(ZipTools.EnumereArchiveZip(null));

            var enMemoire = ZipTools.ZipListeFichiersInMemory(new List<FileInfo> { a, b }).Valeur;
            Assert.Equal(2, ZipTools.EnumereArchiveZip(new MemoryStream(enMemoire)).Count());
        }

        [Fact]
        public void C40_C41_ZipEnMemoire()
        {
            var texte = ZipTools.ZipFichierInMemory(Encoding.UTF8.GetBytes("texte zippé"), @"dossier/texte.txt");
            Assert.Equal("texte zippé", ZipTools.UnzipContenuTexteInMemory(texte.Valeur).Valeur);
            // Nom holds only the file name, without the "dossier/" folder part.
            Assert.Equal("texte.txt", ZipTools.EnumereArchiveZip(new MemoryStream(texte.Valeur)).Single().Nom);

            var plusieurs = ZipTools.ZipFichiersInMemory(new Dictionary<string, byte[]> { { "un.txt", new byte[] { 1 } }, { "deux.txt", new byte[] { 2, 2 } } });
            Assert.Equal(new[] { "un.txt", "deux.txt" }, ZipTools.EnumereArchiveZip(new MemoryStream(plusieurs.Valeur)).Select(f => f.Nom).ToArray());
            // Null input gives an invalid result rather than an exception.
            Assert.False(ZipTools.UnzipContenuTexteInMemory(null).IsValid);
        }
    }
}
