namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Logger dont les anciens fichiers peuvent être archivés par le thread de purge.
    /// </summary>
    public interface IPurgeable
    {
        void PurgeFichiersDeLogs(int nombreDeJourHistorique);
    }
}
