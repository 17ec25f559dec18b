using System;
using System.Diagnostics;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.SystemTools
{
    /// <summary>
    /// Fournit les services nécessaires à la création et gestion de processus système
    /// </summary>
    public class ProcessService
    {
        /// <summary>
        /// Lance un exécutable via fichier Process.Start.
        /// </summary>
        /// <param name="nomDuFichier">Nom et chemin d’accès du fichier à exécuter.</param>
        /// <param name="args">Paramètres de lancement de l’exécutable.</param>
        /// <param name="sansInteraction">Sans interaction.</param>
        /// <param name="useShellExecute">Spécifie si on utilise ou non l’exécution via un Shell.</param>
        /// <returns>Résultat encapsulé</returns>
        public Resultat<ProcessExecutionResultat> LaunchProcess(string nomDuFichier, string args, bool sansInteraction, bool useShellExecute)
        {
            // Runs inside SafeExecute, so a failed start, a non-zero exit code or any other
            // exception ends up in the returned Resultat rather than reaching the caller.
            return Resultat<ProcessExecutionResultat>.SafeExecute(resultat =>
            {
                // ExitCode starts at -1 so that a result whose process never started or never
                // ended doesn't read as success.
                resultat.Valeur = new ProcessExecutionResultat
                {
                    ExitCode = -1
                };
                
                using (var process = new Process())
                {
                    if (sansInteraction)
                    {
                        process.StartInfo.ErrorDialog = false;
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }
                    else
                    {
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    }
                    process.StartInfo.FileName = nomDuFichier;
                    process.StartInfo.Arguments = args;
                    process.StartInfo.UseShellExecute = useShellExecute;

                    if (!String.IsNullOrWhiteSpace(nomDuFichier))
                    {
                        // Runs the program from its own folder, so relative paths it opens resolve
                        // next to the executable rather than next to this tool.
                        process.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(nomDuFichier);
                    }

                    if (!useShellExecute)
                    {
                        // Console streams can only be redirected when UseShellExecute is false;
                        // the Begin*ReadLine calls need that redirection.
                        process.EnableRaisingEvents = true;
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.RedirectStandardInput = true;
                        process.StartInfo.RedirectStandardOutput = true;
                    }

                    // Both streams go to the same handler, so error lines and normal output are
                    // interleaved in the log in arrival order.
                    process.ErrorDataReceived += LogDataReceived;
                    process.OutputDataReceived += LogDataReceived;
                    
                    Log.Info(MessageFormat.Create("Lancement du programme {0} {1}", process.StartInfo.FileName, process.StartInfo.Arguments));

                    process.Start();
                    if (!useShellExecute)
                    {
                        // Asynchronous reading has to start after Start and before WaitForExit; if
                        // a full output pipe is never read, the child can block and WaitForExit
                        // never returns.
                        process.BeginErrorReadLine();
                        process.BeginOutputReadLine();
                        // Nothing is written to the child's input: closing it lets a program that
                        // reads its standard input reach the end and exit.
                        process.StandardInput.Close();
                    }
                    process.WaitForExit();
                    resultat.Valeur.ExitCode = process.ExitCode;

                    // A non-zero exit only counts as a failure when output was redirected; with
                    // ShellExecute the code is recorded in ExitCode and the result stays valid.
                    if (!useShellExecute && process.ExitCode != 0)
                    {
                        // Message is never set here, so the exception text is whatever that
                        // property holds.
                        throw new Exception(resultat.Valeur.Message);
                    }
                }
            });
        }

        private void LogDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The end of each stream is signalled by a null Data value; null and empty lines are
            // both dropped.
            if (e.Data != null && !string.IsNullOrEmpty(e.Data))
            {
                Log.Info(MessageFormat.Create("          {0}", e.Data));
            }
        }

        public class ProcessExecutionResultat
        {
            public int ExitCode { get; set; }
            public string Message { get; set; }
        }
    }
}
