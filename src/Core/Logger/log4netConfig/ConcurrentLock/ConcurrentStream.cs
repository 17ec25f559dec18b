/*
 * Routes log4net output for one kind of log to a file through a single background task. Write only
 * queues the bytes and signals, and the task started by the constructor opens the file in append
 * mode, writes each queued entry and removes it only after writing it. If the file already has
 * content on the first pass, the first entry is dropped and the first line of the next entry is
 * cut, so an appended file keeps one header. IOExceptions are retried after random sleeps, and
 * past a limit the queue is dropped. A close event, or a new file requested through GetInstance,
 * cancels the task, which then writes what remains to the file or, if that fails, to the event
 * log.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CyteNor.Core.LogCore;
using CyteNor.Core.Logger.log4netConfig;

namespace CyteNor.Core.Logger.log4netConfig.ConcurrentLock
{
    /// <summary>
    /// Static fields exist once per closed generic type, so there is one shared stream for each T.
    /// T picks the LogManager close event that stops the writer and names the event log source, for
    /// example CyteNor.Core.Logger.ILogCore when T is ILogCore.
    /// </summary>
    public class ConcurrentStream<T> : Stream where T : ICommonLog
    {
        /// <summary>
        /// Shared instance for this T. Only GetInstance replaces it, and only when isNewFile is
        /// true.
        /// </summary>
        private static ConcurrentStream<T> _instance;
        private static object _getInstanceLockObject = new object();
        /// <summary>
        /// Milliseconds Stop waits for the writer task after cancelling it.
        /// </summary>
        private const int WAIT_FOR_CANCELLATION = 3000;
        /// <summary>
        /// Upper bound, in milliseconds, of the random sleep after each ordinary IOException.
        /// </summary>
        private const int WAIT_AFTER_IO_ERROR = 1000;
        /// <summary>
        /// Upper bound, in milliseconds, of the random sleep taken when RETRY_LIMIT is exceeded.
        /// </summary>
        private const int WAIT_AFTER_RETRY_LIMIT = 20000;
        /// <summary>
        /// The 101st consecutive IOException resets the short-sleep counter and counts as one retry
        /// cycle.
        /// </summary>
        private const int RETRY_LIMIT = 100;
        /// <summary>
        /// After 5 retry cycles, which is 505 consecutive failures, the next IOException drops the
        /// queued entries.
        /// </summary>
        private const int MAX_RETRY_RETRY_LIMIT = 5;
        /// <summary>
        /// Caps one pass per file opening. Because the test is &lt;=, a pass can write up to 100001
        /// entries before the file is closed and reopened.
        /// </summary>
        private const int MAX_DEQUEUE_BATCHSIZE = 100000;
        
        private readonly FileShare _optionDePartageDuFichier;
        private readonly Task _tacheEcritureLogs;
        private readonly string _cheminDuFichierDeLog;
        private readonly FileAccess _typeAccesAuFichier;
        private readonly AutoResetEvent _doWork = new AutoResetEvent(false);
        /// <summary>
        /// Entries are peeked, written, and only then dequeued. An entry whose write throws stays
        /// at the head for the next attempt. A null entry ends the writer task.
        /// </summary>
        private readonly ConcurrentQueue<EntreeDuCache> _syncQueue = new ConcurrentQueue<EntreeDuCache>();
        private readonly CancellationTokenSource _tokenDAnnulation = new CancellationTokenSource();
        /// <summary>
        /// Both flags are used only until the first entry is written. _encodingBytesDejaEcrits
        /// records that the first entry was skipped for a non-empty file, and _headerDejaEcrit
        /// records that header handling is over for this instance.
        /// </summary>
        private bool _encodingBytesDejaEcrits;
        private bool _headerDejaEcrit;

        /// <summary>
        /// The stream is write-only. Reading and seeking are reported as unsupported, and Length,
        /// Position, Read and Seek all return zero.
        /// </summary>
        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return 0; }
        }

        public override long Position
        {
            get { return 0; }
            set { }
        }
        
        /// <summary>
        /// Private, so instances come only from GetInstance. The writer task starts before the
        /// close handler is attached, and it runs until cancellation, a null entry or an exception
        /// that escapes its loop.
        /// </summary>
        private ConcurrentStream(string path, FileAccess access, FileShare share)
        {
            _cheminDuFichierDeLog = path;
            _typeAccesAuFichier = access;
            _optionDePartageDuFichier = share;

            _tacheEcritureLogs = CreeTacheEcriture();

            // ILogCore streams stop on LogManager.CloseEvent. Every other T stops on
            // CloseDeveloperLogEvent.
            if (typeof(T) == typeof(ILogCore))
                LogManager.CloseEvent += LogConfigurationClose;
            else
                LogManager.CloseDeveloperLogEvent += LogConfigurationClose;
        }

        /// <summary>
        /// Nothing is written on the caller's thread, and the writer task flushes its FileStream
        /// after each entry, so there is nothing to flush here.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        public override void SetLength(long value)
        {
        }

        /// <summary>
        /// Returns right after queuing the buffer with its offset and count, so the caller never
        /// opens the file or waits on it.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            var entreeDuCache = new EntreeDuCache(buffer, offset, count);
            _syncQueue.Enqueue(entreeDuCache);
            _doWork.Set();
        }

        /// <summary>
        /// The whole write loop runs as one long-lived task. Because the token is passed to
        /// StartNew, a task cancelled before it starts never runs its body.
        /// </summary>
        private Task CreeTacheEcriture()
        {
            return Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var random = new Random();

                        int waitingAfterException = 0;
                        int maxRetryCount = 0;
                        var events = new WaitHandle[] { _doWork, _tokenDAnnulation.Token.WaitHandle };
                        while (true)
                        {
                            // AutoResetEvent coalesces several Write signals into one wake-up; the
                            // inner loop drains up to the batch limit, so a single signal can
                            // cover many entries. Entries still queued (batch limit, locked file)
                            // are written again without waiting for another Write.
                            if (_syncQueue.IsEmpty)
                                WaitHandle.WaitAny(events);

                            // Cancellation is checked before each pass. Entries still queued at
                            // close therefore go through FlushQueue, which has no header handling,
                            // retries or batch limit.
                            if (_tokenDAnnulation.IsCancellationRequested)
                            {
                                FlushQueue();
                                return;
                            }

                            EntreeDuCache vEntreeDuCache;
                            if (_syncQueue.TryPeek(out vEntreeDuCache))
                            {
                                try
                                {
                                    // The file is opened for each pass and closed after it, so
                                    // between batches other processes can reach it under the given
                                    // FileShare.
                                    using (var fileStream = new FileStream(_cheminDuFichierDeLog, FileMode.Append, 
                                        _typeAccesAuFichier, _optionDePartageDuFichier))
                                    {
                                        int batchLength = 0;
                                        while (_syncQueue.TryPeek(out vEntreeDuCache) && batchLength <= MAX_DEQUEUE_BATCHSIZE)
                                        {
                                            // Returning here ends the task for good. The using
                                            // block still closes the file.
                                            if (vEntreeDuCache == null)
                                                return;

                                            // Runs once per instance, on the first entry. If the
                                            // file is empty, the entry is written as is. If it
                                            // already has content, the first entry is dropped and
                                            // the next one loses its first line.
                                            if (!_headerDejaEcrit)
                                            {
                                                // Si Log File exist
                                                if (fileStream.Length != 0)
                                                {
                                                    // L'encoding byte a deja etait envoyé
                                                    if (!_encodingBytesDejaEcrits)
                                                    {
                                                        _encodingBytesDejaEcrits = true;
                                                        _syncQueue.TryDequeue(out vEntreeDuCache);
                                                        continue;
                                                    }

                                                    // transformer l'entrée du cache par une entrée en desactivant l'ecriture du Header
                                                    using (var vStreamReader = new StreamReader(new MemoryStream(vEntreeDuCache.Buffer), Encoding.UTF8))
                                                    {
                                                        // Reads the whole Buffer, ignoring Offset and Count,
                                                        // skips the first line and removes NUL characters.
                                                        // The rebuilt entry pairs the original Offset with
                                                        // the re-encoded bytes.
                                                        vStreamReader.ReadLine();
                                                        var vTexteSansHeader = vStreamReader.ReadToEnd().Replace("\0", "");
                                                        var vByteArrayDeTexteSansHeader = Encoding.UTF8.GetBytes(vTexteSansHeader);
                                                        vEntreeDuCache = new EntreeDuCache(vByteArrayDeTexteSansHeader,
                                                                                           vEntreeDuCache.Offset,
                                                                                           vByteArrayDeTexteSansHeader.Length);
                                                    }
                                                }
                                                _headerDejaEcrit = true;
                                            }
                                        
                                            // The order is write, dequeue, then flush. If Write
                                            // throws, the entry is still queued and is written
                                            // again on a later pass. For a rebuilt header entry,
                                            // the dequeue removes the original it came from.
                                            fileStream.Write(vEntreeDuCache.Buffer, vEntreeDuCache.Offset, vEntreeDuCache.Count);
                                            _syncQueue.TryDequeue(out vEntreeDuCache);
                                            fileStream.Flush();
                                            batchLength++;
                                        }
                                    }
                                    // A successful pass resets both retry counters.
                                    waitingAfterException = 0;
                                    maxRetryCount = 0;
                                }
                                catch (IOException)
                                {
                                    // waitingAfterException counts failures since the last long
                                    // sleep, and maxRetryCount counts long sleeps. Failures 1 to
                                    // 100 each sleep up to 1 s, and failure 101 resets the counter
                                    // and sleeps up to 20 s, so the 506th consecutive failure
                                    // lands in this branch. maxRetryCount is not reset here, so
                                    // each later IOException drops the queue again until a pass
                                    // succeeds.
                                    if ( maxRetryCount >= MAX_RETRY_RETRY_LIMIT)
                                    {
                                        // Only as many entries as were counted on entry are
                                        // removed, so entries added by Write during the drain stay
                                        // queued. If a null was among those removed, the task ends
                                        // after the event log entry.
                                        var queueCount = _syncQueue.Count;
                                        var dequeueCount = 0;
                                        bool isNull = false;
                                        while (_syncQueue.TryDequeue(out vEntreeDuCache))
                                        {
                                            dequeueCount++;

                                            if (vEntreeDuCache == null)
                                                isNull = true;

                                            if (dequeueCount == queueCount)
                                                break;
                                        }

                                        LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name),
                                            string.Format("Données de log perdues. Impossible d'accéder au fichier de log après {0} tentatives. Fichier: {1}", (RETRY_LIMIT * 6), _cheminDuFichierDeLog), EventLogEntryType.Error);

                                        if (isNull)
                                            return;
                                    }

                                    else
                                    {
                                        waitingAfterException++;
                                        int vSleepValue;
                                        if (waitingAfterException > RETRY_LIMIT)
                                        {
                                            waitingAfterException = 0;
                                            maxRetryCount++;
                                            // Random.Next returns 0 up to the bound minus one, so
                                            // a sleep can be zero.
                                            vSleepValue = random.Next(WAIT_AFTER_RETRY_LIMIT);
                                        }
                                        else
                                        {
                                            vSleepValue = random.Next(WAIT_AFTER_IO_ERROR);
                                        }

                                        Console.WriteLine("**** Fichier Locké: {0} **********", DateTime.Now);
                                        Thread.Sleep(vSleepValue);
                                    }
                                }
                                catch
                                {
                                    // Any other exception closes the matching logger through
                                    // LogManager and is reported. The loop then goes on at once,
                                    // with no sleep, using whatever is still queued.
                                    if (typeof(T) == typeof(ILogCore))
                                        LogManager.CloseLogger();
                                    else
                                        LogManager.CloseDeveloperLogger();

                                    LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name),
                                       string.Format("Impossible d'accéder au fichier de log: {0}", _cheminDuFichierDeLog), EventLogEntryType.Error);
                                }
                            }
                        }
                    }
                    catch (Exception vExcp)
                    {
                        // An exception that escapes the loop ends the task and is recorded at
                        // Information level.
                        LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name), 
                            "Erreur dans le logger: " + vExcp, EventLogEntryType.Information);
                    }
                }, 
                _tokenDAnnulation.Token);
        }
        
        /// <summary>
        /// Final drain on cancellation. It writes every queued entry straight to the file,
        /// including entries added while it runs, with no header handling. On any failure it
        /// reports the error and moves what is left to the event log.
        /// </summary>
        private void FlushQueue()
        {
            EntreeDuCache vEntreeDuCache;
            if (_syncQueue.TryPeek(out vEntreeDuCache))
            {
                try
                {
                    using (var fileStream = new FileStream(_cheminDuFichierDeLog, FileMode.Append, _typeAccesAuFichier, _optionDePartageDuFichier))
                    {
                        while (_syncQueue.TryPeek(out vEntreeDuCache))
                        {
                            fileStream.Write(vEntreeDuCache.Buffer, vEntreeDuCache.Offset, vEntreeDuCache.Count);
                            fileStream.Flush();
                            _syncQueue.TryDequeue(out vEntreeDuCache);
                        }
                    }
                }
                catch (IOException)
                {
                    LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name), 
                        string.Format("Données de log perdues. Impossible d'accéder au fichier de log lors de la fermeture. Fichier: {0}", _cheminDuFichierDeLog), EventLogEntryType.Error);

                    FlushQueueToEventLog();
                }
                catch
                {
                    LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name), 
                        string.Format("Impossible d'accéder au fichier de log lors de la fermeture : {0}", _cheminDuFichierDeLog), EventLogEntryType.Error);

                    FlushQueueToEventLog();
                }
            }
        }

        /// <summary>
        /// Each remaining entry is decoded as UTF-8 from its Offset and Count, written as its own
        /// Error event, then dequeued.
        /// </summary>
        private void FlushQueueToEventLog()
        {
            EntreeDuCache vEntreeDuCache;
            if (_syncQueue.TryPeek(out vEntreeDuCache))
            {
                while (_syncQueue.TryPeek(out vEntreeDuCache))
                {
                    var message = Encoding.UTF8.GetString(vEntreeDuCache.Buffer, vEntreeDuCache.Offset, vEntreeDuCache.Count);
                    LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name), message, EventLogEntryType.Error);
                    _syncQueue.TryDequeue(out vEntreeDuCache);
                }
            }
                    
        }

        private void LogConfigurationClose(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// If the task has not ended after WAIT_FOR_CANCELLATION ms, a warning is logged and the
        /// task finishes on its own. Exceptions from Wait, such as the one thrown for a task
        /// cancelled before it started, are logged as warnings instead of reaching the closing
        /// code.
        /// </summary>
        private void Stop()
        {
            try
            {
                _tokenDAnnulation.Cancel();
                if (!_tacheEcritureLogs.Wait(WAIT_FOR_CANCELLATION))
                {
                    LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name), "Timeout lors de la fermeture du logger", EventLogEntryType.Warning);
                }
            }
            catch (Exception ex)
            {
                LogManager.EventLogWriteEntry(string.Format("CyteNor.Core.Logger.{0}", typeof(T).Name), "Erreur lors de la fermeture du logger: " + ex, EventLogEntryType.Warning);
            }
        }


        /// <summary>
        /// Works under a lock. Without isNewFile, an existing instance is returned as is, and path,
        /// access and share are not applied. With isNewFile, the old instance is unhooked from both
        /// close events, cancelled and waited on with no timeout, so its queued entries reach the
        /// old path before a stream for the new path starts.
        /// </summary>
        public static ConcurrentStream<T> GetInstance(T loggerInstance, string path, bool append, FileAccess access, FileShare share, bool isNewFile)
        {
            lock (_getInstanceLockObject)
            {
                if (isNewFile && _instance != null)
                {
                    LogManager.CloseEvent -= _instance.LogConfigurationClose;
                    LogManager.CloseDeveloperLogEvent -= _instance.LogConfigurationClose;
                    _instance._tokenDAnnulation.Cancel();
                    _instance._tacheEcritureLogs.Wait();
                    _instance = null;
                }

                if (_instance == null)
                {
                    _instance = new ConcurrentStream<T>(path, access, share);
                }
            }

            return _instance;
        }
    }
}
