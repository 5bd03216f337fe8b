// Stand-in for FreshMvvm's FreshIOC container: instances, interface-to-type registrations
// (optionally singletons) and constructor injection of the types it builds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace FreshMvvm
{
    public static class FreshIOC
    {
        public static FreshIOCContainer Container { get; } = new FreshIOCContainer();
    }

    public class RegisterOptions
    {
        internal Type Implementation;
        internal bool Singleton;
        internal object Instance;
        internal bool HasInstance;

        public RegisterOptions AsSingleton()
        {
            Singleton = true;
            return this;
        }
    }

    public class FreshIOCContainer
    {
        private readonly Dictionary<Type, RegisterOptions> _registrations = new Dictionary<Type, RegisterOptions>();

        public void Register<T>(T instance) where T : class
        {
            lock (_registrations)
                _registrations[typeof(T)] = new RegisterOptions { Instance = instance, HasInstance = true };
        }

        public RegisterOptions Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
        {
            var options = new RegisterOptions { Implementation = typeof(TImplementation) };
            lock (_registrations)
                _registrations[typeof(TInterface)] = options;
            return options;
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            RegisterOptions options;
            lock (_registrations)
                _registrations.TryGetValue(type, out options);
            if (options == null)
                return Construct(type);
            if (options.HasInstance)
                return options.Instance;
            if (!options.Singleton)
                return Construct(options.Implementation);
            lock (options)
            {
                if (!options.HasInstance)
                {
                    options.Instance = Construct(options.Implementation);
                    options.HasInstance = true;
                }
                return options.Instance;
            }
        }

        // Uses the public constructor with the most parameters, resolving each parameter.
        private object Construct(Type type)
        {
            // Failures differ from the TinyIoC container behind FreshIOC, which wraps them in
            // TinyIoCResolutionException: here they surface as InvalidOperationException or the
            // constructor's own exception.
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException("Nothing is registered for " + type.FullName);
            // Always the longest public constructor; TinyIoC instead uses the longest one whose
            // parameters it can all resolve.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
