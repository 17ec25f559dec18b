// STAND-IN : remplaçant local du portail Analytics (serveur que ce projet appelle sans le détenir).
// Il ne sert que ce que les proxies appellent, sur http://localhost:53358/ :
//   HEAD api/V1/Logs, POST api/V1/Logs (multipart DocumentInfo + fichierBinaire), GET api/V1/Logs/Get?id=,
//   GET api/V1/Test/Get?id=, et tout autre POST (journal du ClientToServerAppender) ajouté à journal.txt.
// Authentification Basic avec le login et le mot de passe donnés en ligne de commande ; aucune licence n'est vérifiée.
// Usage : mono PortailAnalytics.exe <dossier de réception> <login> <mot de passe>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PortailAnalytics
{
    public class Program
    {
        private const string PREFIXE = "http://localhost:53358/";

        private static string _dossierReception;
        private static string _login;
        private static string _motDePasse;
        private static readonly List<string> _fichiersRecus = new List<string>();

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage : PortailAnalytics.exe <dossier de réception> <login> <mot de passe>");
                return 2;
            }

            _dossierReception = Directory.CreateDirectory(args[0]).FullName;
            _login = args[1];
            _motDePasse = args[2];

            var listener = new HttpListener();
            listener.Prefixes.Add(PREFIXE);
            listener.Start();
            Console.WriteLine("Portail Analytics (stand-in) à l'écoute sur {0}, réception dans {1}", PREFIXE, _dossierReception);

            while (true)
            {
                var contexte = listener.GetContext();
                try
                {
                    Traiter(contexte);
                }
                catch (Exception exception)
                {
                    Repondre(contexte, 500, "text/plain", exception.Message);
                }
            }
        }

        private static void Traiter(HttpListenerContext contexte)
        {
            var requete = contexte.Request;
            var chemin = requete.Url.AbsolutePath.Trim('/');
            Console.WriteLine("{0} {1} CleLicence={2}", requete.HttpMethod, requete.Url.PathAndQuery, requete.Headers["CleLicence"]);

            if (requete.HttpMethod == "POST" && !chemin.Equals("api/V1/Logs", StringComparison.OrdinalIgnoreCase))
            {
                // Serveur de log : une ligne JSON par trace reçue.
                using (var lecteur = new StreamReader(requete.InputStream, Encoding.UTF8))
                {
                    File.AppendAllText(Path.Combine(_dossierReception, "journal.txt"), lecteur.ReadToEnd().Replace("\r", "").Replace("\n", " ") + Environment.NewLine);
                }
                Repondre(contexte, 200, "text/plain", string.Empty);
                return;
            }

            var utilisateur = Authentifier(requete);
            if (utilisateur == null)
            {
                contexte.Response.AddHeader("WWW-Authenticate", "Basic realm=\"PortailAnalytics\"");
                Repondre(contexte, 401, "text/plain", "Authentification requise");
                return;
            }

            if (chemin.Equals("api/V1/Logs", StringComparison.OrdinalIgnoreCase) && requete.HttpMethod == "HEAD")
            {
                Repondre(contexte, 200, "text/plain", string.Empty);
            }
            else if (chemin.Equals("api/V1/Logs", StringComparison.OrdinalIgnoreCase) && requete.HttpMethod == "POST")
            {
                RecevoirDocument(contexte);
            }
            else if (chemin.Equals("api/V1/Logs/Get", StringComparison.OrdinalIgnoreCase) && requete.HttpMethod == "GET")
            {
                int id;
                if (!int.TryParse(requete.QueryString["id"], out id) || id < 1 || id > _fichiersRecus.Count)
                {
                    Repondre(contexte, 404, "text/plain", string.Format("Aucun document d'id {0}", requete.QueryString["id"]));
                    return;
                }
                Repondre(contexte, 200, "application/json; charset=utf-8", JsonConvert.SerializeObject(new { Id = id, Nom = _fichiersRecus[id - 1] }));
            }
            else if (chemin.Equals("api/V1/Test/Get", StringComparison.OrdinalIgnoreCase) && requete.HttpMethod == "GET")
            {
                Repondre(contexte, 200, "application/json; charset=utf-8", JsonConvert.SerializeObject(new { Id = int.Parse(requete.QueryString["id"]), Nom = utilisateur }));
            }
            else
            {
                Repondre(contexte, 404, "text/plain", "Ressource inconnue");
            }
        }

        /// <summary>
        /// Rend le login si l'en-tête Basic porte les identifiants attendus, sinon null.
        /// </summary>
        private static string Authentifier(HttpListenerRequest requete)
        {
            var entete = requete.Headers["Authorization"];
            if (entete == null || !entete.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var identifiants = Encoding.UTF8.GetString(Convert.FromBase64String(entete.Substring(6).Trim())).Split(new[] { ':' }, 2);
            return identifiants.Length == 2 && identifiants[0] == _login && identifiants[1] == _motDePasse ? identifiants[0] : null;
        }

        private static void RecevoirDocument(HttpListenerContext contexte)
        {
            var parts = LireMultipart(contexte.Request);
            if (!parts.ContainsKey("DocumentInfo") || !parts.ContainsKey("fichierBinaire"))
            {
                Repondre(contexte, 400, "text/plain", "Les parts DocumentInfo et fichierBinaire sont attendues");
                return;
            }

            var document = JObject.Parse(Encoding.UTF8.GetString(parts["DocumentInfo"].Contenu));
            var contenu = parts["fichierBinaire"].Contenu;
            string md5;
            using (var algorithme = MD5.Create())
            {
                md5 = BitConverter.ToString(algorithme.ComputeHash(contenu)).Replace("-", string.Empty);
            }

            if (!string.Equals(md5, (string)document["Md5"], StringComparison.OrdinalIgnoreCase))
            {
                var erreur = new { MessageGlobal = (string)null, Messages = new[] { string.Format("Le MD5 reçu ({0}) ne correspond pas au fichier ({1}).", document["Md5"], md5) } };
                Repondre(contexte, 400, "application/json; charset=utf-8", JsonConvert.SerializeObject(erreur));
                return;
            }

            var nom = Path.GetFileName(Uri.UnescapeDataString(parts["fichierBinaire"].NomFichier));
            File.WriteAllBytes(Path.Combine(_dossierReception, nom), contenu);
            _fichiersRecus.Add(nom);
            document["IdDocument"] = _fichiersRecus.Count;
            Repondre(contexte, 200, "application/json; charset=utf-8", document.ToString(Formatting.None));
        }

        private class Part
        {
            public string NomFichier;
            public byte[] Contenu;
        }

        /// <summary>
        /// Découpe un corps multipart/form-data en parts, par nom de champ.
        /// </summary>
        private static Dictionary<string, Part> LireMultipart(HttpListenerRequest requete)
        {
            var boundary = requete.ContentType.Split(';').Select(s => s.Trim())
                                  .First(s => s.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                                  .Substring("boundary=".Length).Trim('"');
            byte[] corps;
            using (var memoire = new MemoryStream())
            {
                requete.InputStream.CopyTo(memoire);
                corps = memoire.ToArray();
            }

            var delimiteur = Encoding.ASCII.GetBytes("--" + boundary);
            var parts = new Dictionary<string, Part>();
            var position = Chercher(corps, delimiteur, 0);
            while (position >= 0)
            {
                var debut = position + delimiteur.Length;
                // "--" après le délimiteur : fin du corps.
                if (debut + 1 < corps.Length && corps[debut] == '-' && corps[debut + 1] == '-')
                {
                    break;
                }
                var suivant = Chercher(corps, delimiteur, debut);
                if (suivant < 0)
                {
                    break;
                }

                debut += 2; // CRLF de la ligne du délimiteur
                var finEntetes = Chercher(corps, Encoding.ASCII.GetBytes("\r\n\r\n"), debut);
                var entetes = Encoding.UTF8.GetString(corps, debut, finEntetes - debut);
                var debutContenu = finEntetes + 4;
                var finContenu = suivant - 2; // CRLF avant le délimiteur suivant
                var contenu = new byte[Math.Max(0, finContenu - debutContenu)];
                Array.Copy(corps, debutContenu, contenu, 0, contenu.Length);

                var nom = ValeurDisposition(entetes, "name");
                if (nom != null)
                {
                    parts[nom] = new Part { NomFichier = ValeurDisposition(entetes, "filename"), Contenu = contenu };
                }
                position = suivant;
            }

            return parts;
        }

        private static string ValeurDisposition(string entetes, string cle)
        {
            var marque = " " + cle + "=\"";
            var index = entetes.IndexOf(marque, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return null;
            }
            index += marque.Length;
            return entetes.Substring(index, entetes.IndexOf('"', index) - index);
        }

        private static int Chercher(byte[] source, byte[] motif, int depart)
        {
            for (var i = depart; i <= source.Length - motif.Length; i++)
            {
                var j = 0;
                while (j < motif.Length && source[i + j] == motif[j])
                {
                    j++;
                }
                if (j == motif.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private static void Repondre(HttpListenerContext contexte, int statut, string typeContenu, string corps)
        {
            var octets = Encoding.UTF8.GetBytes(corps);
            contexte.Response.StatusCode = statut;
            contexte.Response.ContentType = typeContenu;
            if (contexte.Request.HttpMethod != "HEAD")
            {
                contexte.Response.ContentLength64 = octets.Length;
                contexte.Response.OutputStream.Write(octets, 0, octets.Length);
            }
            contexte.Response.Close();
        }
    }
}
