/*
 * A log4net appender that sends each logging event to a remote HTTP endpoint as JSON. Append hands
 * the work to a background task, so the logging caller does not wait on the network.
 * PostLoggingEvent then renders the event with the appender's layout and HTML-encodes it. It wraps
 * the result in a TraceLogDto with the configured version, serialises it, and POSTs it with the
 * licence key in a header. Any failure inside the task, including a rejected response, is written
 * to the Windows event log and is not raised to the caller.
 */
namespace CyteNor.Core.Logger
{
    using log4net.Appender;
    using log4net.Core;
    using System;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.Helpers;
    using CyteNor.Core.ValidationTools;
    using System.Linq.Expressions;
    using System.Net;

    using System.Web;
    using System.IO;
    using System.Text;
    using System.Runtime.Serialization.Json;
    using System.Threading.Tasks;
    using CyteNor.Core.StringTools;

    /// <summary>
    /// Journalise l'erreur reçue
    /// </summary>
    public class ClientToServerAppender : AppenderSkeleton
    {


        #region Fields

        /// <summary>
        /// Default Http request content-type
        /// </summary>
        private const string REQUEST_CONTENT_TYPE = "application/json";

        /// <summary>
        /// Default HTTP Verb/Method
        /// </summary>
        private const string REQUEST_METHOD = "POST";

        /// <summary>
        /// Header medium utilised to carry licence key informations
        /// </summary>
        private const string LICENCE_KEY_HEADER = "CleLicence";

        /// <summary>
        /// These hold the endpoint URL, the licence key sent as the CleLicence header value, and
        /// the version copied into each TraceLogDto; all three are fixed at construction.
        /// </summary>
        private string _url;
        private string _licence;
        private string _version;

        #endregion

        public ClientToServerAppender(string url, string licence, string version)
        {
            this._url = url;
            this._licence = licence;
            this._version = version;
            this.Name = typeof(ClientToServerAppender).Name;
        }

        #region Implementation of AppenderSkeleton

        /// <summary>
        /// Append the error to the server
        /// </summary>
        /// <param name="loggingEvent">The event to log</param>
        protected override void Append(LoggingEvent loggingEvent)
        {
            // The task is started and never awaited, so exceptions never reach the logging caller
            // and only the catch below sees them; several events can be in flight at once and may
            // reach the server in any order.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (loggingEvent == null)
                    {
                        throw new ArgumentNullException("loggingEvent_");
                    }

                    this.PostLoggingEvent(loggingEvent);
                }
                catch (Exception ex)
                {
                    // The event-log write is wrapped too, so a failure to write to the event log
                    // is swallowed and cannot escape the background task.
                    try
                    {
                        LogManager.EventLogWriteEntry(
                        $"CyteNor.Core.Logger.{typeof(ClientToServerAppender).Name}",
                        ex.ToString(),
                        System.Diagnostics.EventLogEntryType.Error);
                    }
                    catch
                    {
                    }
                }
            }
                );
        }

        private void PostLoggingEvent(LoggingEvent eventToPost)
        {
            
            // Date is the local time at which the task runs, not the logging event's own
            // timestamp.
            var traceLogRequest = new TraceLogDto
            {
                Date = DateTime.Now,
                Version = this._version,
                Contenu = HttpUtility.HtmlEncode(this.RenderLoggingEvent(eventToPost)),
                Origine = LogOrigine.Client
            };

            string jsonString = string.Empty;
            var serializer = new DataContractJsonSerializer(typeof(TraceLogDto));

            // Gets the serialized string corresponding to the request
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, traceLogRequest);
                // The serializer writes UTF-8, and the StreamWriter below writes the text as UTF-8
                // again.
                jsonString = Encoding.UTF8.GetString(ms.ToArray());
            }

            // Post the error on the server
            var webRequest = (HttpWebRequest)WebRequest.Create(this._url);
            webRequest.ContentType = REQUEST_CONTENT_TYPE;
            webRequest.Method = REQUEST_METHOD;
            webRequest.Headers.Add(LICENCE_KEY_HEADER, this._licence);
            // Both timeouts are 1000 ms. If the server is slow, GetRequestStream, the write or
            // GetResponse throws, and the error ends up in the event log.
            webRequest.Timeout = 1000;
            webRequest.ReadWriteTimeout = 1000;
            webRequest.KeepAlive = false;

            using (var writer = new StreamWriter(webRequest.GetRequestStream()))
            {
                writer.Write(jsonString);
                writer.Flush();
                writer.Close();
            }

            // GetResponse already throws a WebException for 4xx and 5xx statuses. This check
            // therefore only rejects other codes below 400 that are neither 200 nor 100, such as
            // 201 or 204.
            using (var webResponse = webRequest.GetResponse() as HttpWebResponse)
            {
                if (webResponse.StatusCode != HttpStatusCode.OK && webResponse.StatusCode != HttpStatusCode.Continue) // Continue n'est pas assez fiable...
                {
                    throw new ApplicationException(string.Format("An error occured while invoking the REST API [Response Code: {0}]; unable to proceed.", webResponse.StatusCode));
                }
            }
        }
        #endregion
    }
}
