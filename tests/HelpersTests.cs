/*
 * Checks the core helper extensions with xUnit facts: each test calls one or two helpers on
 * ordinary and edge inputs (a missing file, null, unrecognised text) and asserts the exact value
 * returned. The only shared state is the thread culture, which C16_C17 changes and then restores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using CyteNor.Core.CollectionTools;
using CyteNor.Core.DateAndTimeTools;
using CyteNor.Core.Extensions;
using CyteNor.Core.Helpers;
using CyteNor.Core.Securite;
using Xunit;

namespace CyteNor.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void C13_FichierMemoireDepuisUnFichier()
        {
            // A GUID in the name keeps repeated runs from reusing the same temporary file.
            var chemin = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllBytes(chemin, new byte[] { 1, 2, 3 });

            var fichier = FichierMemoire.FromFile(chemin);

            Assert.True(fichier.IsValid);
            // The expected text is the file name followed by the byte count, here the three bytes
            // written just above.
            Assert.Equal(Path.GetFileName(chemin) + " - 3 octets.", fichier.Valeur.ToString());
            // A missing file is expected to give a result carrying a FileNotFoundException as its
            // inner exception, not to throw.
            Assert.IsType<FileNotFoundException>(FichierMemoire.FromFile(chemin + ".absent").InnerException);
            // A file with neither a name nor content is expected to print a placeholder name and a
            // size of -1.
            Assert.Equal("[Fichier non nommé] - -1 octets.", new FichierAvecMetadata<int> { Fichier = new FichierMemoire(null, null) }.Fichier.ToString());
        }

        [Fact]
        public void C14_C15_ProgressEtToBool()
        {
            var valeurs = new List<int>();
            CyteNor.Core.Helpers.IProgress<int> progress = new CyteNor.Core.Helpers.Progress<int>(valeurs.Add);
            progress.Report(50);
            // A Progress with a null callback must accept Report without throwing, so the list
            // still holds only 50.
            new CyteNor.Core.Helpers.Progress<int>(null).Report(1);
            Assert.Equal(new[] { 50 }, valeurs);

            Assert.True("o".ToBool());
            Assert.True("True".ToBool());
            // With true as the second argument, "N" still gives false, while unrecognised text and
            // a blank give true.
            Assert.False("N".ToBool(true));
            Assert.True("peut-être".ToBool(true));
            Assert.True(" ".ToBool(true));
            Assert.False(((string)null).ToBool());
            Assert.True(1.ToBool());
            Assert.True(7.ToBool(true));
        }

        [Fact]
        public void C16_C17_DernierJourDuMoisEtFormatDecimal()
        {
            // From day 10 at 08:00 of a leap-year February, the expected result is day 29 at
            // 23:00, so the original time of day is not kept.
            Assert.Equal(new DateTime(2024, 2, 29, 23, 0, 0), new DateTime(2024, 2, 10, 8, 0, 0).GetDernierJourDuMois());
            Assert.Null(((DateTime?)null).GetDernierJourDuMois());
            Assert.Throws<ArgumentOutOfRangeException>(() => DateTimeTools.GetDernierJourDuMois(13, 2024));

            // The formatter reads the current culture, so the test saves it and restores it in the
            // finally block; later tests then do not run under the invariant culture.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                // Under the invariant culture, groups are expected to be separated by spaces, with
                // a dot and two decimals: 1234567.5 gives "1 234 567.50".
                Assert.Equal("1 234 567.50", 1234567.5m.FormatToDecimalLocaleCulture().Trim());
                Assert.Equal("0.05", 0.05m.FormatToDecimalLocaleCulture().Trim());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void C18_C19_NomDeProprieteEtDictionnaireEnTexte()
        {
            Assert.Equal("Length", PropHelper.GetPropName<string, int>(s => s.Length));
            // With an object result, the lambda body is a boxing Convert around s.Length, and the
            // expected name is still Length.
            Assert.Equal("Length", PropHelper.GetPropName<string, object>(s => s.Length));

            var dictionnaire = new Dictionary<string, object> { { "a", 1 }, { "ids", new[] { 1, 2, 3 } } };
            // A null format gives "key = 'value' " for each entry, and an array value shows its
            // type and count instead of its items.
            Assert.Equal("a = '1' ids = 'Type: System.Int32[], Count: 3' ", dictionnaire.DictionaryToString(null).Valeur);
            Assert.Equal("a:1;", new Dictionary<string, int> { { "a", 1 } }.DictionaryToString("{0}:{1};").Valeur);
            Assert.False(((IDictionary<string, int>)null).DictionaryToString(null).IsValid);
        }

        [Fact]
        public void C18_UneExpressionQuiNEstPasUnMembreDonneUnNomVide()
        {
            // A method call instead of a member access is expected to give an empty name, not an
            // exception.
            Assert.Equal(string.Empty, PropHelper.GetPropName<string, string>(s => s.Trim()));
        }

        [Fact]
        public void C20_MotDePasseDuJour()
        {
            var motDePasse = MotDePasseJournalierGenerator.Generate();

            Assert.Matches("^[0-9A-F]{8}$", motDePasse);
            // Two calls in a row must return the same value, so the result does not change from
            // one call to the next.
            Assert.Equal(motDePasse, MotDePasseJournalierGenerator.Generate());
        }
    }
}
