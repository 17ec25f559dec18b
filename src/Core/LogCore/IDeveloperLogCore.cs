/*
 * Declares the developer logger's Debug entry points as four overloads. They are formed by
 * optionally adding an application user id, an Expression<Action> naming the method, or both.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.StringTools;

namespace CyteNor.Core.LogCore
{
	/// <summary>
	/// Logger développeur appelé par <see cref="DeveloperLog"/>.
	/// </summary>
	public interface IDeveloperLogCore : ICommonLog
	{
		/// <summary>
		/// Every overload defaults the module to null, the error type to TypeErreur.Code and the
		/// error code to LogManager.CODE_ERREUR_PAR_DEFAUT. The method argument is an expression
		/// tree built from a lambda such as () =&gt; Foo(), not a delegate that gets run.
		/// </summary>
		void Debug(MessageFormat messageAFormater, string applicationUserId, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Debug(MessageFormat messageAFormater, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Debug(MessageFormat messageAFormater, string applicationUserId, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Debug(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
	}
}
