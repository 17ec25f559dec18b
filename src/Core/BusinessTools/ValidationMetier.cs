namespace CyteNor.Core.BusinessTools
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using CyteNor.Core.Helpers;
    using CyteNor.Core.ValidationTools;
    using System.Linq.Expressions;
    using System.Linq;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.SystemTools;
    using CyteNor.Core.StringTools;

    /// <summary>
    /// Validations métier
    /// </summary>
    public class ValidationMetier
    {
        #region Propriétés

        #region ErreursDeValidation 
        /// <summary>
        /// Liste des erreurs 
        /// </summary>
        public List<ErreurValidationMetier> ErreursDeValidation { get; private set; }
        #endregion

        #region HasErrors 
        /// <summary>
        /// Indique si la validation métier a détecté des erreurs
        /// </summary>
        public bool HasErrors 
        {
            // Property errors and plain messages both count; MessageGlobal alone does not make
            // HasErrors true.
            get { return this.ErreursDeValidation.Count > 0 || this.Messages.Count > 0; }
        }
        #endregion

        #region MessageGlobal
        /// <summary>
        /// Message global décrivant les erreurs de validations détectées. 
        /// </summary>
        public string MessageGlobal { get; set; }
        #endregion

        #region Messages 
        /// <summary>
        /// Message d'informations supplémentaires
        /// </summary>
        public IList<string> Messages { get; private set; }
        #endregion

        #endregion

        #region Constructeur
        /// <summary>
        /// Construit un objet de validation metier
        /// </summary>
        public ValidationMetier()
        {
            Messages = new List<string>();
            ErreursDeValidation = new List<ErreurValidationMetier>();
        }
        #endregion

        public ValidationMetier AjouterMessageErreurMetier(string message)
        {
            Messages.Add(message);
            return this;
        }

        /// <summary>
        /// Always throws, because the message just added makes the error check true.
        /// </summary>
        public void AjouterMessageErreurMetierEtLeverException(string message)
        {
            this.AjouterMessageErreurMetier(message);
            this.LeverExceptionMetierSiErreurMetier();
        }

        /// <summary>
        /// Merges another validation into this one, skipping duplicates so repeated merges do not
        /// stack the same entries.
        /// </summary>
        public void AjouteValidationMetier(ValidationMetier validationMetierToAdd)
        {
            ValidationTools.Check.MethodParameter.NonNull(() => validationMetierToAdd);

            // The other MessageGlobal is copied when this one is blank, and appended when it is not
            // already a substring.
            if (!string.IsNullOrWhiteSpace(validationMetierToAdd.MessageGlobal) && string.IsNullOrWhiteSpace(this.MessageGlobal))
            {
                this.MessageGlobal = validationMetierToAdd.MessageGlobal;
            }
            else if (!string.IsNullOrWhiteSpace(validationMetierToAdd.MessageGlobal) && !this.MessageGlobal.Contains(validationMetierToAdd.MessageGlobal))
            {
                this.MessageGlobal += Environment.NewLine + validationMetierToAdd.MessageGlobal;
            }

            if (this.Messages != null && validationMetierToAdd.Messages != null)
            {
                foreach (var message in validationMetierToAdd.Messages)
                {
                    if (!this.Messages.Contains(message))
                    {
                        this.Messages.Add(message);
                    }
                }
            }

            if (this.ErreursDeValidation != null && validationMetierToAdd.ErreursDeValidation != null)
            {
                foreach (var erreur in validationMetierToAdd.ErreursDeValidation)
                {
                    // An error counts as a duplicate when both NomPropriete and Message match; the
                    // same message on another property is still added.
                    if (!this.ErreursDeValidation.Any(
                            (a) => a.NomPropriete == erreur.NomPropriete && a.Message == erreur.Message))
                    {
                        this.ErreursDeValidation.Add(erreur);
                    }
                }
            }
        }

        /// <summary>
        /// Ajoute une erreur si la condition passée n'est pas remplie
        /// </summary>
        /// <typeparam name="T">Type de la propriété qui doit être validé</typeparam>
        /// <param name="parametreTeste">La propriété doit être la dernière 
        /// du graph d'expression, et être au format exemple.Proprietes.Passees.Dans.ImbriquedSetCasTraite = value;</param>
        /// <param name="assertion">La validation échoue si cette valeur passée en paramètre est égale à false</param>
        /// <param name="message">Message d'erreur à associé au test</param>
        /// <returns>Retourne l'instance de la validation métier</returns>
        public ValidationMetier Check<T>(Expression<Func<T>> parametreTeste, bool assertion, string message)
        {
            // The property name is read from the expression only when the check fails, so
            // successful checks do not pay for reflection.
            if (!assertion)
            {
                string nomDeLaPropriete = ReflectionTools.GetNomPropriete(parametreTeste);
                this.ErreursDeValidation.Add(new ErreurValidationMetier() { NomPropriete = nomDeLaPropriete, Message = message });
            }

            return this;
        }

        /// <summary>
        /// Ajoute une erreur si la condition passée n'est pas remplie
        /// </summary>
        /// <param name="assertion">La validation échoue si cette valeur passée en paramètre est égale à false</param>
        /// <param name="message">Message d'erreur à associé au test</param>
        /// <returns>Retourne l'instance de la validation métier</returns>
        public ValidationMetier Check(bool assertion, string message)
        {
            if (!assertion)
            {
                this.Messages.Add(message);
            }

            return this;
        }

        /// <summary>
        /// Ajoute une erreur si la condition passée n'est pas remplie
        /// </summary>
        /// <typeparam name="T">Type de la propriété qui doit être validé</typeparam>
        /// <param name="parametreTeste">La propriété doit être la dernière 
        /// du graph d'expression, et être au format exemple.Proprietes.Passees.Dans.ImbriquedSetCasTraite = value;</param>
        /// <param name="assertion">La validation échoue si cette valeur passée en paramètre est égale à false</param>
        /// <param name="message">Message d'erreur à associé au test</param>
        public void CheckEtLeveExceptionSiErreurMetier<T>(Expression<Func<T>> parametreTeste, bool assertion, string message)
        {
            this.Check(parametreTeste, assertion, message);
            this.LeverExceptionMetierSiErreurMetier();
        }

        /// <summary>
        /// Ajoute une erreur si la condition passée n'est pas remplie
        /// </summary>
        /// <param name="assertion">La validation échoue si cette valeur passée en paramètre est égale à false</param>
        /// <param name="message">Message d'erreur à associé au test</param>
        public void CheckEtLeveExceptionSiErreurMetier(bool assertion, string message)
        {
            this.Check(assertion, message);
            this.LeverExceptionMetierSiErreurMetier();
        }

        /// <summary>
        /// Lève une exception de validation métier si la validation contient des erreurs.
        /// </summary>
        /// <param name="message">Message personnalisé devant apparaître s'il n'est pas null dans l'exception ValidationMetierException</param>
        public void LeverExceptionMetierSiErreurMetier(string message = null)
        {
            // Same test as HasErrors; with no errors, the message argument is ignored and
            // MessageGlobal stays unchanged.
            if (this.ErreursDeValidation.Count > 0 || this.Messages.Count > 0)
            {
                this.LeverExceptionMetier(message);
            }
        }

        /// <summary>
        /// User-facing text: global message, then plain messages, then only the Message of each
        /// property error, one per line.
        /// </summary>
        public string ToDisplayedString()
        {
            StringBuilder message = new StringBuilder();

            // Message global
            if (!string.IsNullOrWhiteSpace(this.MessageGlobal))
            {
                message.AppendLine(this.MessageGlobal);
            }

            // Les messages simples non spécifiques d'erreurs de validation
            if (this.Messages != null && this.Messages.Count > 0)
            {
                foreach (var erreur in this.Messages)
                {
                    message.AppendLine(erreur);
                }
            }

            // Les erreurs de validation
            if (this.ErreursDeValidation != null && this.ErreursDeValidation.Count > 0)
            {
                foreach (var erreur in this.ErreursDeValidation)
                {
                    message.AppendLine(erreur.ToDisplayedString());
                }
            }

            return message.ToString();
        }

        /// <summary>
        /// Lève une exception de validation métier si la validation contient des erreurs.
        /// </summary>
        /// <param name="messageMetier">Message personnalisé devant apparaître s'il n'est pas null dans l'exception ValidationMetierException</param>
        private void LeverExceptionMetier(string messageMetier)
        {
            // A blank message keeps the current MessageGlobal rather than clearing it.
            if (!string.IsNullOrWhiteSpace(messageMetier))
            {
                this.MessageGlobal = messageMetier;
            }

            // The exception holds this same instance, so later changes to the validation show
            // through ErreurMetier.
            throw new ValidationMetierException(this);
        }

        /// <summary>
        /// Retourne une description textuelle de la validation résultante
        /// </summary>
        /// <returns>Description étendue de la validation résultante</returns>
        public override string ToString()
        {
            StringBuilder message = new StringBuilder();

            // Message global
            if (!string.IsNullOrWhiteSpace(this.MessageGlobal))
            {
                message.AppendLine("MessageGlobal: " + this.MessageGlobal);
                message.AppendLine();
            }

            // Les messages
            if (this.Messages != null && this.Messages.Count > 0)
            {
                message.AppendLine("Messages: ");
                foreach (var erreur in this.Messages)
                {
                    message.AppendLine(erreur);
                }

                message.AppendLine();
            }

            // Les erreurs de validation
            if (this.ErreursDeValidation != null && this.ErreursDeValidation.Count > 0)
            {
                message.AppendLine("Erreurs De Validation: ");
                foreach (var erreur in this.ErreursDeValidation)
                {
                    message.AppendLine(erreur.ToString());
                }

                message.AppendLine();
            }

            return message.ToString();
        }
    }
}
