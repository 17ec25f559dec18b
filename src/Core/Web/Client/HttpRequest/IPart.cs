namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System.IO;

    /// <summary>
    /// Une partie d'un corps multipart, boundary compris.
    /// </summary>
    public interface IPart
    {
        long GetLongueurPart();

        void WriteTo(Stream requestStream);
    }
}
