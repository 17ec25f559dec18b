/*
 * Runs the PortailAnalytics program as a separate Mono process and waits until its port accepts a
 * TCP connection. PortailCollection makes xUnit create one fixture for the "Portail" collection
 * and dispose of it at the end, which kills the process. Demarrer can be called again with other
 * credentials; it first stops the running process, so only one process holds the port at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace CyteNor.Tests.Outils
{
    /// <summary>
    /// Lance le stand-in du portail (stubs/PortailAnalytics) sur http://localhost:53358 pour la collection "Portail".
    /// </summary>
    public sealed class PortailAnalyticsFixture : IDisposable
    {
        public const string Login = "User";
        public const string MotDePasse = "Password";
        public const string Url = "http://localhost:53358";

        private Process _process;
        public string DossierReception { get; private set; }

        public PortailAnalyticsFixture()
        {
            // Only the path is chosen here; the started program creates the folder itself.
            DossierReception = Path.Combine(Path.GetTempPath(), "portail-" + Guid.NewGuid().ToString("N"));
            Demarrer(Login, MotDePasse);
        }

        public static string Chemin(string exe)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe);
        }

        public void Demarrer(string login, string motDePasse)
        {
            Arreter();
            // The exe path and the folder are quoted in case they contain spaces; the login and
            // password are not, so they must not contain any.
            _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2} {3}", Chemin("PortailAnalytics.exe"), DossierReception, login, motDePasse))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            _process.OutputDataReceived += (s, e) => { };
            // Output is redirected and read asynchronously so the child, which prints one line per
            // request, never blocks on a full pipe.
            _process.BeginOutputReadLine();
            // This tries to connect up to 100 times at 100 ms, about 10 s; the first successful
            // connection means the listener has started.
            for (var essai = 0; essai < 100; essai++)
            {
                try
                {
                    using (new TcpClient("localhost", 53358))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("Le stand-in du portail n'a pas démarré");
        }

        private void Arreter()
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
                // Waiting for the process to exit frees the port before the next Demarrer starts a
                // new process.
                _process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Arreter();
        }
    }

    [CollectionDefinition("Portail")]
    public class PortailCollection : ICollectionFixture<PortailAnalyticsFixture>
    {
    }
}
