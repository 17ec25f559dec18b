/*
 * Declares registry access in two forms. One takes a hive and key path, with an optional registry
 * view defaulting to TypeAffichageRegistre.Systeme. The other takes an already opened RegistryKey.
 * Every result is wrapped in Resultat or Resultat<T>.
 */
using Microsoft.Win32;
using CyteNor.Core.Helpers;

namespace CyteNor.Core.SystemTools
{
    /// <summary>
    /// Lecture et écriture de la base de registre.
    /// </summary>
    public interface IRegistreService
    {
        /// <summary>
        /// The RegistryKey inside the result is what the RegistryKey-taking overloads below work
        /// on. accesEcriture decides whether it is opened for writing.
        /// </summary>
        Resultat<RegistryKey> OpenKey(RegistryHive hKey, string nomCle, bool accesEcriture, RegistreService.TypeAffichageRegistre affichageRegistre = RegistreService.TypeAffichageRegistre.Systeme);

        Resultat<bool> EstCeQueLaCleExiste(RegistryHive hKey, string nomCle, RegistreService.TypeAffichageRegistre affichageRegistre = RegistreService.TypeAffichageRegistre.Systeme);

        /// <summary>
        /// Opens a child of a key already held, so a nested path can be walked from one OpenKey
        /// result.
        /// </summary>
        Resultat<RegistryKey> OpenSubKey(RegistryKey cleParente, string nomSousCle, bool accesEcriture);

        Resultat CreateSubKey(RegistryHive hKey, string nomSousCleACreer, RegistreService.TypeAffichageRegistre affichageRegistre = RegistreService.TypeAffichageRegistre.Systeme);

        Resultat SetValue(RegistryHive hKey, string nomCle, string nomParametre, object valeurDuParametre, RegistreService.TypeAffichageRegistre affichageRegistre = RegistreService.TypeAffichageRegistre.Systeme);

        Resultat SetValue(RegistryKey cle, string nomParametre, object valeurDuParametre);

        /// <summary>
        /// Takes a default value next to the parameter name. The key-based overload below takes the
        /// same three inputs without hive or view.
        /// </summary>
        Resultat<object> GetValue(RegistryHive hKey, string nomCle, string nomParametre, object valeurParDefautDuParametre, RegistreService.TypeAffichageRegistre affichageRegistre = RegistreService.TypeAffichageRegistre.Systeme);

        Resultat<object> GetValue(RegistryKey cle, string nomParametre, object valeurParDefautDuParametre);
    }
}
