/*
 * Extension methods that fill a Windsor container and are chained by
 * TestApiConfiguration.ConfigureIoC. The first registers the container itself and the current-user
 * and server-context services. The second registers the proxy classes and the
 * AnalyticsServeurProxies aggregate.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using CyteNor.Analytics.Portail.Proxies;

namespace CyteNor.Analytics.UploadLogs
{
    public static class ContainerExtensions
    {
        public static IWindsorContainer ConfigureServicesCore(this IWindsorContainer container)
        {
            // Registering the container as its own instance lets components take IWindsorContainer
            // as a dependency.
            container.Register(Component.For<IWindsorContainer>().Instance(container));
            // Transient, so each resolution creates a new service object.
            container.Register(Component.For<IWaAnalyticsUtilisateurCourantService>().ImplementedBy<SimpleWaAnalyticsUtilisateurCourantService>().LifeStyle.Transient);
            container.Register(Component.For<IWaAnalyticsContexteServeurService>().ImplementedBy<SimpleWaAnalyticsContexteServeurService>().LifeStyle.Transient);

            return container;
        }


        public static IWindsorContainer ConfigureProxies(this IWindsorContainer container)
        {
            // Each class whose name starts with "Proxy" is registered under all of its interfaces,
            // so a class ProxyX implementing IX resolves for IX.
            container.Register(Classes.FromAssemblyContaining<AnalyticsServeurProxies>()
                .Where(t => t.Name.StartsWith("Proxy"))
                .WithService.AllInterfaces());

            // Singleton, so every caller shares one aggregate instance.
            container.Register(Component.For<AnalyticsServeurProxies>().LifeStyle.Singleton);
            return container;
        }
    }
}
