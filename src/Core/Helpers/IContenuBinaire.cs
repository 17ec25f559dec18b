namespace CyteNor.Core.Helpers
{
    /// <summary>
    /// Marque un objet qui porte un contenu binaire.
    /// </summary>
    public interface IContenuBinaire
    {
    }
}
