namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Enregistré dans le conteneur par <see cref="Configuration.WebClientConfiguration"/>; aucun membre n'est appelé.
    /// </summary>
    [ComVisible(true)]
    public class UrlHelpersService : IUrlHelpersService
    {
    }
}
