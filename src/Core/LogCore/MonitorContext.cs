using System;
using System.Linq.Expressions;
using CyteNor.Core.SystemTools;
using CyteNor.Core.StringTools;

namespace CyteNor.Core.LogCore
{
    /// <summary>
    /// Objet de mesure de performance.
    /// Calcul la durée entre l'instanciation et le dispose.
    /// </summary>
    public class MonitorContext:IDisposable
    {
        /// <summary>
        /// Message par défaut lors de l'entrée dans la méthode
        /// </summary>
        public const string MESSAGE_ENTREE = "{0} - Entrée dans la méthode {1}";
        /// <summary>
        /// Message par défaut correspondant à la sortie de la méthode
        /// </summary>
        public const string MESSAGE_SORTIE = "{0} - Sortie de la méthode {1}";

        /// <summary>
        /// Id de monitoring contenu dans les logs de performances correspondand à la sortie ou l'entrée dans la méthode monitorée
        /// </summary>
        public string ContextId { get; set; }
        /// <summary>
        /// Expression de la méthode exécutée
        /// </summary>
        public Expression<Action> MethodeExecutee { get; set; }
        /// <summary>
        /// Informations sur la méthode exécutée.
        /// </summary>
        public ReflectionTools.MethodeExecuteeInformation MethodeExecuteeInfo { get; set; }

        /// <summary>
        /// Meant for a using block: entry is logged here, exit on Dispose. If extraction fails, an
        /// error is logged and Close logs nothing.
        /// </summary>
        public MonitorContext(Expression<Action> methodeExecutee)
        {
            if (methodeExecutee == null)
                throw new ArgumentNullException("ctor.MonitorContext: methodeExecutee ne doit pas être null");

            MethodeExecutee = methodeExecutee;
            var methodeExecuteeInfoResult = ReflectionTools.ExtractionDesInformationsDeLaMethode(methodeExecutee);
            if (methodeExecuteeInfoResult.IsValid)
            {
                MethodeExecuteeInfo = methodeExecuteeInfoResult.Valeur;
                // Five hex characters give 16^5 = 1,048,576 values, enough to pair entry and exit
                // lines, though IDs can repeat across calls.
                ContextId = Guid.NewGuid().ToString().Substring(0, 5);
                
                DeveloperLog.Debug(MessageFormat.Create(MESSAGE_ENTREE, ContextId, MethodeExecuteeInfo.NomDeLaMethode), null, MethodeExecutee);
            }
            else
                Log.Error(MessageFormat.Create(methodeExecuteeInfoResult.ToString()), methodeExecuteeInfoResult.InnerException);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Each call logs an exit line, so calling Close and then Dispose logs the exit twice.
        /// </summary>
        public void Close()
        {
            if (MethodeExecuteeInfo != null)
                DeveloperLog.Debug(MessageFormat.Create(MESSAGE_SORTIE, ContextId, MethodeExecuteeInfo.NomDeLaMethode), null, MethodeExecutee);
        }

        protected virtual void Dispose(bool resourcesNative)
        {
            Close();
            GC.SuppressFinalize(this);
        }
    }
}
