/*
 * Renders a string-keyed dictionary as a single string of formatted entries. The work runs through
 * Resultat<string>.SafeExecute, which passes in the result object that the lambda fills.
 */
namespace CyteNor.Core.CollectionTools
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Text;
    using CyteNor.Core.Helpers;
    using CyteNor.Core.ValidationTools;
    using CyteNor.Core.LogCore;
    using CyteNor.Core.SystemTools;
    using CyteNor.Core.StringTools;

    /// <summary>
    /// Classe utilitaire des Dictionary .
    /// </summary>
    public static class DictionaryTools
    {
        public const string COLLECTION_STRING_TEMPLATE = "Type: {0}, Count: {1}";

        public const string DEFAULT_DICTIONARYTOSTRING_FORMAT = "{0} = '{1}' ";

        public static Resultat<string> DictionaryToString<T>(this IDictionary<string, T> items, string format)
        {
            return Resultat<string>.SafeExecute(
                (resultat) =>
                {
                    // A null dictionary is rejected here, before the format is resolved or any
                    // entry is written.
                    Check.MethodParameter.NonNull(() => items);
                    // A null or empty format falls back to the default, where {0} takes the key
                    // and {1} the value; entries are appended with nothing between them but what
                    // the format holds, so { a:1, b:2 } gives "a = '1' b = '2' ".
                    format = format.IsNullOrEmpty() ? DEFAULT_DICTIONARYTOSTRING_FORMAT : format;

                    StringBuilder builder = new StringBuilder();

                    foreach (var kvp in items)
                    {
                        // Values that implement the non-generic ICollection, such as arrays and
                        // List<T>, are summarised by runtime type and Count; a List<int> of 3
                        // items renders as "Type: System.Collections.Generic.List`1[System.Int32],
                        // Count: 3".
                        var valeurEnCoursCollection = kvp.Value as System.Collections.ICollection;

                        // Cas particulier des collections ICollection
                        if (valeurEnCoursCollection != null)
                        {
                            builder.AppendFormat(format, kvp.Key,
                                string.Format(COLLECTION_STRING_TEMPLATE, kvp.Value.GetType(), valeurEnCoursCollection.Count));
                        }
                        else
                        {
                            // cas valeur non collection
                            builder.AppendFormat(format, kvp.Key, kvp.Value);
                        }
                    }

                    resultat.Valeur = builder.ToString();
                },
                true,
                false,
                null,
                TypeErreur.Code,
                LogManager.CODE_ERREUR_PAR_DEFAUT);
        }
    }
}
