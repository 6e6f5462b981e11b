/*
 * Process-wide registry mapping a service type to one instance, with defaults for exceptions,
 * translation, naming and clipboard registered on first use of the class. Registration replaces an
 * existing entry only when overriding is permitted, optionally disposing the old instance, and
 * then announces the type on Changed. Lookups return null for unknown types; temporary
 * registrations hand back a disposable that removes the entry again.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Zalbefen.Components.ExceptionHandler;
using Zalbefen.Components.Naming;
using Zalbefen.Services;

namespace Zalbefen.Services
{
    public sealed class ServiceLocator : IServiceProvider
    {
        /// <summary>
        /// Field initializers run before the static constructor body, so this subject and the
        /// dictionary exist when the defaults are registered.
        /// </summary>
        private static readonly Subject<Type> changed = new Subject<Type>();
        private static readonly ConcurrentDictionary<Type, object> knownServices = new ConcurrentDictionary<Type, object>();
        internal static readonly IServiceProvider Instance = new ServiceLocator();

        static ServiceLocator()
        {
            RegisterService(typeof(IExceptionService), new ExceptionHandlerService(), true);
            RegisterService(typeof(ITranslationService), TranslationService.Instance, true);
            RegisterService(typeof(INamingService), EnglishNamingService.Instance, true);
            RegisterService(typeof(IClipboardService), new ClipboardService(), true);
        }

        private ServiceLocator()
        {
        }

        public static IObservable<Type> Changed
        {
            get { return changed.AsObservable(); }
        }

        public static object GetServiceByType(Type serviceType)
        {
            object service;
            knownServices.TryGetValue(serviceType, out service);
            return service;
        }

        public static T GetService<T>()
            where T : class
        {
            object service;
            knownServices.TryGetValue(typeof(T), out service);
            // The as cast also yields null when the stored object doesn't implement T.
            return service as T;
        }

        public static void RegisterService(Type serviceType, object service, bool disposeCurrent = true)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");
            if (service == null)
                throw new ArgumentNullException("service");

            // The update delegate runs only when the type is already present; a first registration
            // is stored without the overridable check or any dispose.
            knownServices.AddOrUpdate(serviceType, service, (t, current) =>
            {
                // Replacing a service whose interface type is in the Zalbefen namespace requires
                // that interface to extend IOverridable.
                if (t.FullName.StartsWith("Zalbefen.") && !t.GetInterfaces().Contains(typeof(IOverridable)))
                    throw new InvalidOperationException("Service already registered and not overridable.");

                if (disposeCurrent)
                {
                    var disposable = current as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }

                return service;
            });

            // Raised after the dictionary holds the new instance, so a subscriber that calls
            // GetService sees it; releasing a service raises nothing.
            changed.OnNext(serviceType);
        }

        internal static IDisposable RegisterTempService(Type serviceType, object service, bool disposeCurrent = true)
        {
            RegisterService(serviceType, service, disposeCurrent);
            // Disposing removes whatever is registered for the type at that time; an earlier
            // registration is not restored.
            return System.Reactive.Disposables.Disposable.Create(() =>
            {
                ReleaseService(serviceType, disposeCurrent);
            });
        }

        internal static void ReleaseService(Type serviceType, bool disposeCurrent = true)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            object service;
            // Releasing a type that isn't registered does nothing.
            if (knownServices.TryRemove(serviceType, out service))
            {
                if (disposeCurrent)
                {
                    var disposable = service as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetServiceByType(serviceType);
        }
    }
}
