/*
 * Tests the static ServiceLocator: the services it registers by default, which interface
 * registrations may be replaced, and temporary registrations that end when their handle is
 * disposed.
 */
using Zalbefen.Components.ExceptionHandler;
using Zalbefen.Components.Naming;
using Zalbefen.Services;

namespace Zalbefen.Tests
{
    public interface IFixedService { }

    /// <summary>
    /// Derives from IOverridableService, which is what makes its registration replaceable.
    /// </summary>
    public interface IReplaceableService : IOverridableService { }

    public class ServiceLocatorTests
    {
        private sealed class Service : IFixedService, IReplaceableService, IDisposable
        {
            public bool IsDisposed { get; private set; }

            public void Dispose()
            {
                IsDisposed = true;
            }
        }

        [Fact]
        public void DefaultsAreRegistered()
        {
            Assert.IsType<ExceptionHandlerService>(ServiceLocator.GetService<IExceptionService>());
            Assert.Same(EnglishNamingService.Instance, ServiceLocator.GetService<INamingService>());
            Assert.NotNull(ServiceLocator.GetService<ITranslationService>());
        }

        [Fact]
        public void OnlyOverridableZalbefenServicesCanBeReplaced()
        {
            var first = new Service();
            ServiceLocator.RegisterService(typeof(IFixedService), first);
            // A second registration of a non-overridable interface in the Zalbefen namespace
            // throws, and the first instance is kept.
            Assert.Throws<InvalidOperationException>(() => ServiceLocator.RegisterService(typeof(IFixedService), new Service()));
            Assert.Same(first, ServiceLocator.GetService<IFixedService>());

            ServiceLocator.RegisterService(typeof(IReplaceableService), first);
            var second = new Service();
            ServiceLocator.RegisterService(typeof(IReplaceableService), second);
            // Replacing an overridable service disposes the instance it replaces.
            Assert.True(first.IsDisposed);
            Assert.Same(second, ServiceLocator.GetService<IReplaceableService>());

            // Outside the Zalbefen namespace any service can be replaced.
            ServiceLocator.RegisterService(typeof(ICloneable), new Service[0]);
            // Service arrays implement ICloneable, so any array works as an instance here.
            ServiceLocator.RegisterService(typeof(ICloneable), new Service[1]);
            // Registering ITranslationService again throws, even with the instance that is already
            // registered.
            Assert.Throws<InvalidOperationException>(() => ServiceLocator.RegisterService(typeof(ITranslationService), ServiceLocator.GetService<ITranslationService>()));
        }

        [Fact]
        public void TemporaryServicesAreRemovedWhenDisposed()
        {
            var service = new Service();
            // Disposing the returned handle removes the registration; with these arguments the
            // service itself is left undisposed.
            using (ServiceLocator.RegisterTempService(typeof(Service), service, false))
                Assert.Same(service, ServiceLocator.GetServiceByType(typeof(Service)));

            Assert.Null(ServiceLocator.GetServiceByType(typeof(Service)));
            Assert.False(service.IsDisposed);
        }
    }
}
