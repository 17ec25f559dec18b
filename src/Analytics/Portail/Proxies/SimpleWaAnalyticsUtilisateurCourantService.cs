/*
 * Keeps the current user's network credentials in a static field shared by all instances. The
 * credentials are built from an encrypted authentication token that is decrypted into a login and
 * password. A token can come from the caller, through SetCredentials, which can also store the raw
 * token under a LocalMachine registry key. It can also be reloaded from that key by
 * SetCredentialsRegistre, while GetTokenFromRegistre returns the stored token text unchanged.
 * GetCredentials returns null until one of the setters succeeds.
 */
using System;
using CyteNor.Core.Helpers;
using CyteNor.Core.SystemTools;
using CyteNor.Core.WebCore.Token;
using Microsoft.Win32;
using System.Net;
using System.Security.Cryptography;

namespace CyteNor.Analytics.Portail.Proxies
{
    public class SimpleWaAnalyticsUtilisateurCourantService : IWaAnalyticsUtilisateurCourantService
    {
        /// <summary>
        /// Name of the registry value that holds the encrypted token as given, not decrypted.
        /// </summary>
        public const string USERTOKENVALUE = "UserAnalyticsToken";
        /// <summary>
        /// Subkey path under LocalMachine where the token value is written and read.
        /// </summary>
        public const string GENAPIKEY = @"Software\Cytenor";

        private static readonly object _credentialsLockObject = new object();
        private static ICredentials _credentials;


        public ICredentials GetCredentials()
        {
            lock (_credentialsLockObject)
            {
                return _credentials;
            }
        }

        /// <summary>
        /// A blank token, or one that fails to decrypt or decrypts to null, leaves the previous
        /// credentials unchanged and writes nothing to the registry.
        /// </summary>
        public static void SetCredentials(string tokenAuthentification, bool sauvegarderEnRegistre = false)
        {
            lock (_credentialsLockObject)
            {
                if (!string.IsNullOrWhiteSpace(tokenAuthentification))
                {
                    var tokenAuthentificationDecrypte = TokenAuthentification.Decrypt(tokenAuthentification);
                    if (tokenAuthentificationDecrypte.IsValid && tokenAuthentificationDecrypte.Valeur != null)
                    {
                        _credentials = new NetworkCredential(tokenAuthentificationDecrypte.Valeur.Login, tokenAuthentificationDecrypte.Valeur.Password);
                        // The registry write happens only after the credentials were set, and it
                        // runs inside the lock; any exception is swallowed, so a failed save
                        // leaves the new credentials in place.
                        if (sauvegarderEnRegistre)
                        {
                            try
                            {
                                var registreService = new RegistreService();
                                // If the existence check is invalid, nothing is created or
                                // written; if the key is missing, it is created before it is
                                // opened for writing.
                                Resultat<bool> existeKeyMachine = registreService.EstCeQueLaCleExiste(RegistryHive.LocalMachine, GENAPIKEY, RegistreService.TypeAffichageRegistre.Systeme);
                                if (existeKeyMachine.IsValid)
                                {
                                    if (!existeKeyMachine.Valeur)
                                    {
                                        registreService.CreateSubKey(RegistryHive.LocalMachine, GENAPIKEY, RegistreService.TypeAffichageRegistre.Systeme);
                                    }

                                    Resultat<RegistryKey> keyCytenor = registreService.OpenKey(RegistryHive.LocalMachine, GENAPIKEY, true, RegistreService.TypeAffichageRegistre.Systeme);
                                    if (keyCytenor.IsValid && keyCytenor.Valeur != null)
                                    {
                                        // Stores the original encrypted token text, so
                                        // SetCredentialsRegistre can run the same decryption
                                        // later.
                                        keyCytenor.Valeur.SetValue(USERTOKENVALUE, tokenAuthentification);
                                        keyCytenor.Valeur.Close();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //Do nothing
                            }
                        }
                    }
                }
            }
            

            }

        /// <summary>
        /// Returns true only when a token was read from the registry and decrypted into
        /// credentials. A missing key, a blank value, a failed decryption or any exception gives
        /// false and leaves the existing credentials as they were.
        /// </summary>
        public static bool SetCredentialsRegistre()
        {
            var isSuccess = false;


            lock (_credentialsLockObject)
            {
                try
                {
                var registreService = new RegistreService();
                    Resultat<bool> existeKeyMachine = registreService.EstCeQueLaCleExiste(RegistryHive.LocalMachine, GENAPIKEY, RegistreService.TypeAffichageRegistre.Systeme);

                if (existeKeyMachine.IsValid && existeKeyMachine.Valeur)
                {
                    // Opened read-only and closed before the token is decrypted.
                    Resultat<RegistryKey> keyCytenor = registreService.OpenKey(RegistryHive.LocalMachine, GENAPIKEY, false, RegistreService.TypeAffichageRegistre.Systeme);

                    if (keyCytenor.IsValid && keyCytenor.Valeur != null)
                    {
                        var valeurRegistre = keyCytenor.Valeur.GetValue(USERTOKENVALUE);
                        keyCytenor.Valeur.Close();
                        var valeur = valeurRegistre.ToString();
                        if (!string.IsNullOrWhiteSpace(valeur)) {

                            var tokenAuthentificationDecrypte = TokenAuthentification.Decrypt(valeur);
                            if (tokenAuthentificationDecrypte.IsValid && tokenAuthentificationDecrypte.Valeur != null) {
                                _credentials = new NetworkCredential(tokenAuthentificationDecrypte.Valeur.Login, tokenAuthentificationDecrypte.Valeur.Password);
                                isSuccess = true;
                            }

                        }
                    }
                }

            }
                catch (Exception)
                {
                    //Do nothing
                }
            }

            return isSuccess;
        }
        
        /// <summary>
        /// Unlike the two setters, this takes no lock and catches no exceptions. It returns
        /// string.Empty when the key or value is missing or blank.
        /// </summary>
        public static string GetTokenFromRegistre()
        {

            var registreService = new RegistreService();
            Resultat<bool> existeKeyMachine = registreService.EstCeQueLaCleExiste(RegistryHive.LocalMachine, GENAPIKEY, RegistreService.TypeAffichageRegistre.Systeme);

            if (existeKeyMachine.IsValid && existeKeyMachine.Valeur)
            {
                Resultat<RegistryKey> keyCytenor = registreService.OpenKey(RegistryHive.LocalMachine, GENAPIKEY, false, RegistreService.TypeAffichageRegistre.Systeme);

                if (keyCytenor.IsValid && keyCytenor.Valeur != null)
                {
                    // Convert.ToString turns a missing (null) value into an empty string, so the
                    // blank check below catches it.
                    var valeur = Convert.ToString(keyCytenor.Valeur.GetValue(USERTOKENVALUE));
                    keyCytenor.Valeur.Close();
                    if (!string.IsNullOrWhiteSpace(valeur))
                    {
                        return valeur;
                    }
                }
            }
            return string.Empty;

        }

    }
}
