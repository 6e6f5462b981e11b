/*
 * Hosts an ordered set of open module instances, tracks which one is current and keeps a
 * most-recently-used list so that closing a module falls back to the one used before it. Adding to
 * the active collection drives everything: ModulesChanged wires the instance's Disposed
 * notification, numbers duplicates of the same definition and makes the new instance current.
 * Disposal removes the instance from the MRU list and from the collection, and the Remove
 * notification then picks the last MRU entry. The region registers itself with the shell once it
 * is initialized, and its command bindings let SetActiveModule and Close act on a given instance
 * or on the current one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalbefen.Extensions;
using Zalbefen.Mapping;
using Zalbefen.Module;
using Zalbefen.Services;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Represents an ordered Region of <see cref="IModule">Modules</see>.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
    public class Region : Control, IRegion, Zalbefen.IOverridable
    {
        /// <summary>
        /// Identifies the ActiveModulesVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveModulesVisibilityProperty = DependencyProperty.Register("ActiveModulesVisibility", typeof(Visibility), typeof(Region), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Identifies the CurrentModule dependency property.
        /// </summary>
        public static readonly DependencyProperty CurrentModuleProperty = DependencyProperty.Register("CurrentModule", typeof(ModuleInstance), typeof(Region), new PropertyMetadata(null, CurrentModuleChanged));

        private readonly ActiveModulesObservableCollection _ActiveModules = new ActiveModulesObservableCollection();
        /// <summary>
        /// Per definition, this counts how many instances have been opened since the last time none
        /// of that definition were active, and it drives the " (n)" suffixes.
        /// </summary>
        private readonly Dictionary<ModuleDefinition, int> moduleCounter = new Dictionary<ModuleDefinition, int>();
        /// <summary>
        /// Ordered from least to most recently current; the last entry is the fallback when the
        /// current module is removed.
        /// </summary>
        private readonly List<ModuleInstance> mru = new List<ModuleInstance>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Region"/> class.
        /// </summary>
        public Region()
        {
            this.DefaultStyleKey = typeof(Region);

            CommandBindings.Add(new CommandBinding(ZalbefenCommands.SetActiveModule, OnSetActiveModuleExecuted));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, OnCloseExecuted));
            this._ActiveModules.CollectionChanged += ModulesChanged;

            Loaded += OnLoaded;
            Initialized += OnInitialized;
        }

        /// <summary>
        /// Gets or sets the visibility when the <see cref="ActiveModules" /> count is not zero.
        /// </summary>
        public Visibility ActiveModulesVisibility
        {
            get { return (Visibility)GetValue(ActiveModulesVisibilityProperty); }
            set { SetValue(ActiveModulesVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the currently active module.
        /// </summary>
        public ModuleInstance CurrentModule
        {
            get { return (ModuleInstance)GetValue(CurrentModuleProperty); }
            set { SetValue(CurrentModuleProperty, value); }
        }

        /// <summary>
        /// Gets all currently active modules, in the order they have been loaded.
        /// </summary>
        public IEnumerable<ModuleInstance> ActiveModules
        {
            get { return _ActiveModules; }
        }

        IEnumerable<IModule> IRegion.ActiveModules
        {
            get { return ActiveModules.Select(am => am.ViewModel); }
        }

        IModule IRegion.CurrentModule
        {
            get { return CurrentModule == null ? null : CurrentModule.ViewModel; }
            set
            {
                if (value == null)
                    throw new System.ArgumentNullException("value");

                // A ModuleInstance is used directly; otherwise the instance is resolved through
                // the service provider of a module view model or a module view.
                var moduleInstance = value as ModuleInstance;
                if (moduleInstance == null)
                {
                    IServiceProvider serviceProvider = null;
                    var viewModel = value as ModuleViewModelBase;
                    if (viewModel == null)
                    {
                        var view = value as Module.View.ModuleViewBase;
                        if (view != null)
                            serviceProvider = view.ServiceProvider;
                    }
                    else
                        serviceProvider = viewModel.ServiceProvider;

                    if (serviceProvider != null)
                        moduleInstance = serviceProvider.GetService<ModuleInstance>();
                }

                // Any other IModule, or a provider that yields no instance, is rejected here.
                if (moduleInstance == null)
                    throw new System.ArgumentException("Could not get ServiceProvider from CurrentModule.", "value");

                CurrentModule = moduleInstance;
            }
        }

        bool IRegion.IsVisible
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        internal virtual void Add(ModuleInstance instance)
        {
            _ActiveModules.Add(instance);
        }

        internal virtual ModuleInstance FindActiveModule(ModuleDefinition definition)
        {
            return _ActiveModules.FirstOrDefault(m => m.ModuleDefinition == definition);
        }

        private void HandleModuleCounter(ModuleInstance instance)
        {
            int count;
            // TryGetValue leaves count at 0 for a definition not seen yet, so the first instance
            // gets count 1 and no suffix.
            moduleCounter.TryGetValue(instance.ModuleDefinition, out count);
            count++;

            // On the second instance, the first one, which is still found first in load order, is
            // renamed " (1)"; the new one gets " (2)" and a third gets " (3)". Counts reset only
            // when every instance of the definition is gone, so closing one of two and opening
            // another gives " (3)".
            if (count == 2)
            {
                var toUpdate = _ActiveModules.First(am => am.ModuleDefinition == instance.ModuleDefinition);
                toUpdate.ViewModel.Suffix = " (1)";
            }

            if (count >= 2)
                instance.ViewModel.Suffix = " (" + count + ")";

            moduleCounter[instance.ModuleDefinition] = count;
        }

        private void ModulesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var instance = (ModuleInstance)e.NewItems[0];
                    instance.Disposed.Subscribe(this.ModuleDisposed);
                    instance.Region = this;
                    HandleModuleCounter(instance);
                    // Every added instance becomes current, which also places it at the end of the
                    // MRU list.
                    CurrentModule = instance;
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // ModuleDisposed removes the instance from mru before removing it from the
                    // collection, so by this point the fallback is the most recent other entry, or
                    // null if the list is empty.
                    CurrentModule = mru.LastOrDefault();
                    break;

                case NotifyCollectionChangedAction.Reset:
                    CurrentModule = null;
                    mru.Clear();
                    break;
            }

            UpdateVisibility();
        }

        private void ModuleDisposed(ModuleInstance instance)
        {
            instance.Region = null;
            mru.Remove(instance);
            _ActiveModules.Remove(instance);
            // The counter is dropped only once no instance of that definition is left, so
            // numbering starts again without a suffix.
            var count = _ActiveModules.Count(am => am.ModuleDefinition == instance.ModuleDefinition);
            if (count == 0)
                moduleCounter.Remove(instance.ModuleDefinition);
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // A ModuleInstance passed as the command parameter takes precedence; otherwise the
            // current module is closed, and nothing happens when there is none.
            var instance = args.Parameter as ModuleInstance ?? CurrentModule;

            if (instance != null)
                instance.Close();
        }

        private void OnInitialized(object sender, System.EventArgs e)
        {
            // Unsubscribing makes the registration happen only once. The shell service is cast to
            // Shell because AddRegion is declared on Shell.
            Initialized -= OnInitialized;

            var shell = (Shell)ServiceLocator.GetService<IShellService>();
            if (shell != null)
                shell.AddRegion(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoaded;
            UpdateVisibility();
        }

        private void OnSetActiveModuleExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // A parameter that is not a ModuleInstance clears the current module.
            CurrentModule = args.Parameter as ModuleInstance;
        }

        private void UpdateVisibility()
        {
            ActiveModulesVisibility = _ActiveModules.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void CurrentModuleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var region = obj as Region;

            if (region == null)
                return;

            var oldCurrentModule = args.OldValue as ModuleInstance;
            if (oldCurrentModule != null)
                oldCurrentModule.IsActive = false;

            var newCurrentModule = region.CurrentModule;
            if (newCurrentModule == null)
                return;

            newCurrentModule.IsActive = true;
            // Removing and then appending moves an already-listed module to the end instead of
            // duplicating it.
            region.mru.Remove(newCurrentModule);
            region.mru.Add(newCurrentModule);
        }
    }
}
