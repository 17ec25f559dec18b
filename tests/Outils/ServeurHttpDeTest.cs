/*
 * Runs a loopback HTTP server on a background thread for tests. The constructor picks a free port,
 * starts an HttpListener on it and launches the accept loop. Each incoming request is copied into
 * a RequeteRecue, appended under lock to Requetes and then passed to the caller's handler, which
 * writes the reply, usually through Repondre. Dispose closes the listener, which makes the blocked
 * GetContext throw so the loop returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CyteNor.Tests.Outils
{
    /// <summary>
    /// Serveur HTTP local pour les tests : chaque requête reçue est gardée, la réponse vient du gestionnaire donné.
    /// </summary>
    public sealed class ServeurHttpDeTest : IDisposable
    {
        public class RequeteRecue
        {
            public string Methode;
            public string Url;
            public Dictionary<string, string> Entetes;
            public byte[] Corps;
            /// <summary>
            /// Decodes the raw body as UTF-8 on each access; an empty body gives an empty string.
            /// </summary>
            public string CorpsTexte { get { return Encoding.UTF8.GetString(Corps); } }
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly Action<HttpListenerContext, RequeteRecue> _gestionnaire;
        /// <summary>
        /// Requests are appended in arrival order, so tests can index them as [0], [1].
        /// </summary>
        public readonly List<RequeteRecue> Requetes = new List<RequeteRecue>();
        public string Url { get; private set; }

        public ServeurHttpDeTest(Action<HttpListenerContext, RequeteRecue> gestionnaire)
        {
            _gestionnaire = gestionnaire;
            // Port 0 lets the system choose a free loopback port; the TcpListener only serves to
            // learn that number and is stopped before HttpListener takes it.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            // HttpListener prefixes must end with a slash, and tests append relative paths such as
            // "elements/4" to Url.
            Url = string.Format("http://localhost:{0}/", port);
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(Boucle) { IsBackground = true }.Start();
        }

        public static void Repondre(HttpListenerContext contexte, int statut, string typeContenu, byte[] corps)
        {
            contexte.Response.StatusCode = statut;
            contexte.Response.ContentType = typeContenu;
            // Setting the length before writing sends a fixed-length body; Close ends the
            // response.
            contexte.Response.ContentLength64 = corps.Length;
            contexte.Response.OutputStream.Write(corps, 0, corps.Length);
            contexte.Response.Close();
        }

        public static void Repondre(HttpListenerContext contexte, int statut, string typeContenu, string corps)
        {
            Repondre(contexte, statut, typeContenu, Encoding.UTF8.GetBytes(corps));
        }

        private void Boucle()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext contexte;
                try
                {
                    contexte = _listener.GetContext();
                }
                catch
                {
                    return;
                }

                // Headers go into a case-insensitive dictionary, so tests can look up
                // "content-type" or "Content-Type" alike.
                var requete = new RequeteRecue { Methode = contexte.Request.HttpMethod, Url = contexte.Request.RawUrl, Entetes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
                foreach (string cle in contexte.Request.Headers.AllKeys)
                {
                    requete.Entetes[cle] = contexte.Request.Headers[cle];
                }
                using (var memoire = new MemoryStream())
                {
                    // The body is read in full before the handler runs, so the request is already
                    // recorded when the reply is written.
                    contexte.Request.InputStream.CopyTo(memoire);
                    requete.Corps = memoire.ToArray();
                }
                lock (Requetes)
                {
                    Requetes.Add(requete);
                }
                try
                {
                    _gestionnaire(contexte, requete);
                }
                catch
                {
                    // A throwing handler aborts the connection instead of leaving the client
                    // waiting, and the loop keeps serving.
                    contexte.Response.Abort();
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
