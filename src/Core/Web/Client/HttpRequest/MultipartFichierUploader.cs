namespace CyteNor.Core.Web.Client.HttpRequest
{
    using CyteNor.Core.LogCore;
    using CyteNor.Core.StringTools;
    using CyteNor.Core.ValidationTools;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;

    /// <summary>
    /// Cette classe permet de générer les headers HTTP multipart avec fichier
    /// Elle est inspirée de : http://www.w3.org/TR/html401/interact/forms.html#h-17.13.4.2
    /// </summary>
    [ComVisible(true)]
    public class MultipartFichierUploader : IMultipartFichierUploader
    {
        /// <summary>
        /// Encoding spécial pour upload à envoyer en headerValue du http
        /// </summary>
        public const string CONTENT_TYPE_JSON_AVEC_CHARSET = "application/json; charset=utf-8";

        /// <summary>
        /// Template du boundary qui sépare chaque headers en binaire sous forme de string
        /// </summary>
        private const string BOUNDARY_TEMPLATE = "\r\n--{0}\r\n";

        /// <summary>
        /// Template du boundary de fin qui marque la fin du request en binaire sous forme de string
        /// </summary>
        private const string BOUNDARY_END_TEMPLATE = "\r\n--{0}--\r\n";

        /// <summary>
        /// Clé d'identification de boundary qui relie chaque header en binaire
        /// </summary>
        private readonly string _boundary;

        /// <summary>
        /// Boundary qui sépare chaque headers en binaire sous forme de array
        /// </summary>
        private readonly byte[] _boundaryEnBinaire;

        /// <summary>
        /// Boundary de fin qui marque la fin du request en binaire sous forme de array
        /// </summary>
        private readonly byte[] _boundaryEndEnBinaire;

        /// <summary>
        /// Collection de parts
        /// </summary>
        private readonly Dictionary<string, IPart> _parts;

        /// <summary>
        /// Flag marquant si le controle d'upload contient déjà un fichier
        /// </summary>
        private bool _contientUnFichier;

        /// <summary>
        /// Part d'upload du fichier
        /// </summary>
        private IPart _fichierPart;

        /// <summary>
        /// Taille total des part en binaire
        /// </summary>
        private long _tailleTotaleDesParts;

        /// <summary>
        /// Flag permettant de savoir si un upload est en cours pour interdire toute modification des fichiers ou l'ajout de paramètres
        /// </summary>
        private bool _uploadDejaLance;

        /// <summary>
        /// Constructeur de la classe
        /// </summary>
        public MultipartFichierUploader()
        {
            // The boundary is a dash prefix followed by a GUID in "N" format, so it is unique per
            // uploader and holds only ASCII hex digits and dashes, which makes the ASCII encoding
            // below lossless.
            this._boundary = string.Format("--------------{0}", Guid.NewGuid().ToString("N"));
            // Every part begins with CRLF, "--", the boundary and CRLF, so each part carries its
            // own leading separator and no separator is written between parts.
            this._boundaryEnBinaire = System.Text.Encoding.ASCII.GetBytes(string.Format(BOUNDARY_TEMPLATE, this._boundary));
            // The closing delimiter adds "--" after the boundary; its length is counted in
            // ContentLength, so it must stay identical to what is written at the end of the
            // stream.
            this._boundaryEndEnBinaire = System.Text.Encoding.ASCII.GetBytes(string.Format(BOUNDARY_END_TEMPLATE, this._boundary));
            // Keyed by parameter name so that a duplicate name is rejected instead of producing
            // two form fields with the same name; the single file part is held apart.
            this._parts = new Dictionary<string, IPart>();
        }

        /// <summary>
        /// Ajoute un fichier pour l'upload
        /// </summary>
        /// <param name="nomFichier">Nom du fichier</param>
        /// <param name="cheminFichier">Chemin du fichier</param>
        /// <param name="typeMime">Type MIME du fichier</param>
        /// <param name="nomChampHtmlFichier">Nom du champ HTML contenant le fichier</param>
        public void AjouterFichier(string nomFichier, string cheminFichier, string typeMime, string nomChampHtmlFichier)
        {
            // Only the upload flag is read under the lock; the file fields below are set outside
            // it, so adding parts and starting an upload from different threads can still
            // interleave.
            lock (this)
            {
                if (this._uploadDejaLance)
                {
                    throw new InvalidOperationException("Impossible d'ajouter un paramètre avoir avoir lancé l'upload");
                }
            }

            // Only one file per uploader: a second call throws instead of replacing the first file
            // part.
            if (this._contientUnFichier)
            {
                throw new InvalidOperationException("Impossible d'uploader plusieurs fichiers. Le contrôle d'upload contient déjà un fichier.");
            }

            this._fichierPart = new FichierPart(nomFichier, cheminFichier, nomChampHtmlFichier, typeMime, this._boundaryEnBinaire);
            this._contientUnFichier = true;
        }

        /// <summary>
        /// Ajoute un paramètre simple au fichier (Valeur et nom)
        /// </summary>
        /// <param name="nom">Nom du paramètre</param>
        /// <param name="valeur">Valeur du paramètre</param>
        public void AjouterParametre(string nom, string valeur)
        {
            lock (this)
            {
                if (this._uploadDejaLance)
                {
                    throw new InvalidOperationException("Impossible d'ajouter un paramètre avoir avoir lancé l'upload");
                }
            }

            // Checked before the assignment because the indexer would silently overwrite an
            // existing part with the same name.
            if (this._parts.ContainsKey(nom))
            {
                throw new InvalidOperationException(string.Format("La collection de PARTs contient déjà une entrée avec comme nom {0}", nom));
            }

            this._parts[nom] = new ParametreSimplePart(nom, valeur, this._boundaryEnBinaire);
        }

        /// <summary>
        /// Ajouter un param complexe, c'est à dire un objet qui sera transformé en string avec head serialize JSON
        /// </summary>
        /// <param name="nom">Nom du paramètre</param>
        /// <param name="valeur">Valeur du paramètre</param>
        public void AjouterParametreComplexe(string nom, object valeur)
        {
            lock (this)
            {
                if (this._uploadDejaLance)
                {
                    throw new InvalidOperationException("Impossible d'ajouter un paramètre avoir avoir lancé l'upload");
                }
            }

            // Simple and complex parameters share one dictionary, so a name used by either kind
            // blocks the other.
            if (this._parts.ContainsKey(nom))
            {
                throw new InvalidOperationException(string.Format("La collection de PARTs contient déjà une entrée avec comme nom {0}", nom));
            }

            this._parts[nom] = new ParametreComplexePart(nom, valeur, this._boundaryEnBinaire);
        }

        /// <summary>
        /// Upload le fichier sur le serveur web et retourne le résultat
        /// </summary>
        /// <typeparam name="R">Type du résultat attendu</typeparam>
        /// <param name="url">Url du serveur</param>
        /// <param name="proxy">Proxy du serveur</param>
        /// <param name="credentials">Credentials du serveur</param>
        /// <param name="customHeaders">Customheaders du serveur</param>
        /// <param name="clientCertificate">Certificat du client</param>
        /// <returns>Résultat du serveur</returns>
        public Task<Reponse<R>> UploadTo<R>(
            string url,
            IWebProxy proxy = null,
            ICredentials credentials = null,
            NameValueCollection customHeaders = null,
            X509Certificate clientCertificate = null)
        {
            // Setting the flag inside the same lock as the check makes this the single point after
            // which no part may be added and no second upload may start.
            lock (this)
            {
                if (this._uploadDejaLance)
                {
                    throw new InvalidOperationException("Impossible d'ajouter un paramètre avoir avoir lancé l'upload");
                }

                this._uploadDejaLance = true;
            }

            // The task is created but not started; the caller must call Start, or the request is
            // never sent even though the uploader is already locked against changes.
            Task<Reponse<R>> task = new Task<Reponse<R>>(() => this.Upload<R>(url, proxy, credentials, customHeaders, clientCertificate));

            return task;
        }

        /// <summary>
        /// Upload le fichier sur le serveur web et retourne le résultat en Asynchrone
        /// avec pré-authentification du serveur (peu consommant en ressources si par défaut)
        /// </summary>
        /// <typeparam name="R">Type du résultat attendu</typeparam>
        /// <param name="url">Url du serveur</param>
        /// <param name="proxy">Proxy du serveur</param>
        /// <param name="credentials">Credentials du serveur</param>
        /// <param name="customHeaders">Customheaders du serveur</param>
        /// <param name="clientCertificate">Certificat du client</param>
        /// <returns>Résultat du serveur</returns>
        public Task<Reponse<R>> UploadToAvecPreAuthentificationAsync<R>(
            string url,
            IWebProxy proxy = null,
            ICredentials credentials = null,
            NameValueCollection customHeaders = null,
            X509Certificate clientCertificate = null)
        {
            // Unlike UploadTo, this sets the flag without checking it, so calling it after an
            // earlier upload does not throw and sends again.
            lock (this)
            {
                this._uploadDejaLance = true;
            }

            // Also returned unstarted; the caller has to start it.
            Task<Reponse<R>> task = new Task<Reponse<R>>(() => this.UploadAvecPreAuthentification<R>(url, proxy, credentials, customHeaders, clientCertificate));

            return task;
        }

        /// <summary>
        /// Pré-authenfication du serveur
        /// </summary>
        /// <typeparam name="R">Type du résultat attendu</typeparam>
        /// <param name="url">Url du serveur</param>
        /// <param name="proxy">Proxy du serveur</param>
        /// <param name="credentials">Credentials du serveur</param>
        /// <param name="customHeaders">Customheaders du serveur</param>
        /// <param name="clientCertificate">Certificat du client</param>
        /// <returns>Résultat du serveur</returns>
        public Reponse<R> UploadToAvecPreAuthentification<R>(
            string url,
            IWebProxy proxy = null,
            ICredentials credentials = null,
            NameValueCollection customHeaders = null,
            X509Certificate clientCertificate = null)
        {
            // Runs synchronously on the caller's thread and, unlike the task variants, does not
            // set the upload flag.
            return this.UploadAvecPreAuthentification<R>(url, proxy, credentials, customHeaders, clientCertificate);
        }

        /// <summary>
        /// Upload le fichier sur le serveur web et retourne le résultat en Synchrone
        /// </summary>
        /// <typeparam name="R">Type du résultat attendu</typeparam>
        /// <param name="url">Url du serveur</param>
        /// <param name="proxy">Proxy du serveur</param>
        /// <param name="credentials">Credentials du serveur</param>
        /// <param name="customHeaders">Customheaders du serveur</param>
        /// <param name="clientCertificate">Certificat du client</param>
        /// <returns>Résultat du serveur</returns>
        public Reponse<R> UploadToSync<R>(
            string url,
            IWebProxy proxy = null,
            ICredentials credentials = null,
            NameValueCollection customHeaders = null,
            X509Certificate clientCertificate = null)
        {
            // Does not set the upload flag, so parts can still be added after a synchronous
            // upload.
            return this.Upload<R>(url, proxy, credentials, customHeaders, clientCertificate);
        }

        /// <summary>
        /// Récupérer le timeout selon la taille de la requête envoyée
        /// </summary>
        /// <param name="tailleTotaleDesParts">Taille de la requête</param>
        /// <returns>Tailel du timeout de la requête</returns>
        private int GetTimeoutForTaille(long tailleTotaleDesParts)
        {
            // 100 secondes de base, 2 secondes par mo transféré
            long timeout = 100 * 1000 + 2 * 1000 * (tailleTotaleDesParts / (1024 * 1024));
            // The value is truncated to whole mebibytes: 5,500,000 bytes is 5 MiB and gives
            // 100,000 + 10,000 = 110,000 ms. A size above roughly 2 TB no longer fits in an int,
            // and the cast turns negative.
            return (int)timeout;
        }

        /// <summary>
        /// Upload le fichier sur le serveur web et retourne le résultat
        /// </summary>
        /// <typeparam name="R">Type du résultat attendu</typeparam>
        /// <param name="url">Url du serveur</param>
        /// <param name="proxy">Proxy du serveur</param>
        /// <param name="credentials">Credentials du serveur</param>
        /// <param name="customHeaders">Customheaders du serveur</param>
        /// <param name="clientCertificate">Certificat du client</param>
        /// <returns>Résultat du serveur</returns>
        private Reponse<R> Upload<R>(string url,
            IWebProxy proxy = null,
            ICredentials credentials = null,
            NameValueCollection customHeaders = null,
            X509Certificate clientCertificate = null)
        {
            try
            {
                this._tailleTotaleDesParts = 0;
                foreach (KeyValuePair<string, IPart> part in this._parts)
                {
                    this._tailleTotaleDesParts += part.Value.GetLongueurPart();
                }

                if (this._fichierPart != null)
                {
                    this._tailleTotaleDesParts += this._fichierPart.GetLongueurPart();
                }

                // ContentLength must equal exactly the bytes written below: every part including
                // its leading boundary, then the file part, then the closing delimiter.
                this._tailleTotaleDesParts += this._boundaryEndEnBinaire.Length;
                var webRequest = WebRequest.Create(url) as HttpWebRequest;

                if (credentials != null)
                {
                    webRequest.Credentials = credentials;
                    // PreAuthenticate lets later requests to the same URI send the credentials
                    // without first waiting for a 401 challenge.
                    webRequest.PreAuthenticate = true;
                }

                if (clientCertificate != null)
                {
                    webRequest.ClientCertificates.Add(clientCertificate);
                }

                if (proxy != null)
                {
                    webRequest.Proxy = proxy;
                }

                // The licence header is only sent when the static licence has content; a null or
                // blank value sends no header at all.
                if (!string.IsNullOrWhiteSpace(RequestService.Licence))
                {
                    webRequest.Headers.Add("CleLicence", RequestService.Licence);
                }

                if (customHeaders != null)
                {
                    // Custom headers are added after the licence header; a restricted header such
                    // as Content-Type would make Add throw, and that exception is caught by the
                    // outer handler.
                    webRequest.Headers.Add(customHeaders);
                }

                webRequest.Method = "POST";
                webRequest.ContentType = "multipart/form-data; boundary=" + this._boundary;
                webRequest.ContentLength = this._tailleTotaleDesParts;
                webRequest.KeepAlive = true;
                // With buffering off, the body streams straight to the server, so a file is not
                // held in memory; this is why ContentLength has to be set beforehand.
                webRequest.AllowWriteStreamBuffering = false;

                var timeout = this.GetTimeoutForTaille(this._tailleTotaleDesParts);

                // A negative value can only come from the int cast overflowing, so it is replaced
                // by the longest timeout instead of an invalid one.
                if (timeout < 0)
                {
                    timeout = int.MaxValue;
                }

                webRequest.Timeout = timeout;
                using (var requestStream = webRequest.GetRequestStream())
                {
                    // Parameters are written before the file and in dictionary order; the write
                    // order must match the parts counted in the total above.
                    foreach (KeyValuePair<string, IPart> part in this._parts)
                    {
                        part.Value.WriteTo(requestStream);
                    }

                    if (this._fichierPart != null)
                    {
                        this._fichierPart.WriteTo(requestStream);
                    }

                    requestStream.Write(this._boundaryEndEnBinaire, 0, this._boundaryEndEnBinaire.Length);
                    requestStream.Flush();
                    requestStream.Close();
                }

                Reponse<R> reponse;
                try
                {
                    using (var webResponse = webRequest.GetResponse())
                    {
                        var httpWebResponse = (HttpWebResponse)webResponse;

                        reponse = Reponse<R>.ExtractReponse<R>(httpWebResponse);
                    }
                }
                catch (WebException webException)
                {
                    // Server error statuses arrive as a WebException and are turned into a
                    // response object here instead of being thrown.
                    reponse = Reponse<R>.GetReponsePourExceptionHttp<R>(webException, url);
                }

                return reponse;
            }
            catch (Exception ex)
            {
                // Any other failure, whether while building the request, connecting or writing, is
                // reported as 503 with IsValid false; no exception reaches the caller.
                var reponse = new Reponse<R>();
                reponse.IsClientError = false;
                reponse.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
                reponse.IsValid = false;

                /************ Envoie de Log Exception HTTP/Libs ***********/
                var message = string.Format("Erreur non gérée lors de l'envoi de la requête : {0} sur l'url {1} (POST)", ex, url);
                reponse.ErrorMessage = message;

                MessageFormat messageFormat = MessageFormat.Create(message);
                // The delegate passed to the log points to Upload, which is also the case in the
                // pre-authenticated variant.
                CyteNor.Core.LogCore.Log.Error(messageFormat, ex, () => this.Upload<R>(url, proxy, credentials, customHeaders, clientCertificate), (IModuleLog)null, TypeErreur.Code, CyteNor.Core.LogCore.LogManager.CODE_ERREUR_PAR_DEFAUT);
                /***********************************************************/

                return reponse;
            }
        }

        /// <summary>
        /// Upload le fichier sur le serveur web et retourne le résultat
        /// avec pré-authentification du serveur (peu consommant en ressources si par défaut)
        /// </summary>
        /// <typeparam name="R">Type du résultat attendu</typeparam>
        /// <param name="url">Url du serveur</param>
        /// <param name="proxy">Proxy du serveur</param>
        /// <param name="credentials">Credentials du serveur</param>
        /// <param name="customHeaders">Customheaders du serveur</param>
        /// <param name="clientCertificate">Certificat du client</param>
        /// <returns>Résultat du serveur</returns>
        private Reponse<R> UploadAvecPreAuthentification<R>(string url,
            IWebProxy proxy = null,
            ICredentials credentials = null,
            NameValueCollection customHeaders = null,
            X509Certificate clientCertificate = null)
        {
            try
            {
                // The HEAD request only establishes authentication; the request it returns is
                // replaced a few lines below, and a failed HEAD goes to the catch as a 503 before
                // anything is sent.
                var webRequest = this.PreAuthentification(url, proxy, credentials, customHeaders, clientCertificate);
                this._tailleTotaleDesParts = 0;
                foreach (KeyValuePair<string, IPart> part in this._parts)
                {
                    this._tailleTotaleDesParts += part.Value.GetLongueurPart();
                }

                if (this._fichierPart != null)
                {
                    this._tailleTotaleDesParts += this._fichierPart.GetLongueurPart();
                }

                this._tailleTotaleDesParts += this._boundaryEndEnBinaire.Length;
                // A fresh request is needed because an HttpWebRequest cannot be sent twice; with
                // PreAuthenticate on the same URI it can reuse the authentication from the HEAD
                // request.
                webRequest = WebRequest.Create(url) as HttpWebRequest;

                if (credentials != null)
                {
                    webRequest.Credentials = credentials;
                    webRequest.PreAuthenticate = true;
                }

                if (clientCertificate != null)
                {
                    webRequest.ClientCertificates.Add(clientCertificate);
                }

                if (proxy != null)
                {
                    webRequest.Proxy = proxy;
                }

                if (!string.IsNullOrWhiteSpace(RequestService.Licence))
                {
                    webRequest.Headers.Add("CleLicence", RequestService.Licence);
                }

                if (customHeaders != null)
                {
                    webRequest.Headers.Add(customHeaders);
                }

                webRequest.Method = "POST";
                webRequest.ContentType = "multipart/form-data; boundary=" + this._boundary;
                webRequest.ContentLength = this._tailleTotaleDesParts;
                webRequest.KeepAlive = true;
                webRequest.AllowWriteStreamBuffering = false;

                var timeout = this.GetTimeoutForTaille(this._tailleTotaleDesParts);

                if (timeout < 0)
                {
                    timeout = int.MaxValue;
                }

                webRequest.Timeout = timeout;
                using (var requestStream = webRequest.GetRequestStream())
                {
                    foreach (KeyValuePair<string, IPart> part in this._parts)
                    {
                        part.Value.WriteTo(requestStream);
                    }

                    if (this._fichierPart != null)
                    {
                        this._fichierPart.WriteTo(requestStream);
                    }

                    requestStream.Write(this._boundaryEndEnBinaire, 0, this._boundaryEndEnBinaire.Length);
                    requestStream.Flush();
                    requestStream.Close();
                }

                Reponse<R> reponse;
                try
                {
                    using (var webResponse = webRequest.GetResponse())
                    {
                        var httpWebResponse = (HttpWebResponse)webResponse;

                        reponse = Reponse<R>.ExtractReponse<R>(httpWebResponse);
                    }
                }
                catch (WebException webException)
                {
                    reponse = Reponse<R>.GetReponsePourExceptionHttp<R>(webException, url);
                }

                return reponse;
            }
            catch (Exception ex)
            {
                var reponse = new Reponse<R>();
                reponse.IsClientError = false;
                reponse.StatusCode = (int)HttpStatusCode.ServiceUnavailable;
                reponse.IsValid = false;

                /************ Envoie de Log Exception HTTP/Libs ***********/
                var message = string.Format("Erreur non gérée lors de l'envoi de la requête : {0} sur l'url {1} (POST)", ex, url);
                reponse.ErrorMessage = message;

                MessageFormat messageFormat = MessageFormat.Create(message);
                CyteNor.Core.LogCore.Log.Error(messageFormat, ex, () => this.Upload<R>(url, proxy, credentials, customHeaders, clientCertificate), (IModuleLog)null, TypeErreur.Code, CyteNor.Core.LogCore.LogManager.CODE_ERREUR_PAR_DEFAUT);
                /***********************************************************/

                return reponse;
            }
        }

        /// <summary>
        /// Pré-authentification des headers http sur le serveur
        /// </summary>
        /// <param name="url">url du serveur</param>
        /// <param name="proxy">Proxy du serveur</param>
        /// <param name="credentials">Credentials du serveur</param>
        /// <param name="customHeaders">Customheaders du serveur</param>
        /// <param name="clientCertificate">Certificat du client</param>
        /// <returns>Requête http préchargé</returns>
        private HttpWebRequest PreAuthentification(
            string url,
            IWebProxy proxy = null,
            ICredentials credentials = null,
            NameValueCollection customHeaders = null,
            X509Certificate clientCertificate = null)
        {
            var webRequest = WebRequest.Create(url) as HttpWebRequest;

            if (credentials != null)
            {
                webRequest.Credentials = credentials;
            }

            if (clientCertificate != null)
            {
                webRequest.ClientCertificates.Add(clientCertificate);
            }

            if (proxy != null)
            {
                webRequest.Proxy = proxy;
            }

            if (!string.IsNullOrWhiteSpace(RequestService.Licence))
            {
                webRequest.Headers.Add("CleLicence", RequestService.Licence);
            }

            if (customHeaders != null)
            {
                webRequest.Headers.Add(customHeaders);
            }

            // HEAD carries no body, so authenticating here avoids sending the whole multipart body
            // only to get a 401 challenge in return.
            webRequest.PreAuthenticate = true;
            webRequest.Method = "HEAD";
            // Fixed at 10 seconds whatever the upload size, since only headers are exchanged.
            webRequest.Timeout = 10 * 1000;

            // A non-success status throws a WebException from GetResponse, which the caller's
            // catch reports as a 503 response.
            var httpResponse = (HttpWebResponse)webRequest.GetResponse();
            httpResponse.Close();

            return webRequest;
        }
    }
}
