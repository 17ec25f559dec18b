using System;
using System.Linq;

namespace CyteNor.Core.StringTools
{
    public class MessageFormat
    {
        public string Message { get; set; }
        public object[] Remplacement { get; set; }
        #region Constructeurs

        /// <summary>
        /// Passes a null argument array, so ExecuteFormat returns the message verbatim.
        /// </summary>
        private MessageFormat(string message) : this(message, null)
        {
        }

        private MessageFormat(string message, params object[] args)
        {
            Message = message;
            Remplacement = args;
        }
        #endregion

        public string ExecuteFormat()
        {
            var result = string.Empty;
            if (Message != null)
            {
                result = Message;
                // string.Format runs only with arguments and a "{0" in the text. For example, "a
                // {0}" with no arguments comes back as "a {0}", and "b {1}" is never formatted.
                if (Remplacement != null && Remplacement.Any() && Message.IndexOf("{0", StringComparison.InvariantCulture) != -1)
                    result = string.Format(Message, Remplacement);
            }
            return result;
        }

        /// <summary>
        /// Méthode de création d'un MessageFormat avec les arguments du message renseignés
        /// </summary>
        public static MessageFormat Create(string message, params object[] args)
        {
            return new MessageFormat(message, args);
        }

        /// <summary>
        /// Méthode de création d'un MessageFormat avec les arguments du message non renseignés
        /// </summary>
        public static MessageFormat Create(string message)
        {
            return new MessageFormat(message);
        }
    }
}
