/*
 * Posts log files to the analytics server. The static constructor runs the bootstrapper once.
 * PostDocument then lazily resolves the proxies aggregate from the service locator and sends a DTO
 * carrying the file path and its MD5 hash as uppercase hex. It throws if the server result is
 * invalid.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using CyteNor.Analytics.Portail.Proxies;
using CyteNor.Analytics.Portail.Ressource;
using CyteNor.Core.Helpers;
using CommonServiceLocator;

namespace CyteNor.Analytics.UploadLogs
{
    public class Upload
    {
        /// <summary>
        /// Runs once, before the first use of any Upload member.
        /// </summary>
        static Upload()
        {
            Bootstrapper.Instance.Init();
        }

        private static IAnalyticsServeurProxies proxies;

        public static void PostDocument(string filePath)
        {
            // Resolved on the first call and reused on later calls.
            if (proxies == null)
            {
                proxies = ServiceLocator.Current.GetInstance<AnalyticsServeurProxies>();
            }
            var upload = new UploadDocumentDto()
                {
                    IdDocument = 1,
                    Md5 = BitConverter.ToString(GetMd5File(filePath)).Replace("-", string.Empty),
                    CheminSource = filePath
                };

            var resultat = proxies.Logs.Post(upload);
            if (!resultat.IsValid)
                throw new Exception(string.Format("Fail to post document {0}", filePath));
        }

        public static byte[] GetMd5File(string filename)
        {
            using (var md5 = MD5.Create())
            {
                // The file is streamed into the hash rather than loaded whole, and both the stream
                // and the hasher are disposed afterwards.
                using (var stream = File.OpenRead(filename))
                {
                    return md5.ComputeHash(stream);
                }
            }
        }
    }
}
