namespace CyteNor.Core.Helpers
{
    /// <summary>
    /// Représente un fichier qui peut être associé à un certain type d'information.
    /// </summary>
    /// <typeparam name="T">Type d'information</typeparam>
    public class FichierAvecMetadata<T> : IContenuBinaire
    {
        /// <summary>
        /// Le fichier
        /// </summary>
        public FichierMemoire Fichier { get; set; }

        /// <summary>
        /// Les métadonnées du fichier
        /// </summary>
        public T Metadata { get; set; }
    }
}
