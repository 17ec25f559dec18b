using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using CyteNor.Core.CollectionTools;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.StringTools;
using CyteNor.Core.Properties;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.SystemTools
{
    /// <summary>
    /// Fournit toutes les méthodes necessaire à l'extraction d'information via la Reflection
    /// </summary>
    public class ReflectionTools
    {
        /// <summary>
        /// Full names (type.method) of the wrapper and attribute frames that GetMethodeAppelante
        /// skips, so the reported caller is user code rather than plumbing. A rename of one of
        /// these methods must be mirrored here.
        /// </summary>
        private const string NOM_METHODE_LOG_ATTRIBUT_POSTSHARP = "CyteNor.Core.LogCore.LogManager.LogExceptionAppelMethodeAttributPostSharp";

        private const string NOM_METHODE_SAFE_EXECUTE_ATTRIBUT = "CyteNor.Core.Helpers.SafeExecuteAttribute.OnException";
        private const string NOM_METHODE_SAFE_EXECUTE_WRAPPER = "CyteNor.Core.Helpers.Resultat.SafeExecute";
        /// <summary>
        /// Generic types appear in ReflectedType.FullName with their arity suffix, as in `1.
        /// </summary>
        private const string NOM_METHODE_SAFE_EXECUTE_WRAPPER_GENERIQUE = "CyteNor.Core.Helpers.Resultat`1.SafeExecute";
        private const string NOM_METHODE_SAFE_EXECUTE_WRAPPER_GENERIQUE_WEB = "CyteNor.Core.Helpers.ResultatWeb`1.SafeExecute";
        private const string NOM_METHODE_WEB_CONTEXT_ATTRIBUT = "CyteNor.Core.WebApi.WebContextAttribute.OnInvoke";

        /// <summary>
        /// A partir d'une expression représentant une méthode, permet d'extraire toutes les informations
        /// la concernant : Nom, Paramètres, Classe de la méthode
        /// </summary>
        /// <param name="method">L'expression contenant la méthodes dont comme rechercher les informations</param>
        /// <returns>Résultat encapsulé</returns>
        public static Resultat<MethodeExecuteeInformation> ExtractionDesInformationsDeLaMethode(Expression<Action> method)
        {
            return Resultat<MethodeExecuteeInformation>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => method);

                var methodeInfo = new MethodeExecuteeInformation();
                // Only a direct call body, like () => Foo(a, b), is accepted; any other expression
                // is logged and rejected with ArgumentException.
                var methodCall = method.Body as MethodCallExpression;
                if (methodCall != null)
                {
                    methodeInfo.TypeDeLaClasse = methodCall.Method.DeclaringType;
                    methodeInfo.NomDeLaMethode = methodCall.Method.Name;

                    var resultatExtractionParametres = ExtractionDesParametres(methodCall);
                    if (resultatExtractionParametres.IsValid)
                    {
                        methodeInfo.Parametres = resultatExtractionParametres.Valeur;
                    }
                    else
                    {
                        // A failed parameter extraction makes the whole result fail with the inner
                        // error, and Valeur is left unset.
                        resultat.EngloberException(resultatExtractionParametres);
                        return;
                    }

                    resultat.Valeur = methodeInfo;
                }
                else
                {
                    const string message = "L'expression donnée en paramètre n'est pas de type méthode";
                    Log.Error(MessageFormat.Create(message));
                    throw new ArgumentException(message);
                }
            });
        }

        /// <summary>
        /// Extrait les informations des méthodes d'une expression et les stocke dans un dictionnaire
        /// de paramètres <noms, valeurs>. 
        /// </summary>
        /// <param name="methodCall">L'expression contenant la méthode</param>
        /// <returns>Résultat encapsulé</returns>
        public static Resultat<Dictionary<string, object>> ExtractionDesParametres(MethodCallExpression methodCall)
        {
            return Resultat<Dictionary<string, object>>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => methodCall);

                var parametres = new Dictionary<string, object>();
                var indexParam = 0;
                // Parameters and Arguments are matched by position; the index moves forward only
                // on success, because any failure returns straight away.
                var lstParams = methodCall.Method.GetParameters();

                foreach (var param in lstParams)
                {
                    // Each argument is compiled and invoked, so it is evaluated again, and any
                    // side effects in it run once more.
                    var resultatRecupArgument = GetValeurDeArgument(methodCall.Arguments[indexParam]);
                    if (resultatRecupArgument.IsValid)
                    {
                        parametres.Add(param.Name, resultatRecupArgument.Valeur);
                        indexParam++;
                    }
                    else
                    {
                        resultat.EngloberException(resultatRecupArgument);
                        return;
                    }
                }

                resultat.Valeur = parametres;
            });
        }

        /// <summary>
        /// Extrait les informations des méthodes d'une expression et les stocke dans un dictionnaire
        /// de paramètres <noms, valeurs>. 
        /// </summary>
        /// <param name="methodCall">L'expression contenant la méthode</param>
        /// <returns>Résultat encapsulé</returns>
        public static Resultat<Dictionary<string, object>> ExtractionDesParametresEx(MethodCallExpression methodCall)
        {
            return Resultat<Dictionary<string, object>>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => methodCall);

                var parametres = new Dictionary<string, object>();
                var indexParam = 0;
                var lstParams = methodCall.Method.GetParameters();

                // Unlike ExtractionDesParametres, this reads the usual captured-variable shapes by
                // reflection instead of compiling them, and compiles only the other shapes.
                foreach (var param in lstParams)
                {
                    var expressionArgument = methodCall.Arguments[indexParam];
                    var memberExpression = expressionArgument as MemberExpression;
                    if (memberExpression != null)
                    {
                        // A lambda that captures a local becomes a field read on a
                        // ConstantExpression holding the closure object, so the field is read from
                        // that object.
                        var constantExpression = memberExpression.Expression as ConstantExpression;
                        if (constantExpression == null)
                        {
                            var memberExpressionObjet = memberExpression.Expression as MemberExpression;
                            if (memberExpressionObjet == null)
                            {
                                HandleUnknownExpression(methodCall, indexParam, param, parametres);
                                indexParam++;
                                continue;
                            }
                            
                            // Pour le cas suivant :
                            // (server) => GetMethodeAppelante(server.isHttps);

                            var constantExpressionObjet = memberExpressionObjet.Expression as ConstantExpression;
                            if (constantExpressionObjet == null)
                            {
                                HandleUnknownExpression(methodCall, indexParam, param, parametres);
                                indexParam++;
                                continue;
                            }

                            // Two-level case: a field or property on the closure or instance, then a
                            // field or property on that value.
                            var fieldInfo = memberExpressionObjet.Member as FieldInfo;
                            var valeurEnArgumentObjet = constantExpressionObjet.Value;
                            var valeurObjet = fieldInfo != null ? fieldInfo.GetValue(valeurEnArgumentObjet) : ((PropertyInfo)memberExpressionObjet.Member).GetValue(valeurEnArgumentObjet, null);
                            var property = memberExpression.Member as PropertyInfo;
                            // If the captured object is null, reading an instance member throws
                            // and the whole extraction fails.
                            var valeurFinale = property != null ? property.GetValue(valeurObjet, null) : ((FieldInfo)memberExpression.Member).GetValue(valeurObjet);
                            parametres.Add(param.Name, valeurFinale);
                        }
                        else
                        {
                            var fieldInfo = memberExpression.Member as FieldInfo;
                            var valeurEnArgument = constantExpression.Value;
                            var valeur = fieldInfo != null ? fieldInfo.GetValue(valeurEnArgument) : ((PropertyInfo)memberExpression.Member).GetValue(valeurEnArgument, null);
                            parametres.Add(param.Name, valeur);
                        }
                    }
                    else
                    {
                        // Literals are read straight from the expression.
                        var constantExpression = expressionArgument as ConstantExpression;
                        if (constantExpression != null)
                        {
                            var valeur = constantExpression.Value;
                            parametres.Add(param.Name, valeur);
                        }
                        else
                        {
                            // Method calls and all other shapes go through the same
                            // compile-and-invoke path.
                            var methodCallExpression = expressionArgument as MethodCallExpression;
                            if (methodCallExpression != null)
                            {
                                HandleUnknownExpression(methodCall, indexParam, param, parametres);
                            }
                            else
                            {
                                HandleUnknownExpression(methodCall, indexParam, param, parametres);
                            }
                        }
                    }
                    indexParam++;
                }

                resultat.Valeur = parametres;
            });
        }

        /// <summary>
        /// Permet d'extraire les informations de la méthode appelante.
        /// </summary>
        /// <returns>Résultat encapsulé</returns>
        public static Resultat<MethodeExecuteeInformation> GetMethodeAppelante()
        {
            // GetCurrentMethod().Name is "GetMethodeAppelante", so the method searched for as the
            // child is this method itself.
            return GetMethodeAppelante(MethodBase.GetCurrentMethod().Name, 1);
        }

        /// <summary>
        /// Permet d'extraire les informations de la méthode appelante.
        /// </summary>
        /// <param name="niveauARemonter">Niveau à remonter.</param>
        /// <returns>Résultat encapsulé</returns>
        public static Resultat<MethodeExecuteeInformation> GetMethodeAppelante(int niveauARemonter)
        {
            return GetMethodeAppelante(MethodBase.GetCurrentMethod().Name, niveauARemonter);
        }

        /// <summary>
        /// Permet d'extraire les informations de la méthode appelante.
        /// </summary>
        /// <param name="nomDeLaMethodeFille">Le nom de la méthode fille du <see cref="GetMethodeAppelante()"/>.</param>
        /// <returns>Résultat encapsulé</returns>
        public static Resultat<MethodeExecuteeInformation> GetMethodeAppelante(string nomDeLaMethodeFille)
        {
            return GetMethodeAppelante(nomDeLaMethodeFille, 1);
        }

        /// <summary>
        /// Permet d'extraire les informations de la méthode appelante.
        /// </summary>
        /// <param name="nomDeLaMethodeFille">Le nom de la méthode fille du <see cref="GetMethodeAppelante()"/>.</param>
        /// <param name="niveauARemonter">Niveau à remonter.</param>
        /// <returns>Résultat encapsulé</returns>
        public static Resultat<MethodeExecuteeInformation> GetMethodeAppelante(string nomDeLaMethodeFille, int niveauARemonter)
        {
            return Resultat<MethodeExecuteeInformation>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => nomDeLaMethodeFille);

                var methodeInfo = new MethodeExecuteeInformation();
                // ReSharper disable once UseObjectOrCollectionInitializer
                var stackTrace = new StackTrace();
                // GetFrames can return null, for example when no frames are available; without
                // frames there is no caller to report.
                var frames = stackTrace.GetFrames();
                if (frames == null)
                {
                    throw new Exception(
                        String.Format(
                            Resources.ErreurAucunePileAppelsMethodeAppelante,
                            niveauARemonter,
                            niveauARemonter > 1 ? Resources.PlurielNiveau : String.Empty,
                            nomDeLaMethodeFille
                            ));
                }

                bool isMethodeFilleTrouvee = false;

                // The last frame is never examined, which leaves room for the increment + 1
                // lookup.
                for (int increment = 0; increment < frames.Length - 1; increment++)
                {
                    MethodBase methode = frames[increment].GetMethod();
                    string nomMethode = methode.Name;
                    Type typeAppelant = methode.ReflectedType;

                    // Name and type are overwritten for every frame, so with no match the result
                    // describes the last frame examined.
                    methodeInfo.NomDeLaMethode = String.Format("{0}.{1}", typeAppelant != null ? typeAppelant.FullName : Resources.NomMethodeInconnue, nomMethode);
                    methodeInfo.TypeDeLaClasse = methode.DeclaringType;

                    if (!isMethodeFilleTrouvee)
                    {
                        // The match is on the short name only (ordinal, case-sensitive); overloads
                        // and methods of the same name in other types all count.
                        if (String.Equals(nomMethode, nomDeLaMethodeFille, StringComparison.Ordinal))
                        {
                            // On verifie que ce n'est pas une récursivité
                            if (increment + 1 < frames.Length)
                            {
                                MethodBase methodeAppelanteSuivante = frames[increment + 1].GetMethod();
                                // Over a chain of recursive or overloaded frames that share the
                                // name, the outermost one is kept. Example: frames [F, F, Caller]
                                // match at index 1.
                                if (String.Equals(methodeAppelanteSuivante.Name, nomDeLaMethodeFille, StringComparison.Ordinal))
                                {
                                    continue;
                                }
                            }

                            isMethodeFilleTrouvee = true;

                            // A level of 0 returns the child frame itself.
                            if (niveauARemonter == 0)
                            {
                                break;
                            }
                        }
                    }

                    else
                    {
                        // cas du [SafeExecute] pour une méthode
                        // cas du [LogAuxBornes] pour une méthode
                        if (
                            !String.Equals(methodeInfo.NomDeLaMethode, NOM_METHODE_SAFE_EXECUTE_ATTRIBUT, StringComparison.OrdinalIgnoreCase) &&
                            !String.Equals(methodeInfo.NomDeLaMethode, NOM_METHODE_SAFE_EXECUTE_WRAPPER, StringComparison.OrdinalIgnoreCase) &&
                            !String.Equals(methodeInfo.NomDeLaMethode, NOM_METHODE_SAFE_EXECUTE_WRAPPER_GENERIQUE, StringComparison.OrdinalIgnoreCase) &&
                            !String.Equals(methodeInfo.NomDeLaMethode, NOM_METHODE_SAFE_EXECUTE_WRAPPER_GENERIQUE_WEB, StringComparison.OrdinalIgnoreCase) &&
                            !String.Equals(methodeInfo.NomDeLaMethode, NOM_METHODE_WEB_CONTEXT_ATTRIBUT, StringComparison.OrdinalIgnoreCase) &&
                            !String.Equals(methodeInfo.NomDeLaMethode, NOM_METHODE_LOG_ATTRIBUT_POSTSHARP, StringComparison.OrdinalIgnoreCase))
                        {
                            // Applied at the first frame after the child that is not a wrapper.
                            // Example: child at 2, first user frame at 3, level 1 gives frame 3;
                            // level 2 gives frame 4. The result is capped at the last frame.
                            int numeroNiveau = increment + niveauARemonter - 1;
                            if (numeroNiveau >= frames.Length)
                            {
                                numeroNiveau = frames.Length - 1;
                            }

                            MethodBase methodeNiveauARemonter = frames[numeroNiveau].GetMethod();
                            string nomMethodeNiveauARemonter = methodeNiveauARemonter.Name;
                            Type typeAppelantNiveauARemonter = methodeNiveauARemonter.ReflectedType;

                            methodeInfo.NomDeLaMethode = String.Format("{0}.{1}", typeAppelantNiveauARemonter != null ? typeAppelantNiveauARemonter.FullName : Resources.NomMethodeInconnue, nomMethodeNiveauARemonter);
                            methodeInfo.TypeDeLaClasse = methodeNiveauARemonter.DeclaringType;
                            break;
                        }
                    }
                }

                resultat.Valeur = methodeInfo;
            });
        }

        /// <summary>
        /// Permet d'extraire le nom d'un propriété de façon sécurisée 
        /// </summary>
        /// <typeparam name="T">Objet dont la propriété fait partie.</typeparam>
        /// <param name="exp">Expression représentant la propriété dont il faut extraire le nom.</param>
        /// <returns>Le nom de la propriété sous forme de chaîne de caractère.</returns>
        public static string GetNomPropriete<T>(Expression<Func<T>> exp)
        {
            // A field or property of a value type is wrapped in a Convert node when boxed to
            // object; the cast below unwraps it. Any other body shape throws InvalidCastException.
            var body = exp.Body as MemberExpression;

            if (body == null)
            {
                var ubody = (UnaryExpression)exp.Body;
                body = ubody.Operand as MemberExpression;
            }

            if (body != null)
            {
                // A MemberExpression is always a field or a property, so this guard never fires
                // for member bodies.
                if (body.Member.MemberType != MemberTypes.Property && body.Member.MemberType != MemberTypes.Field)
                {
                    var message = String.Format("{0} est un selecteur de propriété non valide.", exp);
                    throw new ArgumentException(message);
                }
                return body.Member.Name;
            }

            // Returns an empty string when the unary operand is not a member access.
            return string.Empty;
        }

        /// <summary>
        /// Permet d'extraire le nom d'un propriété de façon sécurisée 
        /// </summary>
        /// <typeparam name="T">Objet dont la propriété fait partie.</typeparam>
        /// <param name="exp">Expression représentant la propriété dont il faut extraire le nom.</param>
        /// <returns>Le nom de la propriété sous forme de chaîne de caractère.</returns>
        public static string GetNomPropriete<T>(Expression<Func<T, object>> exp)
        {
            if (exp.NodeType != ExpressionType.Lambda)
            {
                throw new ArgumentException("Le paramètre doit être une expression Lambda valide");
            }

            var body = exp.Body as MemberExpression;

            if (body == null)
            {
                var ubody = (UnaryExpression)exp.Body;
                body = ubody.Operand as MemberExpression;
            }

            if (body != null)
            {
                if (body.Member.MemberType != MemberTypes.Property && body.Member.MemberType != MemberTypes.Field)
                {
                    var message = String.Format("{0} est un selecteur de propriété non valide.", exp);
                    throw new ArgumentException(message);
                }
                return body.Member.Name;
            }

            return string.Empty;
        }

        #region Méthodes privées

        /// <summary>
        /// Transforme une expression(représentant un argument de méthode) en l'objet qu'il représente
        /// </summary>
        /// <param name="argumentExpression">Expression qui représente l'argument</param>
        /// <returns>Résultat encapsulé</returns>
        private static Resultat<object> GetValeurDeArgument(Expression argumentExpression)
        {
            return Resultat<object>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => argumentExpression);

                // A parameterless lambda is compiled every time, which is slow compared with
                // reading the value directly.
                var getterLambda = Expression.Lambda(argumentExpression);

                var getter = getterLambda.Compile();
                resultat.Valeur = getter.DynamicInvoke();
            });
        }

        private static void HandleUnknownExpression(MethodCallExpression methodCall, int indexDuParametre, ParameterInfo param, IDictionary<string, object> collectionParametres)
        {
            var valeurArgument = GetValeurDeArgument(methodCall.Arguments[indexDuParametre]);
            if (valeurArgument.IsValid)
            {
                collectionParametres.Add(param.Name, valeurArgument.Valeur);
            }
            else
            {
                // Rethrowing loses the original stack trace; the enclosing SafeExecute records the
                // failure.
                throw valeurArgument.InnerException;
            }
        }
        #endregion

        #region Class MethodeExecuteeInformation

        /// <summary>
        /// Regroupe toutes les informations correspondant à une méthode (Nom, paramètres, etc.)
        /// </summary>
        public class MethodeExecuteeInformation
        {
            /// <summary>
            /// Le format d'un paramètre d'une méthode pour l'enregistrer dans les logs
            /// Ex. {arg1}:='123456' {arg2}:='my name'
            /// </summary>
            private const string FORMAT_PARAMETRE_LOG_METHODE = "{0}:='{1}' ";
            /// <summary>
            /// Permet de récupérer ou de définir le nom de la méthode.
            /// </summary>
            public string NomDeLaMethode { get; set; }

            /// <summary>
            /// Dictionnaire <Nom_paramètre, Valeur_paramètre> des paramètres.
            /// </summary>
            public Dictionary<string, object> Parametres { get; set; }

            /// <summary>
            /// Type de la methode.
            /// </summary>
            public Type TypeDeLaClasse { get; set; }

            /// <summary>
            /// Initialise une nouvelle instance.
            /// </summary>
            public MethodeExecuteeInformation()
            {
                Parametres = new Dictionary<string, object>();
            }

            /// <summary>
            /// Renders Name(a:='1' b:='x'), with the trailing space removed. If conversion fails,
            /// the error message takes the place of the parameter list.
            /// </summary>
            public string ToLogString()
            {
                var parametres = String.Empty;
                if (Parametres.Count > 0)
                {
                    var resultatConversion = Parametres.DictionaryToString(FORMAT_PARAMETRE_LOG_METHODE);
                    parametres = resultatConversion.IsValid && !String.IsNullOrEmpty(resultatConversion.Valeur)
                                     ? resultatConversion.Valeur.TrimEnd()
                                     : (resultatConversion.InnerException != null ? resultatConversion.InnerException.Message : String.Empty);
                }
                return String.Format("{0}({1})", NomDeLaMethode, parametres);
            }
        }

        #endregion Class MethodeExecuteeInformation
    }
}
