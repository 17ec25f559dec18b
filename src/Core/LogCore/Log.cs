/*
 * Provides static Warn, Info, Error and Critical entry points that forward each call, arguments
 * unchanged, to one ILogCore held in a static field. That field starts as an EmptyLogManager, so
 * logging is silent until SetCustomLogManager installs a real manager, which takes effect at once.
 * A second installation is refused while configured. CloseLogger restores the do-nothing manager
 * and clears the flag so another one can be set. Resultat.SafeExecute and
 * DeveloperLog.SetCustomLogManager both send errors through Error here.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.StringTools;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.LogCore
{
	public class Log
	{
		#region - Attributs -
		/// <summary>
		/// Target of every static method. It starts as an EmptyLogManager and is replaced by
		/// SetCustomLogManager and CloseLogger.
		/// </summary>
		internal static ILogCore _customLogManager;
		/// <summary>
		/// True once a non-empty manager has been installed. It stops that manager from being
		/// replaced a second time.
		/// </summary>
		internal static bool _estConfigure;
		#endregion - Attributs -

		#region - Constructeurs -

		/// <summary>
		/// Runs before the first use of Log, so a call made before any configuration reaches the
		/// do-nothing manager rather than a null field.
		/// </summary>
		static Log()
		{
			_customLogManager = new EmptyLogManager();
		}

		/// <summary>
		/// Private constructor, because the class is used only through its static members.
		/// </summary>
		private Log()
		{
		}

		#endregion - Constructeurs -

		#region - Méthodes Statiques -

		/// <summary>
		/// Each overload passes its arguments straight through to the matching overload of the
		/// manager. Module, error type and code take their defaults at the call site when the
		/// caller leaves them out.
		/// </summary>
		public static void Error(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Error(messageAFormater, applicationUserId, exception, methode, nomDuModule, typeErreur, codeErreur);
		}

		public static void Error(MessageFormat messageAFormater, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Error(messageAFormater, exception, methode, nomDuModule, typeErreur, codeErreur);
		}

		public static void Error(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Error(messageAFormater, applicationUserId, exception, nomDuModule, typeErreur, codeErreur);
		}

		public static void Error(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Error(messageAFormater, exception, nomDuModule, typeErreur, codeErreur);
		}

		/// <summary>
		/// This overload takes no exception, so only the formatted message and its classification
		/// reach the manager.
		/// </summary>
		public static void Error(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Error(messageAFormater, nomDuModule, typeErreur, codeErreur);
		}

		public static void Critical(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Critical(messageAFormater, applicationUserId, exception, methode, nomDuModule, typeErreur, codeErreur);
		}

		public static void Critical(MessageFormat messageAFormater, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Critical(messageAFormater, exception, methode, nomDuModule, typeErreur, codeErreur);
		}

		public static void Critical(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Critical(messageAFormater, applicationUserId, exception, nomDuModule, typeErreur, codeErreur);
		}

		public static void Critical(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Critical(messageAFormater, exception, nomDuModule, typeErreur, codeErreur);
		}

		public static void Critical(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Critical(messageAFormater, nomDuModule, typeErreur, codeErreur);
		}

		public static void Info(MessageFormat messageAFormater, string applicationUserId, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Info(messageAFormater, applicationUserId, nomDuModule, typeErreur, codeErreur);
		}

		public static void Info(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Info(messageAFormater, nomDuModule, typeErreur, codeErreur);
		}

		public static void Warn(MessageFormat messageAFormater, string applicationUserId, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Warn(messageAFormater, applicationUserId, exception, methode, nomDuModule, typeErreur, codeErreur);
		}

		public static void Warn(MessageFormat messageAFormater, Exception exception, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Warn(messageAFormater, exception, methode, nomDuModule, typeErreur, codeErreur);
		}

		public static void Warn(MessageFormat messageAFormater, string applicationUserId, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Warn(messageAFormater, applicationUserId, exception, nomDuModule, typeErreur, codeErreur);
		}

		public static void Warn(MessageFormat messageAFormater, Exception exception, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Warn(messageAFormater, exception, nomDuModule, typeErreur, codeErreur);
		}

		public static void Warn(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Warn(messageAFormater, nomDuModule, typeErreur, codeErreur);
		}
			
		#endregion - Méthodes Statiques -

		#region - Méthodes internes -

		/// <summary>
		/// Reverts to a do-nothing manager and clears the flag. After this call logging is silent
		/// and SetCustomLogManager may be called again.
		/// </summary>
		internal static void CloseLogger()
		{
            _customLogManager = new EmptyLogManager();
			_estConfigure = false;
		}


		/// <summary>
		/// Configure l'instance de <see cref="ILogCore"/> présent par défaut dans la DLL.
		/// Le module de log DLL va utiliser par défaut l'instance <see cref="ILogCore"/> passée en paramètre plutôt que d'utiliser celle par défaut
		/// </summary>
		/// <param name="customLogManager">Le custom <see cref="ILogCore"/></param>
		internal static void SetCustomLogManager(ILogCore customLogManager)
		{
			Check.MethodParameter.NonNull(() => customLogManager);

			// A second call while configured reports the problem through the manager already
			// installed, then throws InvalidOperationException, so the existing manager stays in
			// place.
			if (_estConfigure)
			{
                _customLogManager.Error(MessageFormat.Create(Properties.Resources.LogCustomLogManagerDejaConfigure));
				throw new InvalidOperationException(Properties.Resources.LogCustomLogManagerDejaConfigure);
			}

			// An EmptyLogManager is accepted without error but ignored, leaving Log unconfigured
			// so a real manager can still be set later.
			if (!(customLogManager is EmptyLogManager))
			{
				_customLogManager = customLogManager;
				_estConfigure = true;
			}
		}

		#endregion - Méthodes internes -
	}
}
