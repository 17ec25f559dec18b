/*
 * A log4net appender that writes each rendered event as one row of a SQL Server table. The
 * constructor stores the connection string, table name and version, and names the appender after
 * its class. GetTableValidationErrorMessage can be called first to check the table; an empty
 * string means usable. Append builds the row on the logging thread, then hands the insert to a
 * background task so logging doesn't wait on the database. Failures in that task go only to the
 * Windows event log through LogManager.
 */
namespace CyteNor.Core.Logger
{
    using log4net.Appender;
    using log4net.Core;
    using System;
    using System.Data.SqlClient;
    using System.Threading.Tasks;
    using CyteNor.Core.LogCore;

    /// <summary>
    /// Journalise chaque événement dans une table SQL Server (colonnes Date, Version, Contenu, Origine).
    /// </summary>
    public class SQLAppender : AppenderSkeleton
    {
        #region Fields

        /// <summary>
        /// Counts how many of the four required column names exist for the table name. Extra
        /// columns don't change the count.
        /// </summary>
        private const string REQUETE_VALIDATION_TABLE = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @NomTable AND COLUMN_NAME IN ('Date', 'Version', 'Contenu', 'Origine')";

        /// <summary>
        /// {0} receives the bracket-quoted table name. All values go through parameters.
        /// </summary>
        private const string REQUETE_INSERTION = "INSERT INTO {0} (Date, Version, Contenu, Origine) VALUES (@Date, @Version, @Contenu, @Origine)";

        private const int NOMBRE_COLONNES_ATTENDUES = 4;

        private string _connectionString;
        private string _tableName;
        private string _version;

        #endregion

        public SQLAppender(string connectionString, string tableName, string version)
        {
            this._connectionString = connectionString;
            this._tableName = tableName;
            this._version = version;
            this.Name = typeof(SQLAppender).Name;
        }

        /// <summary>
        /// Vérifie que le serveur répond et que la table a les colonnes attendues.
        /// </summary>
        /// <returns>Une chaîne vide si la table est utilisable, sinon la raison.</returns>
        public string GetTableValidationErrorMessage()
        {
            try
            {
                using (var connexion = new SqlConnection(this._connectionString))
                using (var commande = new SqlCommand(REQUETE_VALIDATION_TABLE, connexion))
                {
                    // A null table name is sent as an empty string, which matches no table and so
                    // yields a count of 0.
                    commande.Parameters.AddWithValue("@NomTable", this._tableName ?? string.Empty);
                    connexion.Open();

                    // Example: a table with only Date, Version and Contenu gives 3, and a missing
                    // table gives 0. Both differ from 4, so the reason is returned.
                    if (Convert.ToInt32(commande.ExecuteScalar()) != NOMBRE_COLONNES_ATTENDUES)
                    {
                        return string.Format("La table {0} n'existe pas ou n'a pas les colonnes Date, Version, Contenu et Origine.", this._tableName);
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                // Connection and query failures are turned into a message instead of propagating
                // to the caller.
                return string.Format("La table {0} n'est pas utilisable : {1}", this._tableName, ex.Message);
            }
        }

        #region Implementation of AppenderSkeleton

        /// <summary>
        /// L'insertion se fait en tâche de fond ; une erreur ne va que dans le journal d'événements.
        /// </summary>
        protected override void Append(LoggingEvent loggingEvent)
        {
            // The date and the rendered text are captured here, synchronously, so the row keeps
            // the event's own time and content even if the insert runs later.
            var traceLog = new TraceLogDto
            {
                Date = DateTime.Now,
                Version = this._version,
                Contenu = this.RenderLoggingEvent(loggingEvent),
                Origine = LogOrigine.Client
            };

            // The task is not awaited. Inserts from several events may run concurrently and finish
            // in any order; the Date column still reflects each event's time.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.InsertTraceLog(traceLog);
                }
                catch (Exception ex)
                {
                    LogManager.EventLogWriteEntry(
                        $"CyteNor.Core.Logger.{typeof(SQLAppender).Name}",
                        ex.ToString(),
                        System.Diagnostics.EventLogEntryType.Error);
                }
            });
        }

        private void InsertTraceLog(TraceLogDto traceLog)
        {
            using (var connexion = new SqlConnection(this._connectionString))
            using (var commande = new SqlCommand(string.Format(REQUETE_INSERTION, new SqlCommandBuilder().QuoteIdentifier(this._tableName)), connexion))
            {
                commande.Parameters.AddWithValue("@Date", traceLog.Date);
                // A null version or content is sent as DBNull, since a parameter whose value is
                // null is treated as not supplied by SqlClient.
                commande.Parameters.AddWithValue("@Version", (object)traceLog.Version ?? DBNull.Value);
                commande.Parameters.AddWithValue("@Contenu", (object)traceLog.Contenu ?? DBNull.Value);
                // Origine is stored as the enum's name, e.g. "Client", not as its number.
                commande.Parameters.AddWithValue("@Origine", traceLog.Origine.ToString());
                connexion.Open();
                commande.ExecuteNonQuery();
            }
        }

        #endregion
    }
}
