// Stand-in for the TinyIoC container (package not served): only the members the project calls.
// Several registrations of one type are kept in order; Resolve gives the last, ResolveAll gives all.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly Dictionary<Type, List<RegisterOptions>> registrations = new Dictionary<Type, List<RegisterOptions>>();

        private readonly object syncObject = new object();

        public sealed class RegisterOptions
        {
            private readonly TinyIoCContainer container;
            private readonly Type implementation;
            private object instance;
            private bool singleton = true;

            internal RegisterOptions(TinyIoCContainer container, Type implementation, object instance)
            {
                this.container = container;
                this.implementation = implementation;
                this.instance = instance;
            }

            public RegisterOptions AsSingleton()
            {
                this.singleton = true;
                return this;
            }

            internal object GetObject()
            {
                if (!this.singleton)
                {
                    return this.container.Construct(this.implementation);
                }

                return this.instance ?? (this.instance = this.container.Construct(this.implementation));
            }
        }

        public RegisterOptions Register<RegisterType>(RegisterType instance)
            where RegisterType : class
        {
            return this.Add(typeof(RegisterType), new RegisterOptions(this, instance.GetType(), instance));
        }

        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            return this.Add(typeof(RegisterType), new RegisterOptions(this, typeof(RegisterImplementation), null));
        }

        public RegisterType Resolve<RegisterType>()
            where RegisterType : class
        {
            return (RegisterType)this.Resolve(typeof(RegisterType));
        }

        public object Resolve(Type type)
        {
            lock (this.syncObject)
            {
                List<RegisterOptions> list;
                if (this.registrations.TryGetValue(type, out list))
                {
                    return list[list.Count - 1].GetObject();
                }

                if (type.IsInterface || type.IsAbstract)
                {
                    throw new InvalidOperationException("Unable to resolve type: " + type.FullName);
                }

                return this.Construct(type);
            }
        }

        public IEnumerable<ResolveType> ResolveAll<ResolveType>()
            where ResolveType : class
        {
            return this.ResolveAll(typeof(ResolveType)).Cast<ResolveType>();
        }

        public IEnumerable<object> ResolveAll(Type type)
        {
            lock (this.syncObject)
            {
                List<RegisterOptions> list;
                return this.registrations.TryGetValue(type, out list)
                    ? list.Select(x => x.GetObject()).ToArray()
                    : new object[0];
            }
        }

        public bool CanResolve(Type type)
        {
            return this.registrations.ContainsKey(type) || (type.IsClass && !type.IsAbstract && type != typeof(string));
        }

        private RegisterOptions Add(Type type, RegisterOptions options)
        {
            lock (this.syncObject)
            {
                List<RegisterOptions> list;
                if (!this.registrations.TryGetValue(type, out list))
                {
                    this.registrations[type] = list = new List<RegisterOptions>();
                }

                list.Add(options);
                return options;
            }
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be resolved.
        /// </summary>
        private object Construct(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(x => x.GetParameters().Length)
                .FirstOrDefault(x => x.GetParameters().All(p => this.CanResolve(p.ParameterType)));
            if (constructor == null)
            {
                throw new InvalidOperationException("No resolvable constructor for type: " + type.FullName);
            }

            var arguments = constructor.GetParameters().Select(p => this.Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
