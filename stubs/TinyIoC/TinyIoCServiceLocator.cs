// Stand-in for TinyIoC's CommonServiceLocator adapter: serves GetInstance and GetAllInstances from the container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace TinyIoC
{
    /// <summary>
    /// Passes each lookup to the container and ignores the key, so named registrations are never
    /// reached, while TinyIoC's own adapter resolves by the key.
    /// </summary>
    public class TinyIoCServiceLocator : ServiceLocatorImplBase
    {
        private readonly TinyIoCContainer container;

        public TinyIoCServiceLocator(TinyIoCContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return this.container.Resolve(serviceType);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return this.container.ResolveAll(serviceType);
        }
    }
}
