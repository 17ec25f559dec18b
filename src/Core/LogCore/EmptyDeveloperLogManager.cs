/*
 * Implements IDeveloperLogCore with empty bodies, so DeveloperLog always has a target to forward
 * Debug calls to while no real manager is active.
 */
using CyteNor.Core.StringTools;

namespace CyteNor.Core.LogCore
{
	/// <summary>
	/// DeveloperLog tests for this type to decide whether logging is active, so a real manager
	/// deriving from it would be treated as empty.
	/// </summary>
	public class EmptyDeveloperLogManager : IDeveloperLogCore
	{
		public void Debug(MessageFormat messageAFormater, string applicationUserId, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Debug(MessageFormat messageAFormater, System.Linq.Expressions.Expression<System.Action> methode, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Debug(MessageFormat messageAFormater, string applicationUserId, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		public void Debug(MessageFormat messageAFormater, IModuleLog nomDuModule = null, TypeErreur typeErreur = TypeErreur.Code, string codeErreur = LogManager.CODE_ERREUR_PAR_DEFAUT)
		{
		}

		#region ICommonLog Membres

		/// <summary>
		/// Purging is also a no-op, and the day count is ignored whatever its value.
		/// </summary>
		public void PurgeHistoriqueDesLogs(int nombreDeJourDHistorique)
		{
		}

		#endregion
	}
}
