namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Origine d'une trace envoyée au serveur de log.
    /// </summary>
    public enum LogOrigine
    {
        Client
    }
}
