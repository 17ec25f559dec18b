namespace CyteNor.Core.Helpers
{
    /// <summary>
    /// Fichier tenu en mémoire : son nom et ses octets.
    /// </summary>
    public interface IFichierMemoire
    {
        string Nom { get; set; }

        byte[] Contenu { get; set; }
    }
}
