using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using Castle.MicroKernel.Registration;
using CyteNor.Core.ValidationTools;
using CyteNor.Core.Web.Client.HttpRequest;
using Castle.Windsor;

namespace CyteNor.Core.Configuration
{
    /// <summary>
    /// Fluent configuration entry point: each method returns this so calls can be chained. All
    /// state set here lives in static members, so it applies to every service in the process,
    /// whichever instance set it.
    /// </summary>
    [ComVisible(true)]
    public class WebClientConfiguration
    {
        /// <summary>
        /// Volatile because these flags are written once at configuration time and read by the HTTP
        /// services from any thread.
        /// </summary>
        private static volatile bool _logSiErreurClient;
        private static volatile bool _logSiErreurServeur;

        #region Public methodes
        public WebClientConfiguration Configure(IWindsorContainer container)
        {
            // Registers the four HTTP services in the given Windsor container; the license and
            // logging flags are not part of this and are set separately.
            container.Register(Component.For<IRequestService>().ImplementedBy<RequestService>());
            container.Register(Component.For<IDownloadService>().ImplementedBy<DownloadService>());
            container.Register(Component.For<IUploadService>().ImplementedBy<UploadService>());
            container.Register(Component.For<IUrlHelpersService>().ImplementedBy<UrlHelpersService>());
            return this;
        }

        /// <summary>
        /// Cette donnée est utilisée pour se connecter à l'API.
        /// </summary>
        /// <param name="licence"></param>
        public WebClientConfiguration SetLicence(string licence)
        {
            // A null or empty license is rejected. Services add the "CleLicence" header only when
            // this value is not blank.
            Check.MethodParameter.NonNullEtNonVide(() => licence);
            RequestService.Licence = licence;
            return this;
        }

        /// <summary>
        /// Cette fonction sert à accepter un certificat non signé (auto-signé) : le nom du serveur reste vérifié.
        /// </summary>
        public WebClientConfiguration DisableUnsignedSSLCertificateCheck()
        {
            // The delegate is built once and kept, so repeated calls install the same instance.
            if (_certificateCallback == null)
            {
                // Accepts a certificate when there is no error at all, or when the only error is a
                // chain error whose statuses are all UntrustedRoot. A host name mismatch adds
                // another flag, so the comparison fails and the certificate is rejected. An empty
                // ChainStatus satisfies All().
                _certificateCallback = (sender, certificat, chaine, erreurs) => erreurs == SslPolicyErrors.None
                    || (erreurs == SslPolicyErrors.RemoteCertificateChainErrors && chaine.ChainStatus.All(statut => statut.Status == X509ChainStatusFlags.UntrustedRoot));
            }
            // ServicePointManager is process-wide: this affects every HttpWebRequest in the
            // application, not just these services.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = _certificateCallback;
            return this;
        }

        /// <summary>
        /// Cette méthode sert à indiquer si un log d'erreur doit être loggé par votre logger dès qu'une erreur de type client (code entre 400 et 499) ou de type serveur est retournée.
        /// </summary>
        public WebClientConfiguration ConfigureLog(bool doitLoggerSiErreurClient, bool doitLoggerSiErreurServeur)
        {
            // Read through LogSiErreurClient/LogSiErreurServeur when a WebException is handled;
            // both are false until this is called.
            _logSiErreurClient = doitLoggerSiErreurClient;
            _logSiErreurServeur = doitLoggerSiErreurServeur;
            return this;
        }
        #endregion

        #region Public properties
        public static bool LogSiErreurClient
        {
            get { return _logSiErreurClient; }
        }

        public static bool LogSiErreurServeur
        {
            get { return _logSiErreurServeur; }
        }
        #endregion

        #region Private fields
        private static RemoteCertificateValidationCallback _certificateCallback;
        #endregion
    }
}
