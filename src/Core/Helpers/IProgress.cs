namespace CyteNor.Core.Helpers
{
    /// <summary>
    /// Reçoit l'avancement d'un traitement.
    /// </summary>
    public interface IProgress<T>
    {
        void Report(T value);
    }
}
