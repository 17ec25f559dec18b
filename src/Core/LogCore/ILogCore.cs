/*
 * Declares the application logger's Warn, Info, Error and Critical entry points. Warn, Error and
 * Critical each offer the same five overload shapes, while Info has only two. Every overload ends
 * with the same optional module, error type and error code, defaulting to null, TypeErreur.Code
 * and LogManager.CODE_ERREUR_PAR_DEFAUT.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.StringTools;

namespace CyteNor.Core.LogCore
{
	/// <summary>
	/// Logger applicatif appelé par <see cref="Log"/>.
	/// </summary>
	public interface ILogCore : ICommonLog
	{
		/// <summary>
		/// The five shapes are: user id with exception and method; exception with method; user id
		/// with exception; exception alone; message alone. Error and Critical repeat them exactly.
		/// </summary>
		void Warn(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Warn(MessageFormat messageAFormater, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Warn(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		/// <summary>
		/// A call like Warn(msg, ex) binds here because an Exception is not an IModuleLog. A bare
		/// null as second argument matches both this overload and the message-only one, so it must
		/// be cast to pick one.
		/// </summary>
		void Warn(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		/// <summary>
		/// For Warn, a user id can only be passed together with an exception. No overload takes
		/// just a message and a user id.
		/// </summary>
		void Warn(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		/// <summary>
		/// Info takes neither an exception nor a method expression. Its two overloads differ only
		/// by the application user id.
		/// </summary>
		void Info(MessageFormat messageAFormater, string applicationUserId, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Info(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		/// <summary>
		/// Error follows the same five shapes as Warn, in the same order.
		/// </summary>
		void Error(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Error(MessageFormat messageAFormater, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Error(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Error(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Error(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		/// <summary>
		/// Critical follows the same five shapes as Warn and Error.
		/// </summary>
		void Critical(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Critical(MessageFormat messageAFormater, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Critical(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Critical(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
		void Critical(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT);
	}
}
