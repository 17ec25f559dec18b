using System.IO;
using System.Text;
using CyteNor.Core.LogCore;
using log4net.Appender;

namespace CyteNor.Core.Logger.log4netConfig.ConcurrentLock
{
    /// <summary>
    /// Modèle de verrouillage des appenders fichier : log4net écrit dans le <see cref="ConcurrentStream{T}"/>
    /// du type de log T, qui ajoute les entrées au fichier depuis sa tâche de fond.
    /// </summary>
    public class ConcurrentMinimalLock<T> : FileAppender.LockingModelBase where T : ICommonLog
    {
        private readonly T _loggerInstance;
        private Stream _stream;

        public ConcurrentMinimalLock(T loggerInstance)
        {
            _loggerInstance = loggerInstance;
        }

        /// <summary>
        /// Chaque ouverture (configuration ou changement de date) prend un nouveau flux : le flux
        /// précédent du même type de log vide sa file dans son propre fichier puis s'arrête.
        /// </summary>
        public override void OpenFile(string filename, bool append, Encoding encoding)
        {
            var repertoire = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(repertoire) && !Directory.Exists(repertoire))
            {
                Directory.CreateDirectory(repertoire);
            }

            _stream = ConcurrentStream<T>.GetInstance(_loggerInstance, filename, append, FileAccess.Write, FileShare.ReadWrite, true);
        }

        /// <summary>
        /// Le flux reste ouvert : il est arrêté par la fermeture du logger (LogManager) ou par la
        /// prochaine ouverture.
        /// </summary>
        public override void CloseFile()
        {
        }

        public override void ActivateOptions()
        {
        }

        public override void OnClose()
        {
        }

        public override Stream AcquireLock()
        {
            return _stream;
        }

        public override void ReleaseLock()
        {
        }
    }
}
