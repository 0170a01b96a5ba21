// Stand-in for the TinyIoC container (package not served): only the members the project calls.
// An unnamed registration of a type replaces the earlier unnamed one; named ones sit beside it.
// Resolve gives the unnamed one, ResolveAll gives all of them in the order they were registered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyIoC
{
    /// <summary>
    /// Holds registrations per service type and builds objects by reflection, keeping the first
    /// object built for each registration. Every registration therefore acts as a singleton, and
    /// AsSingleton has an empty body here, unlike TinyIoC, where it sets the lifetime.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        private readonly Dictionary<Type, List<KeyValuePair<string, RegisterOptions>>> registrations = new Dictionary<Type, List<KeyValuePair<string, RegisterOptions>>>();

        private readonly object syncObject = new object();

        public sealed class RegisterOptions
        {
            private readonly TinyIoCContainer container;
            private readonly Type implementation;
            private object instance;

            internal RegisterOptions(TinyIoCContainer container, Type implementation, object instance)
            {
                this.container = container;
                this.implementation = implementation;
                this.instance = instance;
            }

            public RegisterOptions AsSingleton()
            {
                return this;
            }

            internal object GetObject()
            {
                return this.instance ?? (this.instance = this.container.Construct(this.implementation));
            }
        }

        public RegisterOptions Register<RegisterType>(RegisterType instance)
            where RegisterType : class
        {
            return this.Add(typeof(RegisterType), string.Empty, new RegisterOptions(this, instance.GetType(), instance));
        }

        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            return this.Register<RegisterType, RegisterImplementation>(string.Empty);
        }

        public RegisterOptions Register<RegisterType, RegisterImplementation>(string name)
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            return this.Add(typeof(RegisterType), name, new RegisterOptions(this, typeof(RegisterImplementation), null));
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
                var unnamed = this.Unnamed(type);
                if (unnamed != null)
                {
                    return unnamed.GetObject();
                }

                if (type.IsInterface || type.IsAbstract)
                {
                    // Here this fails with InvalidOperationException, while TinyIoC throws its own
                    // TinyIoCResolutionException.
                    throw new InvalidOperationException("Nothing unnamed is registered for " + type.FullName);
                }

                return this.Construct(type);
            }
        }

        public IEnumerable<object> ResolveAll(Type type)
        {
            lock (this.syncObject)
            {
                List<KeyValuePair<string, RegisterOptions>> list;
                return this.registrations.TryGetValue(type, out list)
                    ? list.Select(x => x.Value.GetObject()).ToArray()
                    : new object[0];
            }
        }

        public bool CanResolve(Type type)
        {
            // This checks only the kind of type and never its constructors, while TinyIoC's
            // CanResolve also looks for a constructor it can satisfy.
            return this.Unnamed(type) != null || (type.IsClass && !type.IsAbstract && type != typeof(string));
        }

        private RegisterOptions Add(Type type, string name, RegisterOptions options)
        {
            lock (this.syncObject)
            {
                List<KeyValuePair<string, RegisterOptions>> list;
                if (!this.registrations.TryGetValue(type, out list))
                {
                    this.registrations[type] = list = new List<KeyValuePair<string, RegisterOptions>>();
                }

                list.RemoveAll(x => x.Key == name);
                list.Add(new KeyValuePair<string, RegisterOptions>(name, options));
                return options;
            }
        }

        private RegisterOptions Unnamed(Type type)
        {
            List<KeyValuePair<string, RegisterOptions>> list;
            return this.registrations.TryGetValue(type, out list) ? list.FirstOrDefault(x => x.Key.Length == 0).Value : null;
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
