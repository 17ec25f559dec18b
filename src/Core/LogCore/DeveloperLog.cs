/*
 * Routes developer debug messages to a swappable IDeveloperLogCore held in static state, starting
 * from a do-nothing EmptyDeveloperLogManager. SetCustomLogManager only records a manager and marks
 * the class configured. Debug calls stay silent until Activer copies that manager into the field
 * every Debug overload forwards to. Desactiver puts a do-nothing manager back, IsActif reports
 * whether a non-empty one is in use, and CloseLogger clears the configured flag so a manager can
 * be set again.
 */
using System;
using System.Linq.Expressions;
using CyteNor.Core.ValidationTools;
using CyteNor.Core.StringTools;

namespace CyteNor.Core.LogCore
{
	public class DeveloperLog
	{
		#region - Attributs -
		/// <summary>
		/// Target of every Debug overload. It holds either a do-nothing manager or the one copied
		/// in by Activer.
		/// </summary>
		internal static IDeveloperLogCore _customLogManager;
		/// <summary>
		/// Manager recorded by SetCustomLogManager, kept here until Activer switches to it.
		/// </summary>
		internal static IDeveloperLogCore _developerLogCoreConfigure;
		/// <summary>
		/// Set only when a non-empty manager has been recorded. While it is false, Activer and
		/// Desactiver do nothing and IsActif returns false.
		/// </summary>
		internal static bool _estConfigure;
		private static readonly object _lockActivation;
		#endregion - Attributs -

		#region - Constructeurs -
		static DeveloperLog()
		{
			_lockActivation = new object();
			_customLogManager = new EmptyDeveloperLogManager();
			_developerLogCoreConfigure = new EmptyDeveloperLogManager();
		}

		private DeveloperLog()
		{
		}
		#endregion - Constructeurs -

		#region - Méthodes Statiques -

		public static void Debug(MessageFormat messageAFormater, string applicationUserId, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Debug(messageAFormater, applicationUserId, methode, nomDuModule, typeErreur, codeErreur);
		}

		/// <summary>
		/// Passes an empty user id to the interface's user-id overload instead of calling its
		/// overload without one.
		/// </summary>
		public static void Debug(MessageFormat messageAFormater, Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Debug(messageAFormater, string.Empty, methode, nomDuModule, typeErreur, codeErreur);
		}

		public static void Debug(MessageFormat messageAFormater, string applicationUserId, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Debug(messageAFormater, applicationUserId, nomDuModule, typeErreur, codeErreur);
		}

		public static void Debug(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
			_customLogManager.Debug(messageAFormater, nomDuModule, typeErreur, codeErreur);
		}

		/// <summary>
		/// Swaps only when the current manager's type differs from the configured one's. For
		/// example, after Desactiver the current one is an EmptyDeveloperLogManager, so the
		/// configured manager is restored.
		/// </summary>
		internal static void Activer()
		{
			if (_estConfigure)
			{
				lock (_lockActivation)
				{
					if (_customLogManager.GetType() != _developerLogCoreConfigure.GetType())
					{
						_customLogManager = _developerLogCoreConfigure;
					}
				}
			}
		}

		/// <summary>
		/// Leaves _developerLogCoreConfigure untouched, but with the flag cleared Activer will not
		/// restore it until SetCustomLogManager is called again.
		/// </summary>
		internal static void CloseLogger()
		{
			_customLogManager = new EmptyDeveloperLogManager();
			_estConfigure = false;
		}

		internal static void Desactiver()
		{
			if (_estConfigure)
			{
				lock (_lockActivation)
				{
					if (!(_customLogManager is EmptyDeveloperLogManager))
					{
						_customLogManager = new EmptyDeveloperLogManager();
					}
				}
			}
		}

		internal static bool IsActif()
		{
			bool retour = false;
			if (_estConfigure)
			{
				lock (_lockActivation)
				{
					if (!(_customLogManager is EmptyDeveloperLogManager))
					{
						retour = true;
					}
				}
			}
			return retour;
		}

		/// <summary>
		/// Configure l'instance de <see cref="IDeveloperLogCore"/> présent par défaut dans la DLL.
		/// Le module de log DLL va utiliser par défaut l'instance <see cref="IDeveloperLogCore"/> passée en paramètre plutôt que d'utiliser celle par défaut
		/// </summary>
		/// <param name="customLogManager">Le custom <see cref="IDeveloperLogCore"/></param>
		internal static void SetCustomLogManager(IDeveloperLogCore customLogManager)
		{
			Check.MethodParameter.NonNull(() => customLogManager);

			// A second call while configured is logged through Log.Error and rejected with
			// InvalidOperationException. CloseLogger must run first to replace the manager.
			if (_estConfigure)
			{
				Log.Error(MessageFormat.Create(Properties.Resources.DeveloperLogCustomLogManagerDejaConfigure));
				throw new InvalidOperationException(Properties.Resources.DeveloperLogCustomLogManagerDejaConfigure);
			}

			// An EmptyDeveloperLogManager is accepted but changes nothing and leaves the class
			// unconfigured.
			if (!(customLogManager is EmptyDeveloperLogManager))
			{
				_developerLogCoreConfigure = customLogManager;
				_estConfigure = true;
			}
		}

		#endregion - Méthodes Statiques -
	}
}
