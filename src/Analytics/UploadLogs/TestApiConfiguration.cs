/*
 * Fluent setup for the container and for the simple services that supply user and server context.
 * ConfigureIoC builds a Windsor container with typed factories, core services and proxies, passes
 * it to the core web-client configuration, and can make it the global service locator.
 * SetUtilisateur and SetUrlServeur then store a token and a base URL through static setters. Each
 * method returns this, so the calls chain.
 */
using Castle.Facilities.TypedFactory;
using Castle.Windsor;
using CommonServiceLocator.WindsorAdapter;
using CyteNor.Analytics.Portail.Proxies;
using CyteNor.Core.Configuration;
using CyteNor.Core.WebCore.Token;
using CommonServiceLocator;

namespace CyteNor.Analytics.UploadLogs
{
    public class TestApiConfiguration
    {
        public TestApiConfiguration ConfigureIoC(bool setServiceLocator = true)
        {
            // The typed-factory facility is added before the registrations, so factory interfaces
            // among them can be resolved.
            _container = new WindsorContainer().AddFacility<TypedFactoryFacility>()
                                                .ConfigureServicesCore()
                                                .ConfigureProxies();

            CoreConfiguration.Create()
                                        .WebClient()
                                        .Configure(_container)
                                        .SetLicence(@"YOUR_LICENCE_KEY");
            
            // Upload resolves its proxies through ServiceLocator.Current, so passing false leaves
            // that lookup without this container.
            if (setServiceLocator)
            {
                ServiceLocator.SetLocatorProvider(() => new WindsorServiceLocator(_container));
            }
            
            return this;
        }


        public TestApiConfiguration SetUtilisateur(string login, string password)
        {
            // A token is built from the login and password, and only its encrypted form is stored.
            SimpleWaAnalyticsUtilisateurCourantService.SetCredentials(TokenAuthentification.Create(login, password).Valeur.TokenEncrypte);

            return this;
        }

        public TestApiConfiguration SetUrlServeur(string url)
        {
            SimpleWaAnalyticsContexteServeurService.SetUrl(url);

            return this;
        }


        /// <summary>
        /// Null until ConfigureIoC sets it.
        /// </summary>
        private IWindsorContainer _container;

        public IWindsorContainer Container
        {
            get { return _container; }
        }
    }
}
