using System.Collections.Generic;
using System.Reactive.Subjects;
using Zalbefen.Mapping;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using Zalbefen.Module;
using Zalbefen.Services;
using Zalbefen.Windows;

namespace Zalbefen.Tests
{
    /// <summary>
    /// What stands for the WPF shell in these tests: the application's status flags and close
    /// task, a shell without regions, a module catalogue, and an immediate scheduler. Registered once per test run, as the real ones are once per program.
    /// </summary>
    internal sealed class TestServices : IApplicationService, IShellService, IModuleService
    {
        public readonly BehaviorSubject<IEnumerable<ModuleDefinition>> Definitions = new BehaviorSubject<IEnumerable<ModuleDefinition>>(new ModuleDefinition[0]);

        public static readonly TestServices Instance = new TestServices();

        static TestServices()
        {
            ServiceLocator.RegisterService(typeof(IApplicationService), Instance);
            ServiceLocator.RegisterService(typeof(IShellService), Instance);
            ServiceLocator.RegisterService(typeof(IModuleService), Instance);
            ServiceLocator.RegisterService(typeof(IScheduler), ImmediateScheduler.Instance);
        }

        public ApplicationStatusFlags Status { get; private set; }

        public IEnumerable<IRegion> Regions { get { return new IRegion[0]; } }

        public IEnumerable<ModuleDefinition> ModuleDefinitions { get { return Definitions.Value; } }

        public IObservable<IEnumerable<ModuleDefinition>> ModuleDefinitionsChanged { get { return Definitions; } }

        public IObservable<RegionMissingArgs> RegionMissing { get { return MessageBus.Listen<RegionMissingArgs>(); } }

        public string Title { get; set; }

        /// <summary>
        /// Registers the services, and gives this thread the synchronization context modules take
        /// their task factory from.
        /// </summary>
        public static void Ensure()
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        }

        public void SetApplicationFlag(ApplicationStatusFlags flag, bool state)
        {
            Status = state ? Status | flag : Status & ~flag;
        }

        public Task<bool> CreateCloseModulesTask(params IModule[] modules)
        {
            return new Task<bool>(() => false);
        }

        public bool RemoveModuleDefinition(ModuleDefinition md)
        {
            return false;
        }

        public IRegion FindRegion(string regionName)
        {
            return null;
        }
    }

}
