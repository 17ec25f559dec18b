/*
 * Implements ILogCore with methods that all do nothing. It is the default and closed-state target
 * of Log, so every Warn, Info, Error and Critical call has an object to reach.
 */
using CyteNor.Core.StringTools;

namespace CyteNor.Core.LogCore
{
	/// <summary>
	/// Log.SetCustomLogManager ignores an instance of this type, so handing it one leaves Log
	/// unconfigured. A real logger deriving from it would be ignored the same way.
	/// </summary>
	public class EmptyLogManager : ILogCore
	{
		#region - ILogCore -

		/// <summary>
		/// The Warn overloads drop the message, exception, calling-method expression and
		/// classification alike. Nothing is recorded or thrown.
		/// </summary>
		public void Warn(MessageFormat messageAFormater, string applicationUserId, System.Exception exception, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Warn(MessageFormat messageAFormater, System.Exception exception, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Warn(MessageFormat messageAFormater, string applicationUserId, System.Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Warn(MessageFormat messageAFormater, System.Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Warn(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		/// <summary>
		/// The Info overloads also discard their input. The overload taking a method expression
		/// sits at the end of the class.
		/// </summary>
		public void Info(MessageFormat messageAFormater, string applicationUserId, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Info(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		/// <summary>
		/// Error discards everything, so the logging of caught exceptions in Resultat.SafeExecute
		/// has no effect until Log is given a real manager.
		/// </summary>
		public void Error(MessageFormat messageAFormater, string applicationUserId, System.Exception exception, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Error(MessageFormat messageAFormater, System.Exception exception, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Error(MessageFormat messageAFormater, string applicationUserId, System.Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Error(MessageFormat messageAFormater, System.Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Error(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		/// <summary>
		/// Critical is likewise a no-op, whatever exception, module or error code is passed, null
		/// included.
		/// </summary>
		public void Critical(MessageFormat messageAFormater, string applicationUserId, System.Exception exception, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Critical(MessageFormat messageAFormater, System.Exception exception, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Critical(MessageFormat messageAFormater, string applicationUserId, System.Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Critical(MessageFormat messageAFormater, System.Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Critical(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		/// <summary>
		/// Info with a user id and a method expression ignores all of its arguments, like the
		/// others.
		/// </summary>
		public void Info(MessageFormat messageAFormater, string applicationUserId, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		#endregion - ILogCore -

		#region - ICommonLog -

		/// <summary>
		/// No history is kept, so there is nothing to purge whatever the day count.
		/// </summary>
		public void PurgeHistoriqueDesLogs(int nombreDeJourDHistorique)
		{
		}

		#endregion - ICommonLog -
	}
}
