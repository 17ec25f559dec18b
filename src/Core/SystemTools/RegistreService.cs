/*
 * Wraps Microsoft.Win32 registry access in Resultat objects: each public method runs its work
 * inside SafeExecute, fills resultat.Valeur on success and signals a missing key by throwing
 * inside that lambda. Hive-based methods choose a 32- or 64-bit view through GetRegistryView and
 * open the base key themselves, while the RegistryKey overloads work on a key the caller already
 * holds. SetValue and GetValue by hive chain OpenKey and then the key overload, closing the opened
 * key afterwards; keys returned by OpenKey and OpenSubKey stay open and the caller must close
 * them.
 */
using System;
using System.Collections.Generic;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using Microsoft.Win32;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.SystemTools
{
    public class RegistreService : IRegistreService
    {
        #region Interface IRegistreService

        #region RegistryKey

        /// <summary>
        /// Returns the subkey opened read-only or writable as asked, without disposing it. A null
        /// from OpenSubKey becomes a KeyNotFoundException naming the hive and the path.
        /// </summary>
        public Resultat<RegistryKey> OpenKey(RegistryHive hKey, string nomCle, bool accesEcriture, TypeAffichageRegistre affichageRegistre = TypeAffichageRegistre.Systeme)
        {
            return Resultat<RegistryKey>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => nomCle);

                RegistryKey cle = RegistryKey.OpenBaseKey(hKey, GetRegistryView(affichageRegistre)).OpenSubKey(nomCle, accesEcriture);

                if (cle != null)
                {
                    resultat.Valeur = cle;
                }
                else
                {
                    throw new KeyNotFoundException(String.Format("La clé {0} {1} est introuvable", hKey.ToString(), nomCle));
                }
            });
        }

        /// <summary>
        /// Answers true or false instead of failing when the path is absent; the probe key is
        /// opened read-only and disposed at the end of the using block, which accepts a null key.
        /// </summary>
        public Resultat<bool> EstCeQueLaCleExiste(RegistryHive hKey, string nomCle, TypeAffichageRegistre affichageRegistre = TypeAffichageRegistre.Systeme)
        {
            return Resultat<bool>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => nomCle);

                RegistryKey cle = null;
                using (cle = RegistryKey.OpenBaseKey(hKey, GetRegistryView(affichageRegistre)).OpenSubKey(nomCle, false))
                {
                    if (cle != null)
                    {
                        resultat.Valeur = true;
                    }
                    else
                    {
                        resultat.Valeur = false;
                    }
                }
            });
        }


        /// <summary>
        /// Permet d'obtenir une sous-clef
        /// </summary>
        public Resultat<RegistryKey> OpenSubKey(RegistryKey cleParente, string nomSousCle, bool accesEcriture)
        {
            return Resultat<RegistryKey>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => nomSousCle);

                RegistryKey cle = null;
                // A null parent or a blank name leaves cle null, so the call ends in the exception
                // branch below.
                if ((cleParente != null) && !String.IsNullOrWhiteSpace(nomSousCle))
                {
                    cle = cleParente.OpenSubKey(nomSousCle, accesEcriture);
                }

                if (cle != null)
                {
                    resultat.Valeur = cle;
                }
                else
                {
                    throw new KeyNotFoundException(String.Format("La sous clé {0} {1} est introuvable", cleParente.Name.ToString(), nomSousCle));
                }
            });
        }

        /// <summary>
        /// CreateSubKey opens the path when it already exists and otherwise creates it with any
        /// missing intermediate levels, so calling this twice leaves the registry as after one
        /// call.
        /// </summary>
        public Resultat CreateSubKey(RegistryHive hKey, string nomSousCleACreer, TypeAffichageRegistre affichageRegistre = TypeAffichageRegistre.Systeme)
        {
            return Resultat.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => nomSousCleACreer);

                using (var modifieLeRegistre = RegistryKey.OpenBaseKey(hKey, GetRegistryView(affichageRegistre)).CreateSubKey(nomSousCleACreer))
                {
                    modifieLeRegistre.Close();
                }
            });
        }
        #endregion



        #region SetValue

        /// <summary>
        /// Créé une nouvelle valeur ou modifie la valeur actuelle dans le parametre
        /// </summary>
        public Resultat SetValue(RegistryHive hKey, string nomCle, string nomParametre, object valeurDuParametre, TypeAffichageRegistre affichageRegistre  = TypeAffichageRegistre.Systeme)
        {
            return Resultat.SafeExecute(resultat =>
            {
                // Write access is needed here because RegistryKey.SetValue on a key opened
                // read-only is refused; a failed open is passed on through EngloberException
                // rather than thrown.
                var cle = this.OpenKey(hKey, nomCle, true, affichageRegistre);
                if (cle.IsValid)
                {
                    if (cle.Valeur != null)
                    {
                        var resultatSetValue = SetValue(cle.Valeur, nomParametre, valeurDuParametre);
                        if (!resultatSetValue.IsValid)
                        {
                            resultat.EngloberException(resultatSetValue);
                        }
                        // The key was opened by this method, so it is closed here whether or not
                        // the write succeeded.
                        cle.Valeur.Close();
                        cle.Valeur.Dispose();
                    }
                    else
                    {
                        throw new KeyNotFoundException(String.Format("La clé {0} {1} est introuvable", hKey.ToString(), nomCle));
                    }
                }
                else
                {
                    resultat.EngloberException(cle);
                }
            });
        }

        /// <summary>
        /// Créé une nouvelle valeur ou modifie la valeur actuelle dans le parametre
        /// </summary>
        public Resultat SetValue(RegistryKey cle, string nomParametre, object valeurDuParametre)
        {
            return Resultat.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => cle);
                Check.MethodParameter.NonNullEtNonVide(() => nomParametre);

                // RegistryKey.SetValue picks the value kind from the object's type, for example an
                // int is stored as DWord and a string as String; an existing value with the same
                // name is overwritten.
                cle.SetValue(nomParametre, valeurDuParametre);
            });
        }

        #endregion




        #region GetValue

        /// <summary>
        /// Récupère la valeur d'un paramètre dans la clé
        /// </summary>
        public Resultat<object> GetValue(RegistryHive hKey, string nomCle, string nomParametre, object valeurParDefautDuParametre, TypeAffichageRegistre affichageRegistre = TypeAffichageRegistre.Systeme)
        {
            return Resultat<object>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => nomParametre);

                // The default is stored first so that, when the key cannot be opened, the call
                // still returns valeurParDefautDuParametre with no error recorded.
                resultat.Valeur = valeurParDefautDuParametre;

                var cle = OpenKey(hKey, nomCle, false, affichageRegistre);
                if (cle.IsValid && (cle.Valeur != null))
                {
                    var valeur = GetValue(cle.Valeur, nomParametre, valeurParDefautDuParametre);
                    if (valeur.IsValid)
                    {
                        resultat.Valeur = valeur.Valeur;
                    }
                    else
                    {
                        resultat.EngloberException(valeur);
                    }

                    cle.Valeur.Close();
                    cle.Valeur.Dispose();
                }
            });
        }

        /// <summary>
        /// Récupère la valeur d'un paramètre dans la clé 
        /// </summary>
        public Resultat<object> GetValue(RegistryKey cle, string nomParametre, object valeurParDefautDuParametre)
        {
            return Resultat<object>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNull(() => cle);
                Check.MethodParameter.NonNullEtNonVide(() => nomParametre);

                // RegistryKey.GetValue returns the supplied default when no value of that name
                // exists in the key.
                resultat.Valeur = cle.GetValue(nomParametre, valeurParDefautDuParametre);
            });
        }

        #endregion 
        #endregion





        #region Méthodes privées

        /// <summary>
        /// Systeme targets the native view of the OS, so a 32-bit process on 64-bit Windows reads
        /// the 64-bit keys rather than WOW6432Node; Application uses Default, the view matching the
        /// running process; Force32Bits uses the 32-bit view on any OS.
        /// </summary>
        private RegistryView GetRegistryView(TypeAffichageRegistre affichageRegistre)
        {
            switch (affichageRegistre)
            {
                case TypeAffichageRegistre.Systeme:
                    if (Environment.Is64BitOperatingSystem)
                    {
                        return RegistryView.Registry64;
                    }
                    else
                    {
                        return RegistryView.Registry32;
                    }

                case TypeAffichageRegistre.Application:
                    return RegistryView.Default;

                case TypeAffichageRegistre.Force32Bits:
                    return RegistryView.Registry32;
            }
            // Reached only for numbers outside the three named members, which fall back to the
            // process's own view.
            return RegistryView.Default;
        }
        #endregion

        /// <summary>
        /// Systeme (1) is the default argument of every hive-based method above; the numbers matter
        /// when the enum is cast from an integer.
        /// </summary>
        public enum TypeAffichageRegistre
        {
            Application = 0,
            Systeme = 1,
            Force32Bits = 2,
        }
    }
}
