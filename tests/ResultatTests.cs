using System;
using CyteNor.Core.Helpers;
using Xunit;

namespace CyteNor.Tests
{
    public class ResultatTests
    {
        [Fact]
        public void SafeExecute_UneExceptionDonneUnResultatInvalideQuiLaContient()
        {
            var exception = new InvalidOperationException("échec");

            var resultat = Resultat<int>.SafeExecute(r => { r.Valeur = 1; throw exception; });

            Assert.False(resultat.IsValid);
            Assert.Same(exception, resultat.InnerException);
            Assert.Equal(1, resultat.Valeur);
        }
    }
}
