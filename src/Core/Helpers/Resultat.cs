using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using CyteNor.Core.BusinessTools;
using CyteNor.Core.Configuration;
using CyteNor.Core.ExceptionTools;
using CyteNor.Core.LogCore;
using CyteNor.Core.Properties;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.Helpers
{
	/// <summary>
	/// Représente le résultat d'un traitement.
	/// </summary>
	public class Resultat : IResultat
	{

		/// <summary>
		/// Lors d'un appel à <see cref="SafeExecute(Action{Resultat}, bool, bool, IModuleLog, TypeErreur, string)"/>, log toute exception rencontrée sans tenir compte du paramètre "logOnError".
		/// Cette propriété sert principalement pour du testing (avec les frameworks pour les LOG >> release/debug)
		/// </summary>
		public static bool AlwaysLogOnError { get; set; }

		/// <summary>
		/// Lors d'un appel à <see cref="SafeExecute(Action{Resultat}, bool, bool, IModuleLog, TypeErreur, string)"/>, log toute <see cref="ValidationMetierException"/> rencontrée sans tenir compte du paramètre "logOnValidationMetierError".
		/// Cette propriété sert principalement pour du testing (avec les frameworks pour les LOG >> release/debug)
		/// </summary>
		public static bool AlwaysLogOnValidationMetierError { get; set; }

		/// <summary>
		/// Defaults: ordinary exceptions are always logged whatever the caller passes,
		/// business-rule exceptions are logged only when the caller asks.
		/// </summary>
		static Resultat()
		{
			// Because this is true by default, passing logOnError false does not stop logging
			// until a caller sets this property to false.
			AlwaysLogOnError = true;
			AlwaysLogOnValidationMetierError = false;
		}

		/// <summary>
		/// Indique qu'il y a au moins une erreur métier et/ou anomalie
		/// </summary>
		public bool HasErreurMetier
		{
			// A null ValidationMetier counts as no business-rule error, so the setter may be given
			// null without breaking this property.
			get
			{
				return ValidationMetier != null && ValidationMetier.HasErrors;
			}
		}

		/// <summary>
		/// Récupère ou définit la validation métier du résultat
		/// </summary>
		public ValidationMetier ValidationMetier { get; set; }

		/// <summary>
		/// Constructeur
		/// </summary>
		public Resultat()
		{
			// Starts with an empty validation so that AjouteValidationMetier can merge into it
			// without a null check.
			ValidationMetier = new ValidationMetier();
		}

		/// <summary>
		/// Indique si le résultat est valide, en testant la présence d'une erreur
		/// </summary>
		public bool IsValid
		{
			get
			{
				// Validity depends only on the wrapped exception: business-rule errors added
				// through AjouteValidationMetier leave the result valid unless an exception is
				// also wrapped.
				return InnerException == null;
			}
		}

		/// <summary>
		/// L'exception emballée par l'objet Resultat
		/// </summary>
		public Exception InnerException { get; internal set; }

		/// <summary>
		/// Emballe l'exception en paramètre à l'intérieur du résultat
		/// </summary>
		/// <param name="resultat">Le résultat possèdant l'exception à emballer</param>
		public void EngloberException(Resultat resultat)
		{
			// Copies the other result's exception, including null, which makes this result valid
			// again.
			EngloberException(resultat.InnerException);
		}

		/// <summary>
		/// Emballe l'exception en paramètre à l'intérieur du résultat
		/// </summary>
		/// <param name="exception">L'exception à emballer</param>
		public void EngloberException(Exception exception)
		{
			// Replaces any exception already wrapped; the business-rule errors merged earlier are
			// kept.
			InnerException = exception;
			// A business-rule exception also brings its errors into ValidationMetier, so
			// HasErreurMetier becomes true along with IsValid becoming false.
			if (InnerException is ValidationMetierException)
			{
				AjouteValidationMetier(((ValidationMetierException)InnerException).ErreurMetier);
			}
		}

		/// <summary>
		/// Ajoute une validation métier au résultat
		/// </summary>
		/// <param name="resultatToAdd">Le resultat contenant une validation metier à ajouter</param>
		public void AjouteValidationMetier(Resultat resultatToAdd)
		{
			// Rejects a null result before reading its ValidationMetier.
			Check.MethodParameter.NonNull(() => resultatToAdd);
			AjouteValidationMetier(resultatToAdd.ValidationMetier);
		}

		/// <summary>
		/// Ajoute une validation métier au résultat
		/// </summary>
		/// <param name="validationMetierToAdd">La validation métier à ajouter</param>
		public void AjouteValidationMetier(ValidationMetier validationMetierToAdd)
		{
			Check.MethodParameter.NonNull(() => validationMetierToAdd);
			// Merges into the existing validation rather than replacing it, so errors from several
			// sources build up.
			ValidationMetier.AjouteValidationMetier(validationMetierToAdd);
		}

		/// <summary>
		/// Affiche la valeur du résultat
		/// </summary>
		/// <returns>une chaine représentant le résultat</returns>
		public override string ToString()
		{
			// An empty string stands in for the exception text when the result is valid.
			string exceptionMessage = IsValid ? string.Empty : InnerException.ToString();
			string retour = string.Format(Resources.ValeurResultat, IsValid ? Resources.ValeurResultatValide : Resources.ValeurResultatInvalide, exceptionMessage);

			return retour;
		}

		/// <summary>
		/// Execute du code de manière à toujours retourner un <see cref="Resultat"/>.
		/// Il est recommandé de toujours exécuter les méthodes qui retourne un <see cref="Resultat"/> à l'aide de cette méthode.
		/// </summary>
		/// <param name="codeAExecuter">Code à exécuter</param>
		/// <param name="logOnError">Spécifie si il faut logger le code à l'exception d'une <see cref="ValidationMetierException"/>.</param>
		/// <param name="logOnValidationMetierError">Spécifie si il faut logger le code à l'exception d'une <see cref="ValidationMetierException"/>.</param>
		/// <param name="nomDuModule">Nom du module dans lequel l'erreur s'est produite</param>
		/// <param name="typeErreur">Type d'erreur rencontrée. Permet de classifier les erreurs entre elle afin de mieux les comprendre et les associer.</param>
		/// <param name="codeErreur">Code de l'erreur pour classifier les erreurs. L'objectif est de les associer à un nom unique 
		/// dans un fichier ressource en vue d'une traduction.
		/// <remarks>Par exemple l'erreur 0 associé avec un fichier ressource de l'application donne un code d'erreur unique Erreur0.<br/>Un fichier ressource possède ensuite "Erreur0, Ressource traduit" pour chaque langue</remarks>.</param>
		/// <returns>retourne une instance de <see cref="Resultat"/> >> peut être une instance avec une <see cref="Exception"/> encapsulé</returns>
		public static Resultat SafeExecute(Action<Resultat> codeAExecuter, bool logOnError = true, bool logOnValidationMetierError = false, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			// The result is created before the call so the code can fill it in, and whatever it
			// wrote before throwing stays in the returned result.
			Resultat retour = new Resultat();

			try
			{
				// Every exception is caught here, so callers must check IsValid instead of relying
				// on a throw.
				codeAExecuter(retour);
			}
			catch (Exception exception)
			{
				// The exception is wrapped before logging, so the result stays invalid even when
				// logging fails.
				retour.EngloberException(exception);

				try
				{
					// Business-rule exceptions and other exceptions follow separate flags:
					// logOnError never affects a ValidationMetierException.
					bool isValidationMetierException = false;
					if (exception is ValidationMetierException) { isValidationMetierException = true; }

					if (isValidationMetierException)
					{
						if (logOnValidationMetierError || AlwaysLogOnValidationMetierError)
						{
							// The message is empty; the logged content comes from the exception
							// and the classification arguments.
							Log.Error(MessageFormat.Create(string.Empty), exception, nomDuModule, typeErreur, codeErreur);
						}
					}
					else if (logOnError || AlwaysLogOnError)
					{
						Log.Error(MessageFormat.Create(string.Empty), exception, nomDuModule, typeErreur, codeErreur);
					}
				}
				catch (Exception errorLogException)
				{
					//on ne veut pas que la méthode lance une erreur
					LogManager.EventLogWriteEntry(typeof(Resultat).FullName, string.Format(Resources.ErreurLogSafeExecute, exception, errorLogException), System.Diagnostics.EventLogEntryType.Error);
				}
			}

			// Always returns an instance: the first failure goes to the event log instead of
			// propagating.
			return retour;
		}
	}

	/// <summary>
	/// Encapsule une valeur générique de retour ainsi que les erreurs possibles dans une seule classe
	/// </summary>
	/// <typeparam name="T">Le type de la retour</typeparam>
	public class Resultat<T> : Resultat
	{

		/// <summary>
		/// Récupère ou définit la valeur retournée par la méthode
		/// </summary>
		public T Valeur { get; set; }

		/// <summary>
		/// Constructeur. Permet de spécifier en même temps
		/// </summary>
		/// <param name="valeur">valeur</param>
		public Resultat(T valeur)
		{
			// Sets only the value; the base constructor has already created the empty validation.
			Valeur = valeur;
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		public Resultat() : base()
		{

		}

		/// <summary>
		/// Affiche la valeur du résultat
		/// </summary>
		/// <returns>une chaine représentant le résultat</returns>
		public override string ToString()
		{
			string valeurString;
			if (IsValid)
			{
				// For reference types a null value prints the null text instead of calling
				// ToString; value types always print, including default values such as 0.
				if (typeof(T).IsValueType || !object.Equals(Valeur, default(T)))
				{
					// Matches only when T is exactly the non-generic IEnumerable, not List or
					// other collections, which go through ToString.
					if (typeof(T) == typeof(IEnumerable))
					{
						IEnumerable valueCollection = (IEnumerable)Valeur;
						// Enumerates the whole collection to count it; for example 1 item gives no
						// plural suffix, and 0 or 3 items add it.
						int count = valueCollection.Cast<object>().Count();

						valeurString = string.Format(Resources.ValeurResultatGeneriqueValeurListe, count, count != 1 ? Resources.ValeurResultatGeneriqueValeurListePluriel : string.Empty);
					}
					else
					{
						valeurString = Valeur.ToString();
					}
				}
				else
				{
					valeurString = Resources.ValeurResultatGeneriqueValeurNull;
				}
			}
			else
			{
				// When the result is invalid the exception text replaces the value, which is not
				// shown.
				valeurString = InnerException.ToString();
			}

			string retour = string.Format(Resources.ValeurResultatGenerique, typeof(T).Name, IsValid ? Resources.ValeurResultatGeneriqueValide : Resources.ValeurResultatGeneriqueInvalide, valeurString);

			return retour;
		}

		/// <summary>
		/// Execute du code de manière à toujours retourner un <see cref="Resultat&lt;T&gt;"/>.
		/// Il est recommandé de toujours exécuter les méthodes qui retourne un <see cref="Resultat"/> à l'aide de cette méthode.
		/// </summary>
		/// <param name="codeAExecuter">Code à exécuter</param>
		/// <param name="logOnError">Spécifie si il faut logger le code à l'exception d'une <see cref="ValidationMetierException"/>.</param>
		/// <param name="logOnValidationMetierError">Spécifie si il faut logger le code à l'exception d'une <see cref="ValidationMetierException"/>.</param>
		/// <param name="nomDuModule">Nom du module dans lequel l'erreur s'est produite</param>
		/// <param name="typeErreur">Type d'erreur rencontrée. Permet de classifier les erreurs entre elle afin de mieux les comprendre et les associer.</param>
		/// <param name="codeErreur">Code de l'erreur pour classifier les erreurs. L'objectif est de les associer à un nom unique 
		/// dans un fichier ressource en vue d'une traduction.
		/// <remarks>Par exemple l'erreur 0 associé avec un fichier ressource de l'application donne un code d'erreur unique Erreur0.<br/>Un fichier ressource possède ensuite "Erreur0, Ressource traduit" pour chaque langue</remarks>.</param>
		/// <returns>retourne une instance de <see cref="Resultat"/> >> peut être une instance avec une <see cref="Exception"/> encapsulé</returns>
		public static new Resultat<T> SafeExecute(Action<Resultat<T>> codeAExecuter, bool logOnError = true, bool logOnValidationMetierError = false, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			// Same flow as Resultat.SafeExecute, but the code receives and fills the typed result
			// so Valeur is returned with the errors.
			Resultat<T> retour = new Resultat<T>();

			try
			{
				codeAExecuter(retour);
			}
			catch (Exception exception)
			{
				retour.EngloberException(exception);

				try
				{
					bool isValidationMetierException = false;
					if (exception is ValidationMetierException) { isValidationMetierException = true; }

					if (isValidationMetierException)
					{
						// The static flags live on the base class and are shared by every result
						// type.
						if (logOnValidationMetierError || Resultat.AlwaysLogOnValidationMetierError)
						{
							Log.Error(MessageFormat.Create(string.Empty), exception, nomDuModule, typeErreur, codeErreur);
						}
					}
					else if (logOnError || Resultat.AlwaysLogOnError)
					{
						Log.Error(MessageFormat.Create(string.Empty), exception, nomDuModule, typeErreur, codeErreur);
					}
				}
				catch (Exception errorLogException)
				{
					//on ne veut pas que la méthode lance une erreur
					LogManager.EventLogWriteEntry(typeof(Resultat<T>).FullName, string.Format(Resources.ErreurLogSafeExecute, exception, errorLogException), System.Diagnostics.EventLogEntryType.Error);
				}
			}

			return retour;
		}
	}

	/// <summary>
	/// Encapsule une valeur générique de retour d'une méthode ainsi que les erreurs métiers possibles dans une seule classe. Avec la possibilité de récupérer des informations sur la requête WEB ayant appelée cette méthode
	/// </summary>
	/// <typeparam name="T">Le type de la valeur retourné par la méthode</typeparam>
	public class ResultatWeb<T> : Resultat<T>, IResultatWeb
	{

		/// <summary>
		/// Récupère ou définit  les informations WEB où cette méthode à été executé
		/// </summary>
		public ContextHttpValidationMetier ContextHttpValidationMetier { get; set; }

		/// <summary>
		/// Constructeur. Permet de spécifier en même temps
		/// </summary>
		/// <param name="valeur">valeur</param>
		public ResultatWeb(T valeur) : base(valeur)
		{
		}

		/// <summary>
		/// Constructeur
		/// </summary>
		public ResultatWeb() : base()
		{

		}

		/// <summary>
		/// Execute du code de manière à toujours retourner un <see cref="ResultatWeb&lt;T&gt;"/>.
		/// Il est recommandé de toujours exécuter les méthodes qui retourne un <see cref="ResultatWeb"/> à l'aide de cette méthode.
		/// </summary>
		/// <param name="codeAExecuter">Code à exécuter</param>
		/// <param name="logOnError">Spécifie si il faut logger le code à l'exception d'une <see cref="ValidationMetierException"/>.</param>
		/// <param name="logOnValidationMetierError">Spécifie si il faut logger le code à l'exception d'une <see cref="ValidationMetierException"/>.</param>
		/// <param name="nomDuModule">Nom du module dans lequel l'erreur s'est produite</param>
		/// <param name="typeErreur">Type d'erreur rencontrée. Permet de classifier les erreurs entre elle afin de mieux les comprendre et les associer.</param>
		/// <param name="codeErreur">Code de l'erreur pour classifier les erreurs. L'objectif est de les associer à un nom unique 
		/// dans un fichier ressource en vue d'une traduction.
		/// <remarks>Par exemple l'erreur 0 associé avec un fichier ressource de l'application donne un code d'erreur unique Erreur0.<br/>Un fichier ressource possède ensuite "Erreur0, Ressource traduit" pour chaque langue</remarks>.</param>
		/// <returns>retourne une instance de <see cref="Resultat"/> >> peut être une instance avec une <see cref="Exception"/> encapsulé</returns>
		public new static ResultatWeb<T> SafeExecute(Action<ResultatWeb<T>> codeAExecuter, bool logOnError = true, bool logOnValidationMetierError = false, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			// Same flow as the base SafeExecute; ContextHttpValidationMetier is left null unless
			// the executed code sets it.
			ResultatWeb<T> retour = new ResultatWeb<T>();

			try
			{
				codeAExecuter(retour);
			}
			catch (Exception exception)
			{
				retour.EngloberException(exception);

				try
				{
					bool isValidationMetierException = false;
					if (exception is ValidationMetierException) { isValidationMetierException = true; }

					if (isValidationMetierException)
					{
						if (logOnValidationMetierError || Resultat.AlwaysLogOnValidationMetierError)
						{
							Log.Error(MessageFormat.Create(string.Empty), exception, nomDuModule, typeErreur, codeErreur);
						}
					}
					else if (logOnError || Resultat.AlwaysLogOnError)
					{
						Log.Error(MessageFormat.Create(string.Empty), exception, nomDuModule, typeErreur, codeErreur);
					}
				}
				catch (Exception errorLogException)
				{
					//on ne veut pas que la méthode lance une erreur
					LogManager.EventLogWriteEntry(typeof(ResultatWeb<T>).FullName, string.Format(Resources.ErreurLogSafeExecute, exception, errorLogException), System.Diagnostics.EventLogEntryType.Error);
				}
			}

			return retour;
		}
	}
}
