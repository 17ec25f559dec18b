/*
 * Declares the result contract: a wrapped exception plus business validation. Each operation has
 * two overloads, one taking another Resultat and one taking the raw Exception or ValidationMetier.
 */
using System;
using CyteNor.Core.BusinessTools;

namespace CyteNor.Core.Helpers
{
    /// <summary>
    /// Résultat d'un traitement : exception emballée et validation métier.
    /// </summary>
    public interface IResultat
    {
        bool HasErreurMetier { get; }

        ValidationMetier ValidationMetier { get; set; }

        bool IsValid { get; }

        Exception InnerException { get; }

        void EngloberException(Resultat resultat);

        void EngloberException(Exception exception);

        void AjouteValidationMetier(Resultat resultatToAdd);

        void AjouteValidationMetier(ValidationMetier validationMetierToAdd);
    }
}
