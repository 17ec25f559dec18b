using CyteNor.Core.BusinessTools;

namespace CyteNor.Core.Helpers
{
    /// <summary>
    /// Résultat portant le contexte de la requête WEB qui l'a produit.
    /// </summary>
    public interface IResultatWeb : IResultat
    {
        ContextHttpValidationMetier ContextHttpValidationMetier { get; set; }
    }
}
