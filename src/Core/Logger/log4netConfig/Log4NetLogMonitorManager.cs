/*
 * Sets up and serves the developer log through log4net. The constructor makes sure the log
 * directory exists and passes the directory and file name to Log4NetCustomConfiguration. The Debug
 * and Trace overloads send their message at log4net Debug level to
 * Log4NetLogCommon.PrepareAndAddLog. PurgeFichiersDeLogs archives old files of this log through
 * ArchivageDesLogs and reports the outcome on the main log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.Logger.log4netConfig.Archivage;
using CyteNor.Core.StringTools;

namespace CyteNor.Core.Logger.log4netConfig
{
    public class Log4NetLogMonitorManager : IDeveloperLogCore, ICommonLog, IPurgeable
    {
        public string RepertoireDesLogs { get; set; }
        private string _nomDuFichier;

        /// <summary>
        /// A null or blank name falls back to DEFAULT_FILENAME_DEVELOPERLOG, so the getter is never
        /// blank once the setter has run.
        /// </summary>
        public string NomDuFichier
        {
            get { return _nomDuFichier; }
            set
            {
                _nomDuFichier = value;

                if (string.IsNullOrWhiteSpace(_nomDuFichier))
                    _nomDuFichier = Log4NetCustomConfiguration.DEFAULT_FILENAME_DEVELOPERLOG;
            }
        }

        public Log4NetLogMonitorManager(string repertoireDesLogs, string nomDuFichier) : this(repertoireDesLogs, nomDuFichier, false)
        {
        }

        /// <summary>
        /// With a blank directory nothing is configured. Only an event log entry is written and
        /// RepertoireDesLogs stays unset, which makes PurgeFichiersDeLogs do nothing. A directory
        /// that cannot be created is reported, but configuration still goes ahead.
        /// </summary>
        public Log4NetLogMonitorManager(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess)
        {
            if (!string.IsNullOrWhiteSpace(repertoireDesLogs))
            {
                if (!Directory.Exists(repertoireDesLogs))
                {
                    try
                    {
                        Directory.CreateDirectory(repertoireDesLogs);
                    }
                    catch
                    {
                        LogManager.EventLogWriteEntry("CyteNor.Core.Logger.Log4NetLogMonitorManager", 
                            string.Format("Le répertoire {0} n'existe pas ou n'est pas accessible", repertoireDesLogs), EventLogEntryType.Error);
                    }
                }

                RepertoireDesLogs = repertoireDesLogs;
                NomDuFichier = nomDuFichier ;

                // Configure receives the raw nomDuFichier argument, not the defaulted
                // NomDuFichier.
                Configure(repertoireDesLogs, nomDuFichier, creerUnLogAChaqueDemarrageDuProcess);
            }
            else
            {
                LogManager.EventLogWriteEntry("CyteNor.Core.Logger.Log4NetLogMonitorManager", 
                    string.Format("ctor.Log4NetLogMonitorManager: Le paramètre repertoireDesLogs ne peut être null ou vide. (repertoireDesLogs='{0}', nomDuFichier='{1}')",
                    repertoireDesLogs, nomDuFichier), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// The overloads without methode reach this one with a null methode. The error type
        /// defaults to Code and the code to CODE_ERREUR_PAR_DEFAUT, and the fourth argument to
        /// PrepareAndAddLog is always null.
        /// </summary>
        public void Debug(MessageFormat messageAFormater,
                          string applicationUserId,
                          Expression<Action> methode,
                          IModuleLog nomDuModule = null,
                          TypeErreur typeErreur = TypeErreur.Code,
                          string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            Log4NetLogCommon.PrepareAndAddLog(log4net.Core.Level.Debug, messageAFormater, applicationUserId, null, methode, nomDuModule, typeErreur, codeErreur);
        }

        public void Debug(MessageFormat messageAFormater,
                          Expression<Action> methode,
                          IModuleLog nomDuModule = null,
                          TypeErreur typeErreur = TypeErreur.Code,
                          string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Passes string.Empty as the user id, whereas the overloads without a user id that
            // forward to the one above pass null.
            Log4NetLogCommon.PrepareAndAddLog(log4net.Core.Level.Debug, messageAFormater, string.Empty, null, methode, nomDuModule, typeErreur, codeErreur);
        }

        public void Debug(MessageFormat messageAFormater,
                          string applicationUserId,
                          IModuleLog nomDuModule = null,
                          TypeErreur typeErreur = TypeErreur.Code,
                          string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            Debug(messageAFormater, applicationUserId, null, nomDuModule, typeErreur, codeErreur);
        }

        public void Debug(MessageFormat messageAFormater,
                          IModuleLog nomDuModule = null,
                          TypeErreur typeErreur = TypeErreur.Code,
                          string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            Debug(messageAFormater, null, null, nomDuModule, typeErreur, codeErreur);
        }
        

        /// <summary>
        /// Runs only when both the directory and the file name are set. For example, NomDuFichier
        /// dev gives the pattern dev*.log.???, and the matching files are archived into the backup
        /// subfolder of RepertoireDesLogs for the given number of days. A valid result whose Valeur
        /// is false logs nothing. An invalid result logs an error carrying its InnerException.
        /// </summary>
        public void PurgeFichiersDeLogs(int nombreDeJourHistorique)
        {
            if (!string.IsNullOrWhiteSpace(RepertoireDesLogs) && !string.IsNullOrWhiteSpace(NomDuFichier))
            {
                string filePattern = string.Format("{0}*.log.???", NomDuFichier);
                var resultat = ArchivageDesLogs.Archivage(RepertoireDesLogs,
                                                          filePattern, 
                                                          "backupDeveloperLog",
                                                          System.IO.Path.Combine(RepertoireDesLogs, "backup"),
                                                          nombreDeJourHistorique,
                                                          true);

                if (resultat.IsValid)
                {
                    try
                    {
                        if (resultat.Valeur)
                        {
                            // Any exception from formatting or logging is swallowed by the empty
                            // catch.
                            LogCore.Log.Info(MessageFormat.Create("Purge des logs DEVELOPER (DEBUG), {0} jours d'historique: Répertoire:\"{1}\", Pattern de recherche: \"{2}\"",
                                                                                        nombreDeJourHistorique, RepertoireDesLogs, filePattern));
                        }
                    }
                    catch
                    { 
                    }
                }
                else
                {
                    try
                    {
                        LogCore.Log.Error(MessageFormat.Create("Erreur lors de la purge des logs DEVELOPER (DEBUG), {0} jours d'historique: Répertoire:\"{1}\", Pattern de recherche: \"{2}\"",
                                                                                                nombreDeJourHistorique, 
                                                                                                RepertoireDesLogs, 
                                                                                                filePattern),
                                                                                                resultat.InnerException);
                    }
                    catch
                    {
                        // l'archivage des logs n'a pas fonctionné. On ne peut rien faire dans ce cas.
                        // Attention il ne faut jamais logger via LogManager ici,
                        // sinon un problème d'archivage pourrait se retrouver en boucle infinie !
                    }
                }
            }
        }

        public void Trace(MessageFormat messageAFormater,
                          Expression<Action> methode,
                          IModuleLog nomDuModule = null,
                          TypeErreur typeErreur = TypeErreur.Code,
                          string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Trace uses the same log4net Debug level as Debug, with a null user id, so the two
            // cannot be told apart by level.
            Log4NetLogCommon.PrepareAndAddLog(log4net.Core.Level.Debug, messageAFormater, null, null, methode, nomDuModule, typeErreur, codeErreur);
        }

        private void Configure(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess)
        {
            Log4NetCustomConfiguration.ConfigureDeveloperLog(repertoireDesLogs, nomDuFichier, creerUnLogAChaqueDemarrageDuProcess, this);
        }

    }
}
