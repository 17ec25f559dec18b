/*
 * Wraps a ValidationMetier in an exception so that a failed business validation can be thrown.
 * When converted to a string, it writes the validation detail followed by the standard exception
 * text.
 */
namespace CyteNor.Core.BusinessTools
{
    using System;
    using System.Text;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.StringTools;

    [Serializable()]
    public class ValidationMetierException : ApplicationException
    {
        public ValidationMetier ErreurMetier { get; set; }
        public ValidationMetierException(ValidationMetier erreurMetier)
            : base()
        {
            this.ErreurMetier = erreurMetier;
        }

        public override string ToString()
        {
            StringBuilder message = new StringBuilder();

            // The detail block is skipped when no validation was given, so only the exception
            // section is written.
            if (ErreurMetier != null)
            {
                message.AppendLine();
                message.AppendLine("************* Détail de l'erreur métier *************");
                message.AppendLine();
                message.AppendLine(ErreurMetier.ToString());
            }

            message.AppendLine("************* Exception *************");
            message.AppendLine(base.ToString());

            return message.ToString();
        }
    }
}
