/*
 * Argument and assertion guards that log an error and throw CheckException when a condition fails.
 * Callers pass a captured parameter as a lambda such as () => nomCle; MethodParameter pulls both
 * the parameter's name and its current value out of that expression and runs the null or
 * null-and-empty test. On failure it builds a message from a resource template filled with the
 * calling method's name and the parameter's name, logs it, then throws.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.SystemTools;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using System.Reflection;
using System.Collections;
using CyteNor.Core.StringTools;
using CyteNor.Core.Properties;

namespace CyteNor.Core.ValidationTools
{
    public static class Check
    {
        /// <summary>
        /// The message itself is checked first, so a blank message throws for that reason even when
        /// the assertion holds.
        /// </summary>
        public static void Assert(bool assertion, string message)
        {
            Check.MethodParameter.NonNullEtNonVide(() => message);
            if (!assertion)
            {
                MessageFormat messageFormat = MessageFormat.Create(message);

                Log.Error(messageFormat);
                throw new CheckException(message);
            }
        }

        #region MethodParameter
        public static class MethodParameter
        {
            #region Méthodes Publiques
            public static void NonNull<T>(Expression<Func<T>> parametreExpression)
            {
                // A lambda over a captured local or parameter compiles to a field read on a
                // closure object: Member is that field, named like the parameter, and the
                // ConstantExpression holds the closure instance. Any other lambda shape, such as a
                // property access or a literal, makes these casts throw InvalidCastException.
                MemberExpression expUnBody = (MemberExpression)parametreExpression.Body;
                string nomDuParametre = expUnBody.Member.Name;
                object argumentATester = ((FieldInfo)expUnBody.Member).GetValue(((ConstantExpression)expUnBody.Expression).Value);

                NonNull(argumentATester, nomDuParametre);
            }

            public static void NonNullEtNonVide<T>(Expression<Func<T>> parametreExpression)
            {
                MemberExpression expUnBody = (MemberExpression)parametreExpression.Body;
                string nomDuParametre = expUnBody.Member.Name;
                object argumentATester = ((FieldInfo)expUnBody.Member).GetValue(((ConstantExpression)expUnBody.Expression).Value);

                NonNullEtNonVide(argumentATester, nomDuParametre);
            }
            #endregion

            #region Méthodes Privées

            private static void LeveExceptionEtLogError(string nomDuParametre, string exceptionMessage)
            {
                if (string.IsNullOrWhiteSpace(exceptionMessage))
                    throw new ArgumentException(Properties.Resources.ErreurLeveExceptionAucunMessage);

                var nomMethodeMere = Properties.Resources.NomMethodeInconnue;
                // The caller lookup is keyed on this method's own name; when it is not valid, the
                // unknown-method resource text is kept as the name.
                Resultat<ReflectionTools.MethodeExecuteeInformation> resultatNomMethodeMere = ReflectionTools.GetMethodeAppelante(MethodInfo.GetCurrentMethod().Name);
                if (resultatNomMethodeMere.IsValid)
                {
                    nomMethodeMere = resultatNomMethodeMere.Valeur.NomDeLaMethode;
                }

                MessageFormat messageFormat;
                // A template must contain both {0} and {1}, which receive the method name and the
                // parameter name; a message lacking either is replaced by the
                // CheckNonNullEtNonVide template.
                if ((exceptionMessage.IndexOf("{0}", StringComparison.Ordinal) != -1 &&
                    (exceptionMessage.IndexOf("{1}", StringComparison.Ordinal) != -1)))
                {
                    messageFormat = MessageFormat.Create(exceptionMessage, nomMethodeMere, nomDuParametre);
                }
                else
                {
                    messageFormat = MessageFormat.Create(Properties.Resources.CheckNonNullEtNonVide, nomMethodeMere, nomDuParametre);
                }
                var exception = new CheckException(messageFormat.ExecuteFormat());
                Log.Error(messageFormat, exception);
                throw exception;
            }

            private static void NonNull(object argumentATester, string nomDuParametre)
            {
                if (argumentATester == null)
                {
                    LeveExceptionEtLogError(nomDuParametre, Properties.Resources.CheckNonNull);
                }
            }

            /// <summary>
            /// Fails on null, on strings that are empty or whitespace only, and on any ICollection
            /// whose Count is 0, such as an empty array or List; a non-empty collection, or an
            /// IEnumerable that is not an ICollection, passes.
            /// </summary>
            private static void NonNullEtNonVide(object argumentATester, string nomDuParametre)
            {
                Boolean leveExceptionOuNon = false;

                if (argumentATester == null)
                {
                    leveExceptionOuNon = true;
                }
                else if ((argumentATester is String) && (String.IsNullOrWhiteSpace(argumentATester.ToString())))
                {
                    leveExceptionOuNon = true;
                }
                else if ((argumentATester is ICollection) && (((ICollection)argumentATester).Count == 0))
                {
                    leveExceptionOuNon = true;
                }

                if (leveExceptionOuNon)
                {
                    LeveExceptionEtLogError(nomDuParametre, Properties.Resources.CheckNonNullEtNonVide);
                }
            }

            #endregion
        }

        #endregion
    }

    [Serializable]
    public class CheckException : System.ApplicationException
    {
        public CheckException()
        {
        }

        public CheckException(string message) : base(message)
        {
        }

        public CheckException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
