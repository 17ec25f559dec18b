/*
 * Central static entry point for logging setup: a lazily created singleton holds the application
 * name, compiled delegates that supply a user id and a custom field, and per-type IModuleLog
 * overrides. ConfigureLog and ConfigureDeveloperLog install the custom managers on Log and
 * DeveloperLog and then start, at most once, a watchdog thread tied to the thread that made the
 * first configure call. The watchdog starts a purge thread, which purges each manager that
 * implements IPurgeable and then blocks on a shared AutoResetEvent; the watchdog signals that
 * event every 43200 one-second ticks. Closing a logger whose close event has subscribers sets
 * ShouldQuit and signals the event so the purge thread exits; the watchdog does the same, then
 * joins the purge thread, once the parent thread has stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using CyteNor.Core.Helpers;
using CyteNor.Core.SystemTools;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.LogCore
{
    /// <summary>
    ///     Point d'entrée principal pour les opérations d'écriture de log.
    /// </summary>
    public class LogManager
    {

        /// <summary>
        ///     Événement déclenché lorsque le logger de debug est fermé.
        /// </summary>
        internal static event EventHandler<EventArgs> CloseDeveloperLogEvent;
        /// <summary>
        ///     Événement déclenché lorsque le logger est fermé.
        /// </summary>
        internal static event EventHandler<EventArgs> CloseEvent;

        /// <summary>
        /// Age threshold passed unchanged to every PurgeFichiersDeLogs call made by the purge loop;
        /// its unit is whatever that method defines.
        /// </summary>
        internal const int ANCIENNETE_LOG_POUR_PURGE_PAR_DEFAUT = 150;
        public const string CODE_ERREUR_PAR_DEFAUT = "0";

        private const string MESSAGE_EVENTLOG_FERMETURE_LOGGER_DEBUG = "Le logger de debug a été fermé";
        private const string MESSAGE_EVENTLOG_FERMETURE_LOGGER_NORMAL = "Le logger a été fermé";
        private const string MESSAGE_LOG_FERMETURE_LOGGER_DEBUG = "CloseLogger: Fermeture du logger de debug";
        private const string MESSAGE_LOG_FERMETURE_LOGGER_NORMAL = "CloseLogger: Fermeture du logger";
        private const string NOM_THREAD_PURGE_LOGS = @"PurgeLog";
        private const string NOM_THREAD_WATCHDOG = @"WatchDog";
        /// <summary>
        /// Watchdog ticks between two timed purge signals; each tick sleeps 1000 ms, so 43200 ticks
        /// are 12 × 3600 s, about twelve hours plus loop overhead.
        /// </summary>
        private const int MAX_SECONDS_FOR_PURGE = 43200;
        /// <summary>
        /// Milliseconds the watchdog waits in Join for the purge thread to finish after asking it
        /// to stop, before writing a warning and aborting it.
        /// </summary>
        private const int WAIT_FOR_CANCELLATION = 3000;
        /// <summary>
        /// Wake-up signal for the purge thread: each Set releases one WaitOne and resets itself,
        /// and a Set that arrives while a purge is running stays pending, so the next WaitOne
        /// returns at once.
        /// </summary>
        private static readonly AutoResetEvent _doWorkPurgeLog = new AutoResetEvent(false);
        private static readonly object _syncPropertyRoot = new object();
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Volatile so the unlocked first check in Instance sees an instance fully published by the
        /// thread that created it under the lock.
        /// </summary>
        private static volatile LogManager _localInstance;
        /// <summary>
        /// Thread that made the first configure call; once it reaches Stopped the watchdog stops
        /// purging, so configuring from a short-lived worker thread ends purging when that worker
        /// ends.
        /// </summary>
        private static Thread _parentThread;
        private static bool _purgeAlreadyLaunched;
        private static Thread _purgeLogThread;
        private static Thread _watchDog;
        private static volatile bool _watchDogAlreadyLaunched;
        private readonly Dictionary<Type, IModuleLog> _modulesLogsDictionary = new Dictionary<Type, IModuleLog>();
        private Func<string> _retrieveApplicationUtilisateurId;
        private Func<string> _retrieveChampCustom;

        #region SINGLETON STUFF
        private LogManager()
        {
            // Ne peut pas être instancié nativement (singleton)
        }
        private static LogManager Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking _syncRoot on every access,
                // the inner test under the lock keeps two racing threads from each creating an
                // instance.
                if (_localInstance == null)
                    lock (_syncRoot)
                        if (_localInstance == null)
                            _localInstance = new LogManager();
                return _localInstance;
            }
        }

        #endregion

        #region PROPERTIES

        internal static Expression<Func<string>> ApplicationUtilisateurIdDelegate
        {
            set
            {
                // Only the first non-null expression is kept; once the compiled delegate exists
                // later assignments are ignored, while a null value leaves the field null so a
                // later non-null value is still accepted.
                if (Instance._retrieveApplicationUtilisateurId == null)
                    lock (_syncPropertyRoot)
                        if (Instance._retrieveApplicationUtilisateurId == null)
                        {
                            Instance.InternalApplicationUtilisateurIdDelegate = value;
                        }
            }
        }


        internal static Expression<Func<string>> ChampCustomDelegate
        {
            set
            {
                // Same first-wins rule as ApplicationUtilisateurIdDelegate, applied to the
                // custom-field delegate.
                if (Instance._retrieveChampCustom== null)
                    lock (_syncPropertyRoot)
                        if (Instance._retrieveChampCustom == null)
                        {
                            Instance.InternalChampCustomDelegate = value;
                        }
            }
        }

        private static bool ShouldQuit { get; set; }

        private Expression<Func<string>> InternalApplicationUtilisateurIdDelegate
        {
            set
            {
                if (value != null)
                {
                    // Compiled once here so each later lookup invokes a ready delegate instead of
                    // rebuilding the expression tree.
                    _retrieveApplicationUtilisateurId = value.Compile();
                }
            }
        }

        private Expression<Func<string>> InternalChampCustomDelegate
        {
            set
            {
                if (value != null)
                {
                    _retrieveChampCustom = value.Compile();
                }
            }
        }

        private string NomDeLApplication { get; set; }

        #endregion

        /// <summary>
        /// Returns an empty string when no delegate is set or it returns null, otherwise the
        /// result's ToString(); if invoking or converting throws, the caught exception's message is
        /// returned as the id, so a failing delegate does not propagate out of the caller.
        /// </summary>
        private string InternalGetApplicationUserId()
        {
            string appId = string.Empty;

            if (_retrieveApplicationUtilisateurId != null)
            {
                try
                {
                    var appIdObj = _retrieveApplicationUtilisateurId.DynamicInvoke();
                    if (appIdObj != null)
                        appId = appIdObj.ToString();
                }
                catch (Exception e)
                {
                    // La croix et la banniere pour le dude qui lève une exception ici
                    appId = e.Message;
                }
            }

            return appId;
        }

        /// <summary>
        /// Same rules as InternalGetApplicationUserId, applied to the custom-field delegate.
        /// </summary>
        private string InternalGetChampCustom()
        {
            string champCustom = string.Empty;

            if (_retrieveChampCustom != null)
            {
                try
                {
                    var champCustomObj = _retrieveChampCustom.DynamicInvoke();
                    if (champCustomObj != null)
                        champCustom = champCustomObj.ToString();
                }
                catch (Exception e)
                {
                    // La croix et la banniere pour le dude qui lève une exception ici
                    champCustom = e.Message;
                }
            }

            return champCustom;
        }

        /// <summary>
        /// Activation serveur de log dévelopeur
        /// </summary>
        public static void ActiverDeveloperLog()
        {
            DeveloperLog.Activer();
        }

        /// <summary>
        /// Fermeture du logger normal et de debug
        /// </summary>
        public static void CloseAllLogger()
        {
            // The normal logger is closed first, so its closing message and close event come
            // before those of the developer logger.
            CloseLogger();
            CloseDeveloperLogger();
        }

        /// <summary>
        /// Fermeture du logger de developpement
        /// </summary>
        public static void CloseDeveloperLogger()
        {
            try
            {
                DeveloperLog.Debug(MessageFormat.Create(MESSAGE_LOG_FERMETURE_LOGGER_DEBUG), (IModuleLog)null);
                DeveloperLog.CloseLogger();
                OnCloseDeveloperLog();
            }
            catch
            {
                // Reached only when one of the steps above throws; the exception is dropped and an
                // informational Windows event log entry, with this namespace as source, records
                // the close instead.
                EventLogWriteEntry(typeof(LogManager).Namespace, MESSAGE_EVENTLOG_FERMETURE_LOGGER_DEBUG, EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Fermeture du logger de production
        /// </summary>
        public static void CloseLogger()
        {
            try
            {
                Log.Info(MessageFormat.Create(MESSAGE_LOG_FERMETURE_LOGGER_NORMAL), (IModuleLog)null);
                Log.CloseLogger();
                OnClose();
            }
            catch
            {
                // Same fallback as CloseDeveloperLogger, for the normal logger.
                EventLogWriteEntry(typeof(LogManager).Namespace, MESSAGE_EVENTLOG_FERMETURE_LOGGER_NORMAL, EventLogEntryType.Information);
            }
        }

        /// <summary>
        /// Désactivation serveur de log dévelopeur
        /// </summary>
        public static void DesactiverDeveloperLog()
        {
            DeveloperLog.Desactiver();
        }

        public static void EventLogWriteEntry(string source, string message, EventLogEntryType type)
        {
            try
            {
                // Any failure writing to the event log, such as a source that cannot be
                // registered, is swallowed so the close fallbacks above cannot throw.
                EventLog.WriteEntry(source, message, type);
            }
            catch
            {
                //Rien à faire
            }
        }


        /// <summary>
        /// Accès au statut du log debug
        /// </summary>
        public static bool IsActiveDeveloperLog()
        {
            return DeveloperLog.IsActif();
        }

        internal static void ConfigureDeveloperLog(IDeveloperLogCore customLogManager)
        {
            Check.MethodParameter.NonNull(() => customLogManager);

            DeveloperLog.SetCustomLogManager(customLogManager);

            // Repeated configuration does not start a second watchdog; LaunchePurgeThread returns
            // as soon as its flag is set.
            LaunchePurgeThread();
        }

        internal static void ConfigureLog(ILogCore customLogManager, string nomDeLApplication)
        {
            Check.MethodParameter.NonNull(() => customLogManager);

            Instance.NomDeLApplication = nomDeLApplication;
            Log.SetCustomLogManager(customLogManager);
            LaunchePurgeThread();
        }

        /// <summary>
        /// Permet d'utiliser un autre IModuleLog pour un type donné
        /// </summary>
        /// <param name="type"></param>
        /// <param name="moduleLog"></param>
        internal static void ConfigureModuleLogForType(Type type, IModuleLog moduleLog)
        {
            // Duplicate registrations are ignored, so the first IModuleLog given for a type stays
            // in force.
            if (!Instance._modulesLogsDictionary.ContainsKey(type))
            {
                Instance._modulesLogsDictionary.Add(type, moduleLog);
            }
        }

        internal static string GetApplicationUserId()
        {
            return Instance.InternalGetApplicationUserId();
        }

        internal static string GetChampCustom()
        {
            return Instance.InternalGetChampCustom();
        }

        internal static IModuleLog GetModuleLogForType(Type type)
        {
            // Returns null for a type that has no override.
            return !Instance._modulesLogsDictionary.ContainsKey(type) ? null : Instance._modulesLogsDictionary[type];
        }


        internal static string GetNomDeLApplication()
        {
            return Instance.NomDeLApplication;
        }

        internal static void LaunchePurgeThread()
        {
            // Same double-checked pattern as Instance: the volatile flag is read without the lock,
            // then checked again under _syncRoot, so only one watchdog is started.
            if (_watchDogAlreadyLaunched) return;

            lock (_syncRoot)
            {
                if (_watchDogAlreadyLaunched) return;
                // Captured so the watchdog can tell when the configuring thread has ended.
                _parentThread = Thread.CurrentThread;
                _watchDog = new Thread(WatchDog)
                {
                    Name = NOM_THREAD_WATCHDOG
                };
                _watchDog.Start();
                // Start and the flag both happen under the lock, so a racing caller blocks on
                // _syncRoot and then sees the flag set.
                _watchDogAlreadyLaunched = true;
            }
        }

        /// <summary>
        /// Nothing happens when the event has no subscribers; ShouldQuit then stays false and the
        /// purge thread keeps running until the watchdog stops it.
        /// </summary>
        private static void OnClose()
        {
            // le !=null est la meilleure technique dispo pour empecher les threads de faire dysfonctionner las fermeture (avant il y avait un crash)
            if (CloseEvent != null)
            {
                CloseEvent(null, null);

                // should quit s'assure qu'on quitte le thread de purge (cf PurgeLog ci-dessous)
                ShouldQuit = true;
                // ShouldQuit is set before Set so the purge thread, once woken, sees it at the top
                // of its loop and returns without purging again.
                _doWorkPurgeLog.Set();

            }
        }

        /// <summary>
        /// Same as OnClose for the developer logger; because ShouldQuit is shared, either close
        /// path stops purging for both managers.
        /// </summary>
        private static void OnCloseDeveloperLog()
        {
            // le !=null est la meilleure technique dispo pour empecher les threads de faire dysfonctionner las fermeture (avant il y avait un crash)
            if (CloseDeveloperLogEvent != null)
            {
                CloseDeveloperLogEvent(null, null);

                // should quit s'assure qu'on quitte le thread de purge (cf PurgeLog ci-dessous)
                ShouldQuit = true;
                _doWorkPurgeLog.Set();
            }
        }

        /// <summary>
        /// Runs on the purge thread: purges once at start-up, then once per wake-up of
        /// _doWorkPurgeLog, and leaves only through ShouldQuit; managers that don't implement
        /// IPurgeable are skipped.
        /// </summary>
        private static void PurgeLog(object state)
        {
            while (true)
            {
                if (ShouldQuit) return;

                if (Log._customLogManager is IPurgeable) ((IPurgeable)Log._customLogManager).PurgeFichiersDeLogs(ANCIENNETE_LOG_POUR_PURGE_PAR_DEFAUT);


                if (DeveloperLog._customLogManager is IPurgeable) ((IPurgeable)DeveloperLog._customLogManager).PurgeFichiersDeLogs(ANCIENNETE_LOG_POUR_PURGE_PAR_DEFAUT);


                _doWorkPurgeLog.WaitOne();
            }
        }

        /// <summary>
        /// Runs on the watchdog thread, one tick per second: starts the purge thread on the first
        /// tick, signals a purge every MAX_SECONDS_FOR_PURGE ticks, and stops the purge thread once
        /// the parent thread has stopped.
        /// </summary>
        private static void WatchDog(object state)
        {
            // Not reset on the first tick, so the first timed signal comes 43200 ticks after the
            // watchdog starts, on top of the purge done when the purge thread starts.
            var seconds = 0;
            while (true)
            {
                if (!_purgeAlreadyLaunched)
                {
                    _purgeLogThread = new Thread(PurgeLog)
                    {
                        Name = NOM_THREAD_PURGE_LOGS
                    };
                    _purgeLogThread.Start(_doWorkPurgeLog);
                    _purgeAlreadyLaunched = true;

                }
                else if (seconds >= MAX_SECONDS_FOR_PURGE)
                {
                    // With seconds counting from 0, this fires on the tick where seconds reaches
                    // 43200, wakes the purge thread, and restarts the count at 0.
                    if (_doWorkPurgeLog != null)
                        _doWorkPurgeLog.Set();

                    seconds = 0;
                }


                // HasFlag is used because ThreadState is a bit field that can combine Stopped with
                // other bits.
                if (_parentThread.ThreadState.HasFlag(System.Threading.ThreadState.Stopped))
                {
                    ShouldQuit = true;
                    if (_doWorkPurgeLog != null)
                        _doWorkPurgeLog.Set();

                    // The purge thread may be mid-purge and reach the ShouldQuit check only
                    // afterwards, so Join allows it WAIT_FOR_CANCELLATION ms to leave its loop.
                    if (_purgeLogThread != null && !_purgeLogThread.Join(WAIT_FOR_CANCELLATION))
                    {
                        // On timeout a warning is written with the class name as source before the
                        // thread is aborted.
                        EventLogWriteEntry(typeof(LogManager).Name, "Timeout lors de l'arrêt du thread de purge à la fermeture du logger", EventLogEntryType.Warning);
                        _purgeLogThread.Abort();
                    }

                    // _watchDogAlreadyLaunched is never cleared, so later configure calls do not
                    // start a new watchdog after this one ends.
                    return;
                }

                seconds++;
                Thread.Sleep(1000);
            }
        }
    }
}
