namespace CyteNor.Core.Web.Client.HttpRequest
{
    /// <summary>
    /// Service d'aide sur les urls, enregistré par <see cref="Configuration.WebClientConfiguration"/>.
    /// </summary>
    public interface IUrlHelpersService
    {
    }
}
