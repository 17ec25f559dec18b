using CyteNor.Core.LogCore;
using CyteNor.Core.StringTools;

namespace CyteNor.Core.Extensions
{
    /// <summary>
    /// Extension sur les booléens
    /// </summary>
    public static class BoolExtensions
    {
        /// <summary>
        /// The three message constants are logged at Debug level only; a failed conversion never
        /// throws.
        /// </summary>
        private const string MESSAGE_IMPOSSIBLE_PARSER_ENTIER = "Impossible de convertir l'entier {0} en booléen. Renvoi de la valeur par défaut '{1}'";
        private const string MESSAGE_IMPOSSIBLE_PARSER_STRING = "Impossible de convertir le string \"{0}\" en booléen. Renvoi de la valeur par défaut '{1}'";
        private const string MESSAGE_STRING_NULL = "Impossible de convertir une valeur vide (null ou empty ou whitespace) en booléen. Renvoi de la valeur par défaut '{0}'";

        /// <summary>
        /// Convertit une chaîne de caractères en booléen
        /// </summary>
        /// <param name="stringAConvertir">Chaîne à convertir en booléen</param>
        /// <param name="valeurParDefaut">Renvoi de la 'VALEUR PAR DEFAUT' si échec</param>
        /// <returns>Valeur false ou true (valeurParDefaut) si la chaîne n'est pas compatible</returns>
        public static bool ToBool(this string stringAConvertir, bool valeurParDefaut = false)
        {
            // Null returns the default at once without a log entry, whereas empty or whitespace
            // input is logged below.
            if (stringAConvertir == null)
                return valeurParDefaut;

            var resultat = valeurParDefaut;

            // Upper-casing with the invariant culture lets "o", "n" and "O", "N" hit the same
            // cases.
            var texteEnMajuscule = stringAConvertir.ToUpperInvariant();

            if (string.IsNullOrWhiteSpace(texteEnMajuscule))
                DeveloperLog.Debug(MessageFormat.Create(MESSAGE_STRING_NULL, valeurParDefaut.ToString()));
            else
            {
                // On failure TryParse overwrites resultat with false, so every branch of the
                // switch must assign it again.
                if (!bool.TryParse(texteEnMajuscule, out resultat))
                    switch (texteEnMajuscule)
                    {
                        case "O":
                            resultat = true;
                            break;
                        case "N":
                            resultat = false;
                            break;
                        // Only exact single characters match: " 1" or "01" fall to the default
                        // branch.
                        case "1":
                            resultat = true;
                            break;
                        case "0":
                            resultat = false;
                            break;
                        default:
                            resultat = valeurParDefaut;
                            // The log shows the caller's original text, not the upper-cased copy.
                            DeveloperLog.Debug(MessageFormat.Create(MESSAGE_IMPOSSIBLE_PARSER_STRING, stringAConvertir, valeurParDefaut.ToString()));
                            break;
                    }
            }

            return resultat;
        }

        /// <summary>
        /// Convertit un entier en booléen
        /// </summary>
        /// <param name="entierAConvertir">Entier à convertir en booléen</param>
        /// <param name="valeurParDefaut">Renvoi de la valeur par défaut si entier incompatible</param>
        /// <returns>Valeur false ou true (valeurParDefaut) si l'entier n'est pas compatible</returns>
        public static bool ToBool(this int entierAConvertir, bool valeurParDefaut = false)
        {
            var resultat = valeurParDefaut;

            // Only 0 and 1 convert. Any other value, such as 2 or -1, returns valeurParDefaut and
            // is logged.
            if (entierAConvertir.Equals(1))
                resultat = true;
            else if (entierAConvertir.Equals(0))
                resultat = false;
            else
                DeveloperLog.Debug(MessageFormat.Create(MESSAGE_IMPOSSIBLE_PARSER_ENTIER, entierAConvertir.ToString(), valeurParDefaut.ToString()));

            return resultat;
        }
    }
}
