/*
 * Declares a builder for a multipart/form-data request. A file, plain parameters and complex
 * parameters are added first, then one of four upload methods sends the body and yields
 * Reponse<R>.
 */
namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System.Collections.Specialized;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;

    /// <summary>
    /// Construit et envoie un corps multipart/form-data : des paramètres et un fichier.
    /// </summary>
    public interface IMultipartFichierUploader
    {
        /// <summary>
        /// Takes both the file name sent in the part and the file's path on disk, plus the MIME
        /// type and the form field name.
        /// </summary>
        void AjouterFichier(string nomFichier, string cheminFichier, string typeMime, string nomChampHtmlFichier);

        void AjouterParametre(string nom, string valeur);

        /// <summary>
        /// Takes an object value, unlike AjouterParametre, which takes only strings.
        /// </summary>
        void AjouterParametreComplexe(string nom, object valeur);

        /// <summary>
        /// UploadTo and UploadToAvecPreAuthentificationAsync return a Task, while
        /// UploadToAvecPreAuthentification and UploadToSync return the Reponse directly. All four
        /// share the same optional proxy, credentials, headers and certificate.
        /// </summary>
        Task<Reponse<R>> UploadTo<R>(string url, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null);

        Task<Reponse<R>> UploadToAvecPreAuthentificationAsync<R>(string url, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null);

        Reponse<R> UploadToAvecPreAuthentification<R>(string url, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null);

        Reponse<R> UploadToSync<R>(string url, IWebProxy proxy = null, ICredentials credentials = null, NameValueCollection customHeaders = null, X509Certificate clientCertificate = null);
    }
}
