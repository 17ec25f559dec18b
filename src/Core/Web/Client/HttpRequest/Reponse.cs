namespace CyteNor.Core.Web.Client.HttpRequest
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.StringTools;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Bson;

    /// <summary>
    /// Resultat d'un appel HTTP.
    /// </summary>
    /// <typeparam name="T">Le type attendu de la valeur renvoyée.</typeparam>
    [ComVisible(true)]
    public class Reponse<T>
    {
        /// <summary>
        /// Clé pour le charset renvoyé dans le header Content-Type
        /// </summary>
        private const string CHARSET_KEY_IN_CONTENT_TYPE = "charset=";

        /// <summary>
        /// Le charset par défaut.
        /// </summary>
        private const string DEFAULT_CHARSET = "utf-8";

        /// <summary>
        /// Header custom pour indiquer la taille de la réponse non compressée.
        /// </summary>
        private const string HEADER_CUSTOM_TAILLE_NON_COMPRESSEE = "iNot-Taille-Originale";        

        /// <summary>
        /// Paramètres de sérialisation / déserialisation.
        /// </summary>
        private static readonly JsonSerializerSettings _parametresDeserialisationBson = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore, TypeNameHandling = TypeNameHandling.None };

        /// <summary>
        /// Le corps de la réponse.
        /// </summary>
        /// <value>Le corps de la réponse.</value>
        public byte[] Body { get; set; }

        /// <summary>
        /// Charset de la réponse.
        /// </summary>
        /// <value>Charset de la réponse.</value>
        public string Charset { get; set; }

        /// <summary>
        /// Content-Type de la réponse.
        /// </summary>
        /// <value>Content-Type de la réponse.</value>
        public string ContentType { get; set; }

        /// <summary>
        /// Le message d'erreur renvoyé par l'échec de la requête.
        /// </summary>
        /// <value>Le message d'erreur renvoyé par l'échec de la requête.</value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Les headers.
        /// </summary>
        /// <value>Les headers.</value>
        public IDictionary<string, string> Headers { get; set; }

        /// <summary>
        /// Indique si la requête s'est soldée par une erreur client (4xx).
        /// </summary>
        /// <value>Indique si la requête s'est soldée par une erreur client (4xx).</value>
        public bool IsClientError { get; set; }

        /// <summary>
        /// Indique si la requête s'est soldée par un succès.
        /// </summary>
        /// <value>Indique si la requête s'est soldée par un succès.</value>
        public bool IsValid { get; set; }

        /// <summary>
        /// StatusCode de la réponse.
        /// </summary>
        /// <value>StatusCode de la réponse.</value>
        public int StatusCode { get; set; }

        /// <summary>
        /// Valeur qui correspond à la réponse du serveur.
        /// </summary>
        /// <value>Valeur qui correspond à la réponse du serveur.</value>
        public T Valeur { get; set; }

        #region Méthods

        /// <summary>
        /// Extrait le charset à partir du header Content-Type.
        /// </summary>
        /// <param name="contentType">Le header Content-Type.</param>
        /// <returns>Le charset contenu dans le header Content-Type.</returns>
        public static string ExtractCharsetFromContentType(string contentType)
        {
            string charset = DEFAULT_CHARSET;
            int index;
            // The comparison is "> 0", not ">= 0", so a value that starts with "charset=" keeps
            // the utf-8 default. For example, "application/json; charset=iso-8859-1" gives
            // "iso-8859-1".
            if ((index = contentType.IndexOf(CHARSET_KEY_IN_CONTENT_TYPE, 0, StringComparison.InvariantCultureIgnoreCase)) > 0)
            {
                // The value after "charset=" is taken up to the next ";", trimmed and unquoted.
                charset = contentType.Substring(index + CHARSET_KEY_IN_CONTENT_TYPE.Length).Split(';')[0].Trim().Trim('"');
            }            

            return charset;
        }

        /// <summary>
        /// Extrait seulement le Content-Type contenu dans un header Content-Type.
        /// </summary>
        /// <param name="contentTypeWithCharset">Le Content-Type et le charset.</param>
        /// <returns>Le Content-Type sans le charset.</returns>
        public static string ExtractOnlyContentTypeFromContentTypeAndCharset(string contentTypeWithCharset)
        {
            string contentType = contentTypeWithCharset;
            int index;
            // The same "> 0" rule as ExtractCharsetFromContentType applies. "text/plain;
            // charset=utf-8" becomes "text/plain" once the ";" is removed below.
            if ((index = contentTypeWithCharset.IndexOf(CHARSET_KEY_IN_CONTENT_TYPE, 0, StringComparison.InvariantCultureIgnoreCase)) > 0)
            {
                contentType = contentTypeWithCharset.Substring(0, index);                
            }

            // Every ";" is removed, not just the trailing one, so other parameters stay inline
            // without separators.
            contentType = contentType.Replace(";", string.Empty).Trim();

            return contentType;
        }        

        /// <summary>
        /// Extrait le contenu, le type et autres informations de la réponse.
        /// </summary>
        /// <typeparam name="R">Le type à retourner.</typeparam>
        /// <param name="webResponse">La réponse.</param>
        /// <returns>La réponse formattée.</returns>
        public static Reponse<R> ExtractReponse<R>(HttpWebResponse webResponse)
        {
            Reponse<R> reponse = new Reponse<R>();
            reponse.StatusCode = (int)webResponse.StatusCode;
            // IsValid means a 2xx status, and IsClientError means a 4xx status. Deserialisation
            // errors later set IsValid to false even on a 2xx.
            reponse.IsValid = reponse.StatusCode >= 200 && reponse.StatusCode < 300;
            reponse.IsClientError = reponse.StatusCode >= 400 && reponse.StatusCode < 500;

            try
            {               
                using (Stream stream = webResponse.GetResponseStream())
                {
                    reponse.Charset = ExtractCharsetFromContentType(webResponse.ContentType);
                    // Encoding.GetEncoding throws on an unknown charset name. The catch below then
                    // leaves Valeur unset and IsValid false.
                    Encoding encoding = Encoding.GetEncoding(reponse.Charset);
                    reponse.ContentType = ExtractOnlyContentTypeFromContentTypeAndCharset(webResponse.ContentType);
                    reponse.Body = Reponse<T>.ReadFully(stream);
                    reponse.Headers = GetHeaders(webResponse.Headers);

                    R retour = default(R);
                    // The choice depends on the requested type R first and the Content-Type
                    // second. byte[] and string ignore the Content-Type, while any other type is
                    // read as BSON or otherwise as JSON.
                    if (typeof(R) == typeof(byte[]))
                    {
                        retour = (R)(object)reponse.Body;
                        reponse.Valeur = retour;
                    }
                    else if (typeof(R) == typeof(string))
                    {
                        reponse.Valeur = (R)(object)encoding.GetString(reponse.Body);
                    }
                    else if (reponse.ContentType.Contains("application/bson"))
                    {
                        retour = DeserializeBson<R>(reponse.Body);
                        reponse.Valeur = retour;
                    }
                    else
                    {
                        string chaineJSON = encoding.GetString(reponse.Body);

                        // An empty or blank body leaves Valeur at default(R), for example the
                        // empty reply of a 204.
                        if (!string.IsNullOrWhiteSpace(chaineJSON))
                        {
                            retour = JsonConvert.DeserializeObject<R>(chaineJSON);
                            reponse.Valeur = retour;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                reponse.IsValid = false;
                Log.Error(MessageFormat.Create("Erreur lors de la récupération du contenu"), ex);
            }

            return reponse;
        }

        public static Reponse<FileInfo> ExtractReponseVersFichier(HttpWebResponse webResponse, string cheminFichierDestination, CancellationToken cancellationToken, CyteNor.Core.Helpers.IProgress<int> progress)
        {            
            Reponse<FileInfo> reponse = new Reponse<FileInfo>();
            reponse.StatusCode = (int)webResponse.StatusCode;
            reponse.IsValid = reponse.StatusCode >= 200 && reponse.StatusCode < 300;
            reponse.IsClientError = reponse.StatusCode >= 400 && reponse.StatusCode < 500;

            try
            {
                Stream stream = webResponse.GetResponseStream();
                reponse.Charset = ExtractCharsetFromContentType(webResponse.ContentType);
                Encoding encoding = Encoding.GetEncoding(reponse.Charset);
                reponse.ContentType = ExtractOnlyContentTypeFromContentTypeAndCharset(webResponse.ContentType);
                // Content-Length is -1 when the server omits it, for example with chunked or
                // compressed replies. The custom header is then used as the total.
                long tailleReponseNonCompressee = GetTailleBodyNonCompresse(webResponse);
                int derniereValeur = 0;

                // Raw byte counts are turned into whole percents, and only changes are forwarded,
                // so the caller gets at most about 101 reports. With no known size, or a null
                // progress, nothing is reported.
                Helpers.IProgress<long> syncProgress = new Helpers.Progress<long>(octetsLus => 
                {
                    if(progress != null && tailleReponseNonCompressee > 0)
                    {
                        // For example, 512000 bytes read out of 2048000 gives (512000 * 100) /
                        // 2048000 = 25.
                        int valeurActuelle = (int)((octetsLus * 100) / tailleReponseNonCompressee);

                        if (!valeurActuelle.Equals(derniereValeur))
                        {
                            derniereValeur = valeurActuelle;
                            progress.Report(valeurActuelle);                            
                        }
                    }
                });
                               
                using (var destination = File.Create(cheminFichierDestination))
                {
                    // Cancellation is checked after each read and before the write, so the chunk
                    // in hand is not written once cancellation is requested.
                    Reponse<T>.ReadFully(stream, destination, cancellationToken, syncProgress);  
                    reponse.Valeur = new FileInfo(cheminFichierDestination);
                }
                
                reponse.Headers = GetHeaders(webResponse.Headers);
            }
            catch (OperationCanceledException)
            {
                reponse.IsValid = false;
                Log.Info(MessageFormat.Create("L'annulation de du téléchargement a été demandé."));
                throw;
            }
            catch (Exception ex)
            {
                reponse.IsValid = false;
                Log.Error(MessageFormat.Create("Erreur lors de la récupération du contenu"), ex);
            }

            return reponse;
        }

        /// <summary>
        /// Retourne la taille normale du body dans la réponse si elle ne correspond pas à la taille contenu dans le ContentLenght (ex: body compressé avec gzip)
        /// </summary>
        /// <param name="webResponse"></param>
        /// <returns>La taille du body dans la réponse correspond à la taille normale aant compression, -1 si non renseigné.</returns>
        private static long GetTailleBodyNonCompresse(HttpWebResponse webResponse)
        {
            long tailleRetourNonCompressee = webResponse.ContentLength;
            
            // The custom header is consulted only when Content-Length is missing. A missing or
            // non-numeric header keeps -1.
            if(tailleRetourNonCompressee < 0)
            {
                string tailleHeader = webResponse.GetResponseHeader(HEADER_CUSTOM_TAILLE_NON_COMPRESSEE);
                long tailleRetourNonCompresseeLong;

                if(!string.IsNullOrEmpty(tailleHeader) && long.TryParse(tailleHeader, out tailleRetourNonCompresseeLong))
                {
                    tailleRetourNonCompressee = tailleRetourNonCompresseeLong;
                }
            }

            return tailleRetourNonCompressee;
        }

        /// <summary>
        /// Retourne une liste de header à partir d'une collection de header.
        /// </summary>
        /// <param name="webHeaders">La collection de header.</param>
        /// <returns>La liste de header estl'un pour chaque clé, la valeur contenant toutes les valeurs liée à concaténé.</returns>        
        public static IDictionary<string, string> GetHeaders(WebHeaderCollection webHeaders)
        {
            // WebHeaderCollection returns repeated headers joined by commas, so each key appears
            // once with every value in one string.
            var headers = webHeaders.AllKeys.ToDictionary(key => key, key => webHeaders[key]);
            return headers;
        }

        /// <summary>
        /// Génère une réponse à partir d'une exception http.
        /// </summary>
        /// <typeparam name="R">Le type de retour attendu.</typeparam>
        /// <param name="wex">L'exception.</param>
        /// <param name="url">L'url complet (avec les paramètres d'url s'il y en a).</param>
        /// <returns>Réponse.</returns>
        public static Reponse<R> GetReponsePourExceptionHttp<R>(WebException wex, string url)
        {
            Reponse<R> reponse = new Reponse<R>();

            // No response means the failure happened before any HTTP reply, such as DNS,
            // connection or timeout. It is reported as 503 and not as a client error.
            if (wex.Response == null)
            {
                Exception ex = wex;

                if (wex.InnerException != null)
                {
                    ex = wex.InnerException;
                }

                string message = string.Format("Impossible de se connecter au serveur distant avec l'url {0}", url);
                Log.Error(MessageFormat.Create(message), ex);

                reponse.IsValid = false;
                reponse.StatusCode = 503;
                reponse.ErrorMessage = message;
                reponse.IsClientError = false;

                return reponse;
            }

            // From here the status, headers and body are those of the server's error reply.
            // IsValid stays false by default.
            HttpWebResponse httpResponse = (HttpWebResponse)wex.Response;
            reponse.StatusCode = (int)httpResponse.StatusCode;
            reponse.IsClientError = reponse.StatusCode >= 400 && reponse.StatusCode < 500;
            reponse.Charset = Reponse<T>.ExtractCharsetFromContentType(httpResponse.ContentType);
            reponse.ContentType = Reponse<T>.ExtractOnlyContentTypeFromContentTypeAndCharset(httpResponse.ContentType);
            reponse.Headers = Reponse<T>.GetHeaders(httpResponse.Headers);

            //Récupération du body de reponse si on peut trouver le message d'erreur
            Stream stream = wex.Response.GetResponseStream();
            // The raw error body is kept, so callers can read it even when decoding it as text
            // fails.
            reponse.Body = Reponse<T>.ReadFully(stream);

            if (reponse.Body != null && reponse.Body.Length > 0)
            {
                //Try-catch dans le cas ou les données retournées ne seraient pas du texte mais de l'html ou un flux binaire
                try
                {
                    // The decoded body becomes ErrorMessage, and RequestService logs it as is.
                    reponse.ErrorMessage = Encoding.GetEncoding(reponse.Charset).GetString(reponse.Body);
                }
                catch { }
            }

            return reponse;
        }

        /// <summary>
        /// Convertit un stream dans un tableau de bytes.
        /// </summary>
        /// <param name="input">Le stream à convertir.</param>
        /// <returns>Le byte[] correspondant au stream.</returns>
        public static byte[] ReadFully(Stream input)
        {
            // The input is read to its end in 16 KB chunks into memory, so the whole body is held
            // at once.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Copie un stream dans un autre en rapportant la progression de la copie.
        /// </summary>
        /// <param name="input">Le stream source.</param>
        /// <param name="output">Le stream de destination.</param>
        /// <param name="cancellationToken">Le jeton permettant d'annuler la copie à tout moment.</param>
        /// <param name="progress">
        /// La méthode appelée avec le décompte du nombre d'octets déjà lus.
        /// </param>
        public static void ReadFully(Stream input, Stream output, CancellationToken cancellationToken, CyteNor.Core.Helpers.IProgress<long> progress)
        {
            var buffer = new byte[65536]; // 64 kB.
            long bytesRead = 0;
            int read;
                      
            // The loop ends when Read returns 0, at end of stream. bytesRead is the running total
            // passed to progress.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                bytesRead += read;
                cancellationToken.ThrowIfCancellationRequested();                

                if (progress != null)
                {
                    progress.Report(bytesRead);
                }

                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Déserialise du BSON.
        /// </summary>
        /// <typeparam name="R">Le type de sortie.</typeparam>
        /// <param name="content">Le contenu BSON à désérialiser.</param>
        /// <returns>L'objet désérialisé.</returns>
        private static R DeserializeBson<R>(byte[] content)
        {
            var declaredType = typeof(R);

            using (var memoryStream = new MemoryStream(content))
            {
                using (var reader = new BsonReader(memoryStream))
                {
                    // A collection type tells the BSON reader that the root is an array rather
                    // than a document.
                    if (typeof(System.Collections.IEnumerable).IsAssignableFrom(declaredType))
                    {
                        reader.ReadRootValueAsArray = true;
                    }

                    // With TypeNameHandling.None, no $type from the payload is honoured. Unknown
                    // members are ignored rather than failing.
                    JsonSerializer jsonSerializer = JsonSerializer.Create(_parametresDeserialisationBson);
                    var returnValue = jsonSerializer.Deserialize(reader, declaredType);
                    return (R)returnValue;
                }
            }
        }

        #endregion Méthods
    }
}
