/*
 * Adapts a Windsor container to the common service-locator base class. A null key resolves by
 * service type alone, and any other key resolves the component registered under that name.
 * DoGetAllInstances casts ResolveAll's array to object[] through array covariance.
 */
namespace CommonServiceLocator.WindsorAdapter
{
    using System;
    using System.Collections.Generic;

    using Castle.Windsor;

    using CommonServiceLocator;

    public class WindsorServiceLocator : ServiceLocatorImplBase
    {
        public readonly IWindsorContainer container;

        public WindsorServiceLocator(IWindsorContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return key == null ? this.container.Resolve(serviceType) : this.container.Resolve(key, serviceType);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return (Object[])this.container.ResolveAll(serviceType);
        }
    }
}
