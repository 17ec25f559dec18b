/*
 * Uploads a local file together with its descriptive document object as one multipart request and
 * returns the outcome as a Reponse<T>. UploadDocument checks its arguments, confirms the source
 * file exists, adds the document as a complex parameter and the file as a binary part, then hands
 * sending to MultipartFichierUploader with pre-authentication. The argument checks run before the
 * try block, so anything they throw reaches the caller. Any exception raised inside the try,
 * including a missing file, is logged and turned into an invalid response rather than rethrown.
 */
namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.StringTools;
    using CyteNor.Core.ValidationTools;
    using CyteNor.Core.Web.Client.Interfaces;

    /// <summary>
    /// Service pour uploader un document.
    /// </summary>
    [ComVisible(true)]
    public class UploadService : IUploadService
    {
        /// <summary>
        /// Envoi un fichier.
        /// </summary>
        /// <typeparam name="T">Le type du document à uploader.</typeparam>
        /// <param name="url">L'url destinataire.</param>
        /// <param name="document">Le document.</param>
        /// <param name="credentials">Les identifiants de connexion à utiliser.</param>
        /// <param name="proxy">Le proxy pour la requête, null si aucun.</param>
        /// <returns>Le résultat de l'upload.</returns>
        public Reponse<T> UploadDocument<T>(string url, T document, ICredentials credentials, IWebProxy proxy = null) where T : class, IUploadDocument
        {
            Check.MethodParameter.NonNull(() => credentials);
            Check.MethodParameter.NonNull(() => document);
            Check.MethodParameter.NonNullEtNonVide(() => url);

            try
            {
                FileInfo fileInfo = new FileInfo(document.CheminSource);

                // A missing source raises FileNotFoundException, which the catch below converts
                // into a 503 response before any upload is attempted.
                if (!fileInfo.Exists)
                {
                    throw new FileNotFoundException(string.Format("Le fichier {0} n'existe pas", document.CheminSource), document.CheminSource);
                }

                MultipartFichierUploader multipartFichierUploader = new MultipartFichierUploader();
                multipartFichierUploader.AjouterParametreComplexe("DocumentInfo", document);
                // The file part carries only the bare file name and a generic binary content type,
                // whatever the file's real format.
                multipartFichierUploader.AjouterFichier(fileInfo.Name, fileInfo.FullName, "application/octet-stream", "fichierBinaire");
                                
                return multipartFichierUploader.UploadToAvecPreAuthentification<T>(url, proxy, credentials); 
            }
            catch (Exception ex)
            {
                Log.Error(MessageFormat.Create(ex.Message), ex);
                Reponse<T> reponse = new Reponse<T>();
                // Every caught failure, local ones included, is reported as 503 with IsClientError
                // false, and ErrorMessage carries the exception message.
                reponse.IsClientError = false;
                reponse.StatusCode = 503;
                reponse.IsValid = false;
                reponse.ErrorMessage = ex.Message;

                return reponse;
            }
        }        
    }
}
