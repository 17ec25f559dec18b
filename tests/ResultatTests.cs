/*
 * Checks the core result and validation helpers: SafeExecute turning exceptions into invalid
 * results, ToString texts from resources, merging of business errors into ResultatWeb, the Check
 * guards and MessageFormat.
 */
using System;
using CyteNor.Core.BusinessTools;
using CyteNor.Core.Helpers;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;
using Xunit;

namespace CyteNor.Tests
{
    public class ResultatTests
    {
        [Fact]
        public void C9_SafeExecute_UneExceptionDonneUnResultatInvalideQuiLaContient()
        {
            var exception = new InvalidOperationException("échec");

            // The lambda sets Valeur before throwing, and the result keeps that value along with
            // the very same exception instance.
            var resultat = Resultat<int>.SafeExecute(r => { r.Valeur = 1; throw exception; });

            Assert.False(resultat.IsValid);
            Assert.Same(exception, resultat.InnerException);
            Assert.Equal(1, resultat.Valeur);
            Assert.True(Resultat.SafeExecute(r => { }).IsValid);
        }

        [Fact]
        public void C9_ToStringAvecLesTextesDesRessources()
        {
            // The expected strings still hold their {0} and {1} placeholders, prefixed with the
            // type name.
            Assert.Equal("Int32 est une instance de {0} est valide", new Resultat<int>(4).ToString());
            var invalide = new Resultat<string>();
            invalide.EngloberException(new ArgumentException("mauvais"));
            Assert.Equal("String est une instance de {0} n'est pas une instance de {1}", invalide.ToString());
        }

        [Fact]
        public void C9_C10_LesErreursMetierSontFusionneesEtUneExceptionMetierLesApporte()
        {
            var resultat = new ResultatWeb<string>();
            var premiere = new ValidationMetier { MessageGlobal = "global" };
            premiere.Check(false, "message 1");
            var seconde = new ValidationMetier { MessageGlobal = "autre" };
            // Check returns the same ValidationMetier, so calls chain; the lambda overload records
            // the captured variable's name as NomPropriete.
            seconde.Check(false, "message 1").Check(false, "message 2").Check(() => resultat, false, "propriété");

            resultat.AjouteValidationMetier(premiere);
            resultat.AjouteValidationMetier(seconde);

            // Business errors leave IsValid true; HasErreurMetier reports them separately.
            Assert.True(resultat.IsValid);
            Assert.True(resultat.HasErreurMetier);
            // "message 1" appears in both validations but only once after merging, while the
            // global messages are joined with a newline.
            Assert.Equal(new[] { "message 1", "message 2" }, resultat.ValidationMetier.Messages);
            Assert.Equal("resultat", resultat.ValidationMetier.ErreursDeValidation[0].NomPropriete);
            Assert.Equal("global" + Environment.NewLine + "autre", resultat.ValidationMetier.MessageGlobal);

            // The failed check throws, and SafeExecute catches it and exposes its errors through
            // ValidationMetier.
            var metier = Resultat.SafeExecute(r => new ValidationMetier().CheckEtLeveExceptionSiErreurMetier(false, "règle"));
            Assert.False(metier.IsValid);
            Assert.IsType<ValidationMetierException>(metier.InnerException);
            Assert.Contains("règle", metier.ValidationMetier.Messages);
        }

        [Fact]
        public void C10_ValidationMetier()
        {
            var validation = new ValidationMetier();
            var nom = "x";
            validation.Check(() => nom, true, "jamais").Check(true, "jamais");
            Assert.False(validation.HasErrors);
            // With no errors this call neither throws nor sets MessageGlobal.
            validation.LeverExceptionMetierSiErreurMetier("ignoré");
            Assert.Null(validation.MessageGlobal);

            // "x" has length 1, so the check fails and records the message against "nom".
            validation.Check(() => nom, nom.Length > 3, "Le nom est trop court");
            var exception = Assert.Throws<ValidationMetierException>(() => validation.LeverExceptionMetierSiErreurMetier("Dossier invalide"));

            Assert.Same(validation, exception.ErreurMetier);
            // The displayed text is the global message, then each error message, each followed by
            // a newline.
            Assert.Equal("Dossier invalide" + Environment.NewLine + "Le nom est trop court" + Environment.NewLine, validation.ToDisplayedString());
            Assert.Contains("NomPropriete: nom, Message: Le nom est trop court", exception.ToString());
        }

        [Fact]
        public void C11_LesGardesLeventUneCheckException()
        {
            string absent = null;
            var vide = " ";
            var liste = new int[0];

            var exception = Assert.Throws<CheckException>(() => Check.MethodParameter.NonNull(() => absent));
            Assert.EndsWith("doit ne pas être null ou vide.", exception.Message);
            // A whitespace-only string and an empty array both count as empty.
            Assert.Throws<CheckException>(() => Check.MethodParameter.NonNullEtNonVide(() => vide));
            Assert.Throws<CheckException>(() => Check.MethodParameter.NonNullEtNonVide(() => liste));
            var rempli = "x";
            Check.MethodParameter.NonNullEtNonVide(() => rempli);
            Assert.Equal("règle violée", Assert.Throws<CheckException>(() => Check.Assert(false, "règle violée")).Message);
            Check.Assert(true, "jamais");
        }

        [Fact]
        public void C12_MessageFormat()
        {
            Assert.Equal("a 1 b", MessageFormat.Create("a {0} b", 1).ExecuteFormat());
            // A non-numeric placeholder is left as it is, a template without arguments comes back
            // untouched, and null gives an empty string.
            Assert.Equal("sans {x}", MessageFormat.Create("sans {x}", 1).ExecuteFormat());
            Assert.Equal("texte {0}", MessageFormat.Create("texte {0}").ExecuteFormat());
            Assert.Equal(string.Empty, MessageFormat.Create(null).ExecuteFormat());
        }
    }
}
