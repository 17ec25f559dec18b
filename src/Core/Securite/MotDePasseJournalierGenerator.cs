/*
 * Derives a daily code: today's UTC date is formatted with a custom date pattern, UTF-8 encoded
 * and hashed with SHA-256, and the first four hash bytes become the result.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CyteNor.Core.Securite
{
    public static class MotDePasseJournalierGenerator
    {
        private const string PATTERN = "ddS*MME*yyyyL";
        public static string Generate()
        {
            UTF8Encoding encoding = new UTF8Encoding();
            DateTime now = DateTime.UtcNow.Date;
            string aHasher = now.ToString(PATTERN);
            byte[] clearBytes = encoding.GetBytes(aHasher);
            byte[] hashedBytes = SHA256.Create().ComputeHash(clearBytes);
            string uniqueCaractere = string.Empty;
            // Four bytes at two uppercase hex digits each give eight characters; leading bytes 0A,
            // FF, 03, 7C yield "0AFF037C".
            for (int i = 0; i < hashedBytes.Length && i < 4; i++)
            {
                uniqueCaractere += string.Format("{0:X2}", hashedBytes[i]);
            }
            return uniqueCaractere;
        }
    }
}
