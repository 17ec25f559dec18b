/*
 * Builds log4net appenders in code and attaches them to, or detaches them from, the root logger of
 * the default repository. It produces two rolling-file outputs: one that keeps only Debug events,
 * and one that keeps Info and above. Each file gets a semicolon-separated header and a matching
 * conversion pattern, both assembled from the constants below. The remote and SQL outputs reuse
 * the default header and pattern, and accept events from a caller-given minimum level up to
 * Emergency. The public property-name constants are the keys that Log4NetLogCommon stores on each
 * event and that the %property tokens read back.
 */
using CyteNor.Core.LogCore;
using CyteNor.Core.Logger.log4netConfig;
using CyteNor.Core.Logger.log4netConfig.ConcurrentLock;
using CyteNor.Core.Logger.log4netConfig.Layout;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Filter;
using log4net.Repository.Hierarchy;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace CyteNor.Core.Logger.log4netConfig
{
    /// <summary>
    /// Holds only static members, and the static constructor has run before any Configure or
    /// Unconfigure call reaches the repository.
    /// </summary>
    public class Log4NetCustomConfiguration
    {
        /// <summary>
        /// Seul le fichier debug changera à chaque instance.
        /// </summary>
        public const string DEFAULT_FILENAME_DEVELOPERLOG = "debug";

        /// <summary>
        /// Seul le fichier log changera à chaque instance.
        /// </summary>
        public const string DEFAULT_FILENAME_LOG = "log";

        /// <summary>
        /// Used twice: as the date part of the base file name given to the layout, and as the start
        /// of the rolling DatePattern. Changing it alters both the base file name and the rolled
        /// file names.
        /// </summary>
        public const string DEFAULT_LOGDATE_FORMAT = "yyyyMMdd";

        /// <summary>
        /// The title strings are the column names written in the header. Each title's position in
        /// GetHeaderDefault or GetHeaderDebug must match the position of its field in the
        /// corresponding conversion pattern, or the columns shift.
        /// </summary>
        private const string CUSTOM_PROPERTY_APPLICATION_USER_ID_TITLE = "Id Utilisateur de l'application";

        private const string CUSTOM_PROPERTY_CHAMPCUSTOM_TITLE = "Champ Custom";

        private const string CUSTOM_PROPERTY_CODE_ERREUR_TITLE = "Code d'erreur";

        private const string CUSTOM_PROPERTY_EXCEPTION_MESSAGE_TITLE = "Exception message";

        private const string CUSTOM_PROPERTY_MACHINENAME_TITRE = "Nom de la machine";

        private const string CUSTOM_PROPERTY_METHOD_DETAILS_TITLE = "Méthode qui a levé le log";

        private const string CUSTOM_PROPERTY_NOMDELAPPLICATION_TITLE = "Application";

        private const string CUSTOM_PROPERTY_NOMDUMODULE_TITRE = "Module";

        private const string CUSTOM_PROPERTY_TYPEERREUR_TITLE = "Type d'erreur";

        private const string CUSTOM_PROPERTY_UTILISATEUR_TITLE = "Utilisateur";

        /// <summary>
        /// GetRollingFileAppender assigns these names, giving the debug file appender and the main
        /// file appender distinct names on the root logger.
        /// </summary>
        private const string DEBUG_LOG_APPENDER_NAME = "DebugFile";

        /// <summary>
        /// This extension appears only in the base file name passed to CsvPatternLayout; the rolled
        /// file names come from DatePattern instead.
        /// </summary>
        private const string LOGFILE_EXTENSION = ".txt";

        private const string LOG_APPENDER_NAME = "File";

        /// <summary>
        /// The braces are doubled so that string.Format keeps one literal pair. For example,
        /// formatting with CodeErreur yields %newfield%property{CodeErreur}, which looks up the
        /// event property with that key.
        /// </summary>
        private const string LOG_FORMAT_CUSTOM_PROPERTY = "%newfield%property{{{0}}}";

        /// <summary>
        /// The default pattern writes the day and the time with milliseconds, while the debug
        /// pattern below writes only the time of day.
        /// </summary>
        private const string LOG_FORMAT_DATE = "%date{d/M/yyyy H:mm:ss.fff}";

        private const string LOG_FORMAT_DATE_DEBUG = "%date{HH:mm:ss:fff}";

        /// <summary>
        /// Closes each row in both conversion patterns; %newfield opens every field after the date.
        /// </summary>
        private const string LOG_FORMAT_ENDROW = "%endrow";

        private const string LOG_FORMAT_EXCEPTION = "%newfield%exception";

        private const string LOG_FORMAT_LEVEL = "%newfield%level";

        private const string LOG_FORMAT_LOGGER = "%newfield%logger";

        private const string LOG_FORMAT_MESSAGE = "%newfield%message";

        private const string PROPERTY_DATE_TITLE = "Date";

        private const string PROPERTY_EXCEPTION_TITLE = "Stack Debug";

        private const string PROPERTY_LEVEL_TITLE = "Niveau";

        private const string PROPERTY_LOGGER_TITLE = "Classe d'exécution";

        private const string PROPERTY_MESSAGE_TITLE = "Message";

        /// <summary>
        /// Joins the header titles. The data rows use %newfield tokens instead, so the header lines
        /// up with the rows only if the layout separates fields with this same character.
        /// </summary>
        private const string PROPERTY_TITLE_SEPARATOR = ";";

        /// <summary>
        /// Appended to DEFAULT_LOGDATE_FORMAT to form DatePattern; the backslash makes the g a
        /// literal character rather than a date format specifier.
        /// </summary>
        private const string ROLLING_FILE_DATE_PATTERN_EXTENSION = ".lo\\g";

        /// <summary>
        /// Applied only in per-start mode; log4net parses the unit suffix, so a file rolls on size
        /// only after it holds that much data.
        /// </summary>
        private const string ROLLING_FILE_MAX_SIZE_NO_LIMIT = "50GB";

        /// <summary>
        /// Keys set on each LoggingEvent by Log4NetLogCommon.AddLog and read by %property{...} in
        /// the patterns. Renaming a key on one side only means that column no longer finds its
        /// value.
        /// </summary>
        public const string CUSTOM_PROPERTY_APPLICATION_USER_ID = "ApplicationUserId";

        public const string CUSTOM_PROPERTY_CHAMPCUSTOM = "ChampCustom";

        public const string CUSTOM_PROPERTY_CODE_ERREUR = "CodeErreur";

        public const string CUSTOM_PROPERTY_EXCEPTION_MESSAGE = "ExceptionMessage";

        public const string CUSTOM_PROPERTY_MACHINENAME = "MachineName";

        public const string CUSTOM_PROPERTY_METHOD_DETAILS = "MethodDetail";

        public const string CUSTOM_PROPERTY_NOMDELAPPLICATION = "NomDeLApplication";

        public const string CUSTOM_PROPERTY_NOMDUMODULE = "NomDuModule";

        public const string CUSTOM_PROPERTY_TYPEERREUR = "TypeErreur";

        public const string CUSTOM_PROPERTY_UTILISATEUR = "Utilisateur";

        /// <summary>
        /// Runs once, before any static member of the class is used.
        /// </summary>
        static Log4NetCustomConfiguration()
        {
            // Pour eviter que Log4Net pète quand il s'initialise.
            log4net.Repository.Hierarchy.Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            // Marks the default repository as configured, so that log4net treats the appenders
            // added in code below as its configuration, with no configuration file loaded here.
            root.Repository.Configured = true;
        }

        /// <summary>
        /// Initialise la config du logger.
        /// </summary>
        /// <param name="repertoireDesLogs">Répertoire contenant les logs.</param>
        /// <param name="nomDuFichier">Nom du fichier à utiliser pour les logs debug (debug si null ou white space).</param>
        public static void ConfigureDeveloperLog(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess, IDeveloperLogCore loggerInstance)
        {
            // The appender goes on the root logger, so events from every logger in the hierarchy
            // reach it.
            log4net.Repository.Hierarchy.Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            // Each call adds a new appender instead of replacing the previous one, so calling
            // twice attaches two debug file appenders.
            root.AddAppender(GetDebugFileAppender(repertoireDesLogs, nomDuFichier, creerUnLogAChaqueDemarrageDuProcess, loggerInstance));
        }

        /// <summary>
        /// Initialise la config du logger.
        /// </summary>
        /// <param name="repertoireDesLogs">Répertoire contenant les logs.</param>
        /// <param name="nomDuFichier">Nom du fichier à utiliser pour les logs.</param>
        public static void ConfigureLog(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess, ILogCore loggerInstance)
        {
            // Same flow as ConfigureDeveloperLog for the Info-and-above file. Both may be attached
            // together because their level filters do not overlap.
            log4net.Repository.Hierarchy.Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            root.AddAppender(GetFileAppender(repertoireDesLogs, nomDuFichier, creerUnLogAChaqueDemarrageDuProcess, loggerInstance));
        }

        /// <summary>
        /// Ajoute un appender de <see cref="ClientToServerAppender"/>
        /// </summary>
        /// <param name="url">Url à appeler</param>
        /// <param name="licence">Licence de l'application.</param>
        /// <param name="version">Version de l'application.</param>
        /// <param name="levelMin">Niveau min à envoyer.</param>
        public static void ConfigureClientToServerLogForLog4net(string url, string licence, string version, Level levelMin)
        {
            // The remote appender's level range starts at levelMin, independently of the filters
            // on the file appenders.
            log4net.Repository.Hierarchy.Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            root.AddAppender(GetClientToServerAppender(url, licence, version, levelMin));
        }

        public static void UnconfigureClientToServerLogForLog4net()
        {
            log4net.Repository.Hierarchy.Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            // Removal is by name, so it finds the appender only when that appender's Name equals
            // the type name; otherwise nothing is removed.
            root.RemoveAppender(typeof(ClientToServerAppender).Name);
        }

        public static void ConfigureSQLLogForLog4net(string connectionString, string tableName, string version, Level levelMin)
        {
            log4net.Repository.Hierarchy.Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            // The appender is built and activated before validation, so the table check runs on a
            // fully set-up instance.
            SQLAppender appender = GetSQLAppender(connectionString, tableName, version, levelMin);
            string messageErreur = appender.GetTableValidationErrorMessage();
            // A blank message means the table passed validation; only then is the appender
            // attached.
            if (string.IsNullOrWhiteSpace(messageErreur))
            {
                root.AddAppender(appender);
            }
            else
            {
                // Any failure while writing the event log entry is swallowed, so this method never
                // throws from here; in this branch the SQL appender is simply not attached.
                try
                {
                    // The event source name is built from the ClientToServerAppender type name.
                    CyteNor.Core.LogCore.LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(ClientToServerAppender).Name), messageErreur, EventLogEntryType.Error);
                }
                catch
                {
                }
            }
        }

        public static void UnconfigureSQLLogForLog4net()
        {
            log4net.Repository.Hierarchy.Logger root = ((Hierarchy)log4net.LogManager.GetRepository()).Root;
            // Same name-based removal as UnconfigureClientToServerLogForLog4net, applied to the
            // SQL appender's type name.
            root.RemoveAppender(typeof(SQLAppender).Name);
        }

        /// <summary>
        /// Retourne un appender.
        /// </summary>
        /// <param name="repertoireDesLogs">Répertoire contenant les logs.</param>
        /// <param name="nomDuFichier">Nom du fichier à utiliser pour les logs debug.</param>
        /// <returns>l'appender.</returns>
        private static FileAppender GetDebugFileAppender(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess, IDeveloperLogCore loggerInstance)
        {
            // A null or blank name falls back to DEFAULT_FILENAME_DEVELOPERLOG. The base name is
            // stamped with DateTime.Now at configuration time and stays fixed for the life of the
            // appender.
            string nomDuFichierAUtiliser = string.IsNullOrWhiteSpace(nomDuFichier) ? Log4NetCustomConfiguration.DEFAULT_FILENAME_DEVELOPERLOG : nomDuFichier;
            // Nom du fihier de base utilisé.
            string nomDuFichierDeBase = string.Format("{0}_{1}{2}", nomDuFichierAUtiliser, DateTime.Now.ToString(Log4NetCustomConfiguration.DEFAULT_LOGDATE_FORMAT), Log4NetCustomConfiguration.LOGFILE_EXTENSION);
            // Example: "app" becomes the prefix "app_". Because StaticLogFileName is false,
            // log4net appends the DatePattern output after the underscore to form the active file
            // name.
            nomDuFichierAUtiliser = string.Format("{0}_", nomDuFichierAUtiliser);

            RollingFileAppender roller = GetRollingFileAppender(repertoireDesLogs, creerUnLogAChaqueDemarrageDuProcess, nomDuFichierAUtiliser, Log4NetCustomConfiguration.DEBUG_LOG_APPENDER_NAME);

            // The layout receives the full path built from the base name; that string does not
            // change when the rolling file later switches dates.
            CsvPatternLayout patternLayout = new CsvPatternLayout(Path.Combine(repertoireDesLogs, nomDuFichierDeBase))
                                                    {
                                                        Header = GetHeaderDebug(),
                                                        ConversionPattern = GetConversionPatternDebug()
                                                    };
            // ActivateOptions runs after Header and ConversionPattern are set, so the layout works
            // from the final values and is ready before the appender itself is activated below.
            patternLayout.ActivateOptions();
            roller.Layout = patternLayout;

            // LevelMatchFilter accepts Debug, because AcceptOnMatch defaults to true, and stays
            // neutral for every other level.
            LevelMatchFilter debugFilter = new LevelMatchFilter();
            debugFilter.LevelToMatch = Level.Debug;
            roller.AddFilter(debugFilter);

            // The DenyAllFilter must come after the match filter: it rejects the levels left
            // neutral, so this file only ever receives Debug events. Placed first, it would block
            // everything.
            roller.AddFilter(new DenyAllFilter());
            // The locking model must be set before ActivateOptions, which opens the file through
            // it.
            roller.LockingModel = new ConcurrentMinimalLock<IDeveloperLogCore>(loggerInstance);
            roller.ActivateOptions();

            return roller;
        }

        /// <summary>
        /// Retourne un appender.
        /// </summary>
        /// <param name="repertoireDesLogs">Répertoire contenant les logs.</param>
        /// <param name="nomDuFichier">Nom du fichier à utiliser pour les logs.</param>
        /// <returns>l'appender.</returns>
        private static FileAppender GetFileAppender(string repertoireDesLogs, string nomDuFichier, bool creerUnLogAChaqueDemarrageDuProcess, ILogCore loggerInstance)
        {
            // A null or blank name falls back to DEFAULT_FILENAME_LOG; the base name and the
            // prefix follow the same scheme as GetDebugFileAppender.
            string nomDuFichierAUtiliser = string.IsNullOrWhiteSpace(nomDuFichier) ? Log4NetCustomConfiguration.DEFAULT_FILENAME_LOG : nomDuFichier;
            // Nom du fihier de base utilisé.
            string nomDuFichierDeBase = string.Format("{0}_{1}{2}", nomDuFichierAUtiliser, DateTime.Now.ToString(Log4NetCustomConfiguration.DEFAULT_LOGDATE_FORMAT), Log4NetCustomConfiguration.LOGFILE_EXTENSION);
            nomDuFichierAUtiliser = string.Format("{0}_", nomDuFichierAUtiliser);
            
            // Uses the LOG_APPENDER_NAME name, so this appender and the debug one stay
            // distinguishable on the root logger.
            RollingFileAppender roller = GetRollingFileAppender(repertoireDesLogs, creerUnLogAChaqueDemarrageDuProcess, nomDuFichierAUtiliser, Log4NetCustomConfiguration.LOG_APPENDER_NAME);

            CsvPatternLayout patternLayout = new CsvPatternLayout(Path.Combine(repertoireDesLogs, nomDuFichierDeBase))
                                                    {
                                                        Header = GetHeaderDefault(),
                                                        ConversionPattern = GetConversionPatternDefault()
                                                    };
            patternLayout.ActivateOptions();
            roller.Layout = patternLayout;

            // Accepts Info and every level above it, so Debug entries go only to the developer
            // appender and never to this file.
            LevelRangeFilter filterDefault = new LevelRangeFilter();
            filterDefault.LevelMin = Level.Info;
            filterDefault.LevelMax = Level.Emergency;
            roller.AddFilter(filterDefault);

            // LevelRangeFilter denies levels outside Info..Emergency by itself; the DenyAllFilter
            // closes the chain in the same way as on the other appenders.
            roller.AddFilter(new DenyAllFilter());
            // Same locking model as the debug file, typed here on ILogCore.
            roller.LockingModel = new ConcurrentMinimalLock<ILogCore>(loggerInstance);
            roller.ActivateOptions();

            return roller;
        }

        /// <summary>
        /// Récupère l'appender rolling.
        /// </summary>
        /// <param name="repertoireDesLogs">Répertoire des logs.</param>
        /// <param name="creerUnLogAChaqueDemarrageDuProcess">Voir <see cref="ILogCore.CreateOneLogPerStartOfProcess"/>.</param>
        /// <param name="nomDuFichierAUtiliser">Nom du fichier de base.</param>
        /// <param name="nomAppender">Le nom de l'appender.</param>
        /// <returns>L'appender fraîchement créee.</returns>
        private static RollingFileAppender GetRollingFileAppender(string repertoireDesLogs, bool creerUnLogAChaqueDemarrageDuProcess, string nomDuFichierAUtiliser, string nomAppender)
        {
            // AppendToFile is false, so a new process does not continue writing into an existing
            // file of the same name. Composite style switches files when the DatePattern output
            // changes and also when the size limit is reached. The active name is File followed by
            // the date and the literal suffix, because StaticLogFileName is false.
            var roller = new RollingFileAppender()
                             {
                                 Name = nomAppender,
                                 Encoding = Encoding.UTF8,
                                 AppendToFile = false,
                                 File = Path.Combine(repertoireDesLogs, nomDuFichierAUtiliser),
                                 RollingStyle = RollingFileAppender.RollingMode.Composite,
                                 DatePattern = Log4NetCustomConfiguration.DEFAULT_LOGDATE_FORMAT + Log4NetCustomConfiguration.ROLLING_FILE_DATE_PATTERN_EXTENSION,
                                 StaticLogFileName = false,
                             };

            // On permet de créer un log par instance quand on le demande.
            if (creerUnLogAChaqueDemarrageDuProcess)
            {
                // log4net reads a negative MaxSizeRollBackups as no cap on the number of
                // size-rolled files kept. When the flag is false, log4net's own defaults for
                // backup count and maximum size remain in effect.
                roller.MaxSizeRollBackups = -1; // pas de backup
                roller.MaximumFileSize = Log4NetCustomConfiguration.ROLLING_FILE_MAX_SIZE_NO_LIMIT;
            }
            // The caller still sets the layout, filters and locking model, and calls
            // ActivateOptions, before the appender is used.
            return roller;
        }

        /// <summary>
        /// Retourne un appender.
        /// </summary>
        /// <param name="url">Url à appeler.</param>
        /// <param name="licence">Licence de l'application.</param>
        /// <param name="version">Version de l'application.</param>
        /// <param name="levelMin">Niveau min à envoyer.</param>
        /// <returns>l'appender.</returns>
        private static ClientToServerAppender GetClientToServerAppender(string url, string licence, string version, Level levelMin)
        {
            // Uses the default header and pattern, so the remote appender gets the same fifteen
            // fields as the main log file, Debug-only columns excluded.
            ClientToServerAppender clientToServerAppender = new ClientToServerAppender(url, licence, version);

            CsvPatternLayout patternLayout = new CsvPatternLayout(string.Empty)
                                             {
                                                 Header = GetHeaderDefault(),
                                                 ConversionPattern = GetConversionPatternDefault()
                                             };
            // The layout is activated before it is assigned and before the appender's own
            // ActivateOptions, the same order as for the file appenders.
            patternLayout.ActivateOptions();
            clientToServerAppender.Layout = patternLayout;

            LevelRangeFilter filterDefault = new LevelRangeFilter();
            // Only events between levelMin and Emergency are sent. If levelMin is above Emergency,
            // nothing passes the filter.
            filterDefault.LevelMin = levelMin;
            filterDefault.LevelMax = Level.Emergency;
            clientToServerAppender.AddFilter(filterDefault);

            clientToServerAppender.AddFilter(new DenyAllFilter());
            // The filters are added before activation.
            clientToServerAppender.ActivateOptions();

            return clientToServerAppender;
        }

        private static SQLAppender GetSQLAppender(string connectionString, string tableName, string version, Level levelMin)
        {
            // Shares the caller's levelMin scheme with the remote appender;
            // ConfigureSQLLogForLog4net validates the table before deciding whether to attach it.
            SQLAppender appender = new SQLAppender(connectionString, tableName, version);

            CsvPatternLayout patternLayout = new CsvPatternLayout(string.Empty)
            {
                Header = GetHeaderDefault(), 
                ConversionPattern = GetConversionPatternDefault()
            };
            patternLayout.ActivateOptions();

            appender.Layout = patternLayout;

            LevelRangeFilter filterDefault = new LevelRangeFilter();
            // The range runs from levelMin to Emergency. For example, a levelMin of Debug also
            // sends Debug events here, unlike the main file.
            filterDefault.LevelMin = levelMin;
            filterDefault.LevelMax = Level.Emergency;
            appender.AddFilter(filterDefault);

            appender.AddFilter(new DenyAllFilter());
            appender.ActivateOptions();

            return appender;
        }

        /// <summary>
        /// Retourne l'entête du fichier
        /// </summary>
        /// <returns>L'en-tête</returns>
        private static string GetHeaderDefault()
        {
            // Fifteen titles joined by ";" with no trailing separator, then a line break. The
            // order mirrors GetConversionPatternDefault field by field, from Date for %date
            // through to Champ Custom for the ChampCustom property.
            StringBuilder builder = new StringBuilder();
            builder.Append(Log4NetCustomConfiguration.PROPERTY_DATE_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.PROPERTY_LEVEL_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_CODE_ERREUR_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_TYPEERREUR_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDELAPPLICATION_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDUMODULE_TITRE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_APPLICATION_USER_ID_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_MACHINENAME_TITRE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_UTILISATEUR_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.PROPERTY_MESSAGE_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.PROPERTY_LOGGER_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_METHOD_DETAILS_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_EXCEPTION_MESSAGE_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.PROPERTY_EXCEPTION_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_CHAMPCUSTOM_TITLE)
                .AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Retourne l'entête du fichier
        /// </summary>
        /// <returns>L'en-tête</returns>
        private static string GetHeaderDebug()
        {
            // Thirteen titles: the default header without the exception-message and stack columns,
            // matching GetConversionPatternDebug, which omits those two fields.
            StringBuilder builder = new StringBuilder();
            builder.Append(Log4NetCustomConfiguration.PROPERTY_DATE_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.PROPERTY_LEVEL_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_CODE_ERREUR_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_TYPEERREUR_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDELAPPLICATION_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDUMODULE_TITRE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_APPLICATION_USER_ID_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_MACHINENAME_TITRE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_UTILISATEUR_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.PROPERTY_MESSAGE_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.PROPERTY_LOGGER_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_METHOD_DETAILS_TITLE).Append(Log4NetCustomConfiguration.PROPERTY_TITLE_SEPARATOR)
                .Append(Log4NetCustomConfiguration.CUSTOM_PROPERTY_CHAMPCUSTOM_TITLE)
                .AppendLine();

            return builder.ToString();
        }

        /// <summary>
        /// Retourne le patron de conversion
        /// </summary>
        /// <returns>Le patron de conversion</returns>
        private static string GetConversionPatternDefault()
        {
            // The date comes first with no %newfield before it; every later token opens a new
            // field, and %endrow closes the row. A field added here needs a title at the same
            // position in GetHeaderDefault.
            StringBuilder builder = new StringBuilder();
            builder.Append(Log4NetCustomConfiguration.LOG_FORMAT_DATE)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_LEVEL)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_CODE_ERREUR)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_TYPEERREUR)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDELAPPLICATION)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDUMODULE)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_APPLICATION_USER_ID)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_MACHINENAME)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_UTILISATEUR)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_MESSAGE)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_LOGGER)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_METHOD_DETAILS)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_EXCEPTION_MESSAGE)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_EXCEPTION)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_CHAMPCUSTOM)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_ENDROW);

            return builder.ToString();
        }

        /// <summary>
        /// Retourne le patron de conversion
        /// </summary>
        /// <returns>Le patron de conversion</returns>
        private static string GetConversionPatternDebug()
        {
            StringBuilder builder = new StringBuilder();
            // Same field order as the default pattern, minus the exception-message property and
            // %exception, and with the time-only date format.
            builder.Append(Log4NetCustomConfiguration.LOG_FORMAT_DATE_DEBUG)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_LEVEL)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_CODE_ERREUR)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_TYPEERREUR)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDELAPPLICATION)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_NOMDUMODULE)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_APPLICATION_USER_ID)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_MACHINENAME)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_UTILISATEUR)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_MESSAGE)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_LOGGER)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_METHOD_DETAILS)
                .AppendFormat(Log4NetCustomConfiguration.LOG_FORMAT_CUSTOM_PROPERTY, Log4NetCustomConfiguration.CUSTOM_PROPERTY_CHAMPCUSTOM)
                .Append(Log4NetCustomConfiguration.LOG_FORMAT_ENDROW);

            return builder.ToString();
        }
    }
}
