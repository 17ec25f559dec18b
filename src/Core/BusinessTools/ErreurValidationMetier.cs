namespace CyteNor.Core.BusinessTools
{
    using System;
    using CyteNor.Core.StringTools;

    /// <summary>
    /// Décrit une erreur de validation métier
    /// </summary>
    public class ErreurValidationMetier
    {
        #region Propriétés

        #region Message 
        public String Message
        {
            get;

            set;
        }
        #endregion

        #region NomPropriete 
        public String NomPropriete
        {
            get;
            set;
        }
        #endregion

        #endregion

        #region Methode

        /// <summary>
        /// Shows only the message; the property name appears only in ToString.
        /// </summary>
        public string ToDisplayedString()
        {
            return this.Message;
        }

        /// <summary>
        /// Retourne une description textuelle de la validation de donnée
        /// </summary>
        /// <returns>Description étendue de la validation de donnée</returns>
        public override string ToString()
        {
            return "NomPropriete: " + this.NomPropriete +
                ", Message: " + this.Message;
        }
        #endregion
    }
}
