namespace CyteNor.Core.Web.Client.Interfaces
{
    /// <summary>
    /// Document envoyé par <see cref="HttpRequest.IUploadService"/> : le chemin du fichier à envoyer.
    /// </summary>
    public interface IUploadDocument
    {
        string CheminSource { get; }
    }
}
