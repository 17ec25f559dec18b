namespace CyteNor.Core.Logger.log4netConfig
{
    using System;
    using System.Diagnostics;
    using System.Linq.Expressions;
    
    using CyteNor.Core.Helpers;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.StringTools;
    using CyteNor.Core.Logger;
    using CyteNor.Core.Logger.log4netConfig.Archivage;
    using System.IO;

    /// <summary>
    /// Classe permettant d'enregistrer les logs (Erreurs, Information) dans un fichier log d'un répertoire donné en paramètre .
    /// </summary>
    public class Log4NetLogManager : ILogCore, ICommonLog, IPurgeable
    {
        #region Membres et Propriétés

        #region NomDuFichier 
        /// <summary>
        /// Gets ou sets the nom du fichier.
        /// </summary>
        /// <value>The nom du fichier.</value>
        public string NomDuFichier
        {
            get { return _nomDuFichier; }
            // A null, empty or whitespace name is replaced by "log", so the getter never returns
            // blank once set; the purge pattern is built from this value.
            set { _nomDuFichier = value; if (string.IsNullOrWhiteSpace(_nomDuFichier)) {_nomDuFichier = Log4NetCustomConfiguration.DEFAULT_FILENAME_LOG; }}
        }

        private string _nomDuFichier;
        #endregion

        #region RepertoireDesLogs 
        /// <summary>
        /// Left null when the constructor receives a blank directory, which makes
        /// PurgeFichiersDeLogs do nothing.
        /// </summary>
        public string RepertoireDesLogs
        {
            get;
            set;
        }
        #endregion
        #endregion

        #region Constructeur

        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetLogManager"/> class.
        /// </summary>
        /// <param name="repertoireDesLogs">Chemin complet du répertoire de logs.</param>
        public Log4NetLogManager(string repertoireDesLogs, string nomDuFichier)
            : this(repertoireDesLogs, nomDuFichier, false)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Log4NetLogManager"/> class.
        /// </summary>
        /// <param name="repertoireDesLogs">Chemin complet du répertoire de logs.</param>
        /// <param name="creerUnLogAChaqueDemarrageDuProcess">True si l'on veut que chaque chaque instance de processus crée un nouveau fichier de log.</param>
        public Log4NetLogManager(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess)
        {
            // A blank directory skips both directory creation and Configure, so no log4net
            // configuration is applied by this instance; only an event log entry records it.
            if (!string.IsNullOrWhiteSpace(repertoireDesLogs))
            {
                // Créér le répertoire contenant les fichiers de log si celui-ci n'existe pas déjà
                if (!Directory.Exists(repertoireDesLogs))
                {
                    // A failure to create the directory is reported to the event log and not
                    // rethrown, so configuration still goes ahead with a directory that may not
                    // exist.
                    try
                    {
                        Directory.CreateDirectory(repertoireDesLogs);
                    }
                    catch
                    {
                        LogManager.EventLogWriteEntry(
                             "CyteNor.Core.Logger.Log4NetLogManager",
                             string.Format("Le répertoire {0} n'existe pas ou n'est pas accessible", repertoireDesLogs),
                             EventLogEntryType.Error);
                    }
                }
        
                // The properties are set before Configure is called, so they are already filled
                // when this instance is passed into the configuration.
                RepertoireDesLogs = repertoireDesLogs;
                // The raw nomDuFichier is passed to Configure below, not the "log" fallback
                // applied by this setter.
                NomDuFichier = nomDuFichier;
                this.Configure(repertoireDesLogs, nomDuFichier, creerUnLogAChaqueDemarrageDuProcess);
            }
            else
            {
                LogManager.EventLogWriteEntry(
                    "CyteNor.Core.Logger.Log4NetLogManager",
                   string.Format("ctor.Log4NetLogManager: Le paramètre repertoireDesLogs ne peut être null ou vide. (repertoireDesLogs='{0}', nomDuFichier='{1}')",
                                    repertoireDesLogs,
                                    nomDuFichier), 
                   EventLogEntryType.Error);
            }
        }

        #endregion

        #region Méthodes Publiques d'enregistrement de logs
        /// <summary>
        /// Enregistre un log de type warning (avertissement).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué la levée du warning.</param>
        /// <param name="methode">Méthode en cours d'exécution au moment de la levée du warning.</param>
        /// <param name="messageAFormater"> Message formaté expliquant le warning  du warning.</param>
        public void Warn(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Every Warn overload ends here; the shorter ones pass null for the user id, exception
            // or method expression.
            Log4NetLogCommon.PrepareAndAddLog(
                log4net.Core.Level.Warn,
                messageAFormater,
                applicationUserId,
                exception,
                methode,
                nomDuModule,
                typeErreur,
                codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type warning (avertissement).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué la levée du warning.</param>
        /// <param name="methode">Méthode en cours d'exécution au moment de la levée du warning.</param>
        /// <param name="messageAFormater"> Message formaté expliquant le warning  du warning.</param>
        public void Warn(MessageFormat messageAFormater, Exception exception, Expression<Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Passes a null applicationUserId, so the entry carries no user.
            this.Warn(messageAFormater, null, exception, methode, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type warning (avertissement).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué la levée du warning.</param>
        /// <param name="messageAFormater"> Message formaté expliquant le warning  du warning.</param>
        public void Warn(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Warn(messageAFormater, applicationUserId, exception, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type warning (avertissement).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué la levée du warning.</param>
        /// <param name="messageAFormater"> Message formaté expliquant le warning  du warning.</param>
        public void Warn(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Warn(messageAFormater, null, exception, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type warning (avertissement).
        /// </summary>
        /// <param name="messageAFormater"> Message formaté expliquant le warning  du warning.</param>
        public void Warn(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Message-only form: user id, exception and method expression are all null.
            this.Warn(messageAFormater, null, null, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type error (erreur).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué l'erreur.</param>
        /// <param name="methode">Méthode en cours d'exécution au moment de l'erreur.</param>
        /// <param name="messageAFormater"> Message formaté expliquant l'erreur.</param>
        public void Error(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Every Error overload ends here with log4net's Error level.
            Log4NetLogCommon.PrepareAndAddLog(
                log4net.Core.Level.Error,
                messageAFormater,
                applicationUserId,
                exception,
                methode,
                nomDuModule, typeErreur,
                codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type error (erreur).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué l'erreur.</param>
        /// <param name="methode">Méthode en cours d'exécution au moment de l'erreur.</param>
        /// <param name="messageAFormater"> Message formaté expliquant l'erreur.</param>
        public void Error(MessageFormat messageAFormater, Exception exception, Expression<Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Error(messageAFormater, null, exception, methode, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type error (erreur).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué l'erreur.</param>
        /// <param name="messageAFormater"> Message formaté expliquant l'erreur.</param>
        public void Error(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Error(messageAFormater, applicationUserId, exception, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type error (erreur).
        /// </summary>
        /// <param name="exception">Exception qui a provoqué l'erreur.</param>
        /// <param name="messageAFormater"> Message formaté expliquant l'erreur.</param>
        public void Error(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Error(messageAFormater, null, exception, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type error (erreur).
        /// </summary>
        /// <param name="messageAFormater"> Message formaté expliquant l'erreur.</param>
        public void Error(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Error(messageAFormater, null, null, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type critical (critique).
        /// </summary>
        /// <param name="exception">Exception critique.</param>
        /// <param name="methode">Méthode en cours d'exécution au moment de l'erreur critique.</param>
        /// <param name="messageAFormater"> Message formaté.</param>
        public void Critical(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Every Critical overload ends here with log4net's Critical level.
            Log4NetLogCommon.PrepareAndAddLog(
               log4net.Core.Level.Critical,
               messageAFormater,
               applicationUserId,
               exception,
               methode,
               nomDuModule,
               typeErreur,
               codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type critical (critique).
        /// </summary>
        /// <param name="exception">Exception critique.</param>
        /// <param name="methode">Méthode en cours d'exécution au moment de l'erreur critique.</param>
        /// <param name="messageAFormater"> Message formaté.</param>
        public void Critical(MessageFormat messageAFormater, Exception exception, Expression<Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Critical(messageAFormater, null, exception, methode, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type critical (critique).
        /// </summary>
        /// <param name="exception">Exception critique.</param>
        /// <param name="messageAFormater"> Message formaté.</param>
        public void Critical(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Critical(messageAFormater, applicationUserId, exception, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type critical (critique).
        /// </summary>
        /// <param name="exception">Exception critique.</param>
        /// <param name="messageAFormater"> Message formaté.</param>
        public void Critical(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Critical(messageAFormater, null, exception, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type critical (critique).
        /// </summary>
        /// <param name="messageAFormater"> Message formaté.</param>
        public void Critical(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Critical(messageAFormater, null, null, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type information.
        /// </summary>
        /// <param name="messageAFormater"> Information sur l'exécution du programme.</param>
        public void Info(MessageFormat messageAFormater, string applicationUserId, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            // Info entries never carry an exception or a method expression.
            Log4NetLogCommon.PrepareAndAddLog(log4net.Core.Level.Info, messageAFormater, applicationUserId, null, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Enregistre un log de type information.
        /// </summary>
        /// <param name="messageAFormater"> Information sur l'exécution du programme.</param>
        public void Info(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
        {
            this.Info(messageAFormater, null, nomDuModule, typeErreur, codeErreur);
        }

        /// <summary>
        /// Moves log files older than nombreDeJourHistorique days into a "backup" subfolder of the
        /// log directory, then logs the outcome through this same manager.
        /// </summary>
        public void PurgeFichiersDeLogs( int nombreDeJourHistorique)
        {
            // Does nothing when the directory was never set, which happens when the constructor
            // got a blank path.
            if (!string.IsNullOrWhiteSpace(this.RepertoireDesLogs) && !string.IsNullOrWhiteSpace(this.NomDuFichier))
            {
                // Example: with NomDuFichier "app" the pattern is "app*.log.???", which matches
                // "app.log.001" but not the current "app.log".
                var patternLogsAPurger = $"{this.NomDuFichier}*.log.???";
                var resultatPurge = ArchivageDesLogs.Archivage(this.RepertoireDesLogs, patternLogsAPurger, "backupLog", Path.Combine(this.RepertoireDesLogs, "backup"), nombreDeJourHistorique, true);
                if (resultatPurge.IsValid)
                {
                    // Logging the result must never make the purge throw, so any failure here is
                    // dropped.
                    try
                    {
                        // An Info entry is written only when Valeur is true; a valid result with a
                        // false Valeur logs nothing.
                        if (resultatPurge.Valeur)
                            this.Info(MessageFormat.Create("Purge des logs, {0} jours d'historique: Répertoire:\"{1}\", Pattern de recherche: \"{2}\"", nombreDeJourHistorique, this.RepertoireDesLogs, patternLogsAPurger));
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        // The inner exception from the archiving result is attached to the error
                        // entry.
                        this.Error(MessageFormat.Create("Erreur lors de la purge des logs, {0} jours d'historique: Répertoire:\"{1}\", Pattern de recherche: \"{2}\"", nombreDeJourHistorique, this.RepertoireDesLogs, patternLogsAPurger), resultatPurge.InnerException);
                    }
                    catch
                    {
                    }
                }
            }
        }
        
        #endregion

        #region Méthodes Privées

        /// <summary>
        /// Configure log4net pour le répertoire et le fichier de logs donnés.
        /// </summary>
        private void Configure(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess)
        {
            // Passes this instance on, so the configuration can refer back to the manager that
            // owns it.
            Log4NetCustomConfiguration.ConfigureLog(repertoireDesLogs, nomDuFichier, creerUnLogAChaqueDemarrageDuProcess, this);
        }
        #endregion
    }
}
