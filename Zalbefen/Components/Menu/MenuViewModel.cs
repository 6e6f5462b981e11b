using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Zalbefen.Collections;
using Zalbefen.Mapping;
using Zalbefen.Module;
using Zalbefen.Services;

namespace Zalbefen.Components.Menu
{
    /// <summary>
    /// The menu's view model: the modules the user may launch now, kept current as module
    /// definitions and the application status change.
    /// </summary>
    [ModuleViewModel("Zalbefen.Menu"), PartCreationPolicy(CreationPolicy.NonShared)]
    public class MenuViewModel : ModuleViewModelBase
    {
        private readonly SubscriptionList subscriptions = new SubscriptionList();
        private IEnumerable<ModuleDefinition> _ModuleDefinitions = new ModuleDefinition[0];

        public MenuViewModel()
        {
            subscriptions.Subscribe(ServiceLocator.GetService<IModuleService>().ModuleDefinitionsChanged, _ => Refresh());
            subscriptions.Subscribe(MessageBus.Listen<ApplicationStatusChangedArgs>(), _ => Refresh());
        }

        /// <summary>
        /// Gets the module definitions the user may launch now.
        /// </summary>
        public IEnumerable<ModuleDefinition> ModuleDefinitions
        {
            get { return _ModuleDefinitions; }
        }

        protected override void OnDisposed()
        {
            subscriptions.Dispose();
        }

        private void Refresh()
        {
            var moduleDefinitions = ServiceLocator.GetService<IModuleService>().ModuleDefinitions;
            _ModuleDefinitions = ServiceLocator.GetService<IAuthenticatorService>().FilterActiveModuleDefinitions(moduleDefinitions)
                .Where(md => !md.AdvancedProperties.HasFlag(ModuleFlags.BlockUserLaunchable))
                .ToArray();
            SendPropertyChanged("ModuleDefinitions");
        }
    }
}
