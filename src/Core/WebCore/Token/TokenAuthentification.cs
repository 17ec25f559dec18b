/*
 * Turns a login and password into a Base64 token and back, using Triple DES keyed by the MD5 hash
 * of a fixed pass phrase. Callers go through Create or Decrypt, which check their arguments and
 * run the private constructors inside Resultat.SafeExecute. They then read Login, Password and
 * TokenEncrypte from the returned value. The encrypting constructor fills TokenEncrypte from Login
 * and Password, and the decrypting one does the reverse. Both directions build the same key and
 * cipher settings, so a token round-trips only while PASS_PHRASE, the separator and those settings
 * agree.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using CyteNor.Core.Helpers;
using CyteNor.Core.LogCore;
using CyteNor.Core.ValidationTools;

namespace CyteNor.Core.WebCore.Token
{
    public class TokenAuthentification
    {
        #region Properties

        /// <summary>
        /// Joins login and password in the plaintext. A login or password that itself contains this
        /// sequence splits into more than two parts on decryption, and the token is then rejected.
        /// </summary>
        public const string ENCRYPT_ITEM_SEPARATOR = "¤~¤";

        /// <summary>
        /// Hashed with MD5 to form the Triple DES key in both directions; changing it makes every
        /// token issued earlier undecryptable.
        /// </summary>
        public const string PASS_PHRASE = "PASS_PHRASE_PLACEHOLDER";

        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Représentation sous forme de string du token encrypté
        /// </summary>
        public string TokenEncrypte { get; set; }
        #endregion

        /// <summary>
        /// Reached only through Create; Login and Password are set first because EncryptToken reads
        /// them.
        /// </summary>
        private TokenAuthentification(String login, String password)
        {
            Login = login;
            Password = password;
            EncryptToken();
        }

        /// <summary>
        /// Reached only through Decrypt; keeps the given string as TokenEncrypte and takes Login
        /// and Password from its decrypted contents, or throws.
        /// </summary>
        private TokenAuthentification(String tokenEncrypte)
        {
            TokenEncrypte = tokenEncrypte;
            DecryptToken(tokenEncrypte);
        }

        #region Method
        /// <summary>
        /// Méthode permettant de décoder le token
        /// </summary>
        /// <param name="tokenEncrypte">Le token de connexion</param>
        private void DecryptToken(string tokenEncrypte)
        {
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();

            // MD5 yields 16 bytes, which Triple DES accepts as a key; ECB and PKCS7 must match the
            // settings in EncryptToken for decryption to succeed.
            byte[] keyInBytes = md5CryptoServiceProvider.ComputeHash(utf8Encoding.GetBytes(PASS_PHRASE)); //Compute MD5 hash
            TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider
            {
                Key = keyInBytes,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };


            // A string that is not valid Base64 throws FormatException here, before the try block
            // runs.
            byte[] toEncryptArray = Convert.FromBase64String(tokenEncrypte);
            byte[] resultArray;
            try
            {
                ICryptoTransform cryptoTransform = tripleDESCryptoServiceProvider.CreateDecryptor();
                // A different key or a damaged token normally fails the PKCS7 padding check and
                // throws CryptographicException.
                resultArray = cryptoTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            }
            finally
            {
                // Runs whether or not decryption throws, releasing both providers.
                tripleDESCryptoServiceProvider.Clear();
                md5CryptoServiceProvider.Clear();
            }

            string decrypted = utf8Encoding.GetString(resultArray);
            if (!string.IsNullOrWhiteSpace(decrypted))
            {
                string[] splitable = decrypted.Split(new[]{ ENCRYPT_ITEM_SEPARATOR }, StringSplitOptions.None);

                // Exactly two parts are accepted, e.g. "user¤~¤pwd" gives login "user" and
                // password "pwd". One part, three parts or an empty plaintext all fall through to
                // the exception.
                if (splitable.Length==2)
                {
                    Login = splitable[0];
                    Password = splitable[1];
                    return;
                }
            }

            throw new ArgumentException("Le token encrypté n'est pas valide");
        }

        /// <summary>
        /// Méthode permettant de crypter la composition du token.
        /// </summary>
        private void EncryptToken()
        {
            UTF8Encoding utf8Encoding = new UTF8Encoding();
            MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();

            byte[] keyInBytes = md5CryptoServiceProvider.ComputeHash(utf8Encoding.GetBytes(PASS_PHRASE)); //Compute MD5 hash
            TripleDESCryptoServiceProvider tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider
            {
                Key = keyInBytes,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            // The plaintext is the UTF-8 bytes of login, separator and password, the exact layout
            // DecryptToken splits apart again.
            byte[] toEncryptArray = utf8Encoding.GetBytes(string.Format("{0}{1}{2}", Login, ENCRYPT_ITEM_SEPARATOR, Password));
            byte[] resultArray;
            try
            {
                ICryptoTransform cryptoTransform = tripleDESCryptoServiceProvider.CreateEncryptor();
                resultArray = cryptoTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            }
            finally
            {
                tripleDESCryptoServiceProvider.Clear();
                md5CryptoServiceProvider.Clear();
            }

            // Base64 lets the ciphertext travel as text, and DecryptToken expects exactly this
            // form.
            TokenEncrypte = Convert.ToBase64String(resultArray);
        }
        #endregion

        #region Static members

        /// <summary>
        /// Methode permettant de créer un objet TokenAuthentification
        /// </summary>
        /// <param name="login">Le login</param>
        /// <param name="password">Le mot de passe</param>
        /// <returns>Le  token</returns>
        public static Resultat<TokenAuthentification> Create(string login, string password)
        {
            return Resultat<TokenAuthentification>.SafeExecute(resultat =>
            {
                // Login must be non-null and non-empty, while the password only has to be
                // non-null, so an empty password is allowed.
                Check.MethodParameter.NonNullEtNonVide(() => login);
                Check.MethodParameter.NonNull(() => password);
                resultat.Valeur = new TokenAuthentification(login, password);
            },
            true, false, null, TypeErreur.Code, LogManager.CODE_ERREUR_PAR_DEFAUT);
        }

        /// <summary>
        /// Méthode permettant de decoder le token passe en paramètre
        /// </summary>
        /// <param name="tokenEncrypte">Le token encodé à decoder</param>
        /// <returns></returns>
        public static Resultat<TokenAuthentification> Decrypt(string tokenEncrypte)
        {
            return Resultat<TokenAuthentification>.SafeExecute(resultat =>
            {
                Check.MethodParameter.NonNullEtNonVide(() => tokenEncrypte);
                // The constructor throws on any malformed token, so Valeur is assigned only when
                // Login and Password were recovered.
                resultat.Valeur = new TokenAuthentification(tokenEncrypte);
            },
            true, false, null, TypeErreur.Code, LogManager.CODE_ERREUR_PAR_DEFAUT);
        }

        #endregion
    }
}
