using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using Zalbefen.Collections;
using Zalbefen.Extensions;

namespace Zalbefen.Mapping
{
    /// <summary>
    /// Describes a Zalbefen <see cref="Module"/>.
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
    public class ModuleDefinition : IDisposable, INotifyPropertyChanged, IOverridable
    {
        private static readonly string[] onlyModule = new[] { "Module" };

        private ObservableCollection<ModuleDefinitionEntryPoint> _EntryPoints;
        private string _Title;

        /// <summary>
        /// Starts with an empty handler so raising the event needs no null check, even when no one
        /// has subscribed.
        /// </summary>
        PropertyChangedEventHandler _PropertyChangedSubscribers = (_, __) => { };
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChangedSubscribers += value; }
            remove { _PropertyChangedSubscribers -= value; }
        }

        /// <summary>
        /// Instantiates a new ModuleDefinition.
        /// </summary>
        public ModuleDefinition()
        {
            EntryPoints = new ObservableCollection<ModuleDefinitionEntryPoint>();
            DefaultRegion = "Content";
            Subscriptions = new SubscriptionList();
            // Each instance listens for application status changes from the moment it is built
            // until Dispose releases this subscription, which is how Auto modules open themselves.
            Subscriptions.Subscribe(MessageBus.Listen<ApplicationStatusChangedArgs>(), OnApplicationFlagsChanged);
        }

        /// <summary>
        /// Gets or sets the required <see cref="ApplicationStatusFlags"/> for this module.
        /// </summary>
        public ApplicationStatusFlags ApplicationStatusRequirements { get; set; }

        /// <summary>
        /// Gets or sets the advanced <see cref="ModuleFlags"/> for this module.
        /// </summary>
        public ModuleFlags AdvancedProperties { get; set; }

        /// <summary>
        /// Get or sets this module's description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets this module's icon <see cref="Uri"/> relative to the assembly.
        /// </summary>
        public Uri Icon { get; set; }

        /// <summary>
        /// Gets or sets this module's name. This value is also used as title when <see cref="IsZalbefenModule"/> is true.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the ModuleClass to load and instantiate when opening this module.
        /// </summary>
        public string ModuleClass { get; set; }

        /// <summary>
        /// Gets or sets the Uri of the module.
        /// </summary>
        public string ModuleUri { get; set; }

        /// <summary>
        /// Gets or sets the ViewModel for the view that will be pushed in to the module's region.
        /// </summary>
        public string ModuleViewClass { get; set; }

        /// <summary>
        /// Gets or sets the Uri of a ViewModel for the view that will be pushed in to the module's region.
        /// </summary>
        public string ModuleViewUri { get; set; }

        /// <summary>
        /// Gets whether the module is running in <see cref="IsZalbefenModule">Zalbefen</see> context or not.
        /// </summary>
        public bool IsZalbefenModule { get; internal set; }

        /// <summary>
        /// Gets or sets the pages used to populate the modules menu in <see cref="IsZalbefenModule">Zalbefen</see> context.
        /// Each view must be devided by a ;
        /// </summary>
        public string Pages { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ModuleStartupType"/>;
        /// </summary>
        public ModuleStartupType StartupType { get; set; }

        /// <summary>
        /// Gets or sets the default region to push the ViewModel in.
        /// </summary>
        public string DefaultRegion { get; set; }

        /// <summary>
        /// Gets or sets this module's title. This value will be shown in the applications banner when the module opens.
        /// </summary>
        public string Title
        {
            // Falls back to Name while no title is set, and assigning null brings the fallback
            // back.
            get { return _Title ?? Name; }
            set { _Title = value; }
        }

        /// <summary>
        /// Gets the default <see cref="ModuleDefinitionEntryPoint"/> that will be loaded when loading this <see cref="ModuleDefinition"/>.
        /// </summary>
        public ModuleDefinitionEntryPoint DefaultEntryPoint
        {
            get
            { return EntryPoints.FirstOrDefault(ep => ep.IsDefault) ?? EntryPoints.FirstOrDefault(); }
        }

        /// <summary>
        /// Gets or sets the entry points.
        /// </summary>
        public ObservableCollection<ModuleDefinitionEntryPoint> EntryPoints
        {
            get { return _EntryPoints; }
            set
            {
                if (_EntryPoints != value)
                {
                    // Unhooks the old collection so that later changes to it no longer set or
                    // clear back-references on its items.
                    if (_EntryPoints != null)
                        _EntryPoints.CollectionChanged -= OnEntryPointsCollectionChanged;

                    _EntryPoints = value;

                    // Only items added after this assignment get their ModuleDefinition set. Items
                    // already in the assigned collection are left as they are. Null is accepted
                    // and simply leaves nothing hooked.
                    if (_EntryPoints != null)
                        value.CollectionChanged += OnEntryPointsCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Gets whether this module definition has menu children.
        /// </summary>
        public bool HasMenuChildren
        {
            get
            { return EntryPoints.Count > 1; }
        }

        /// <summary>
        /// Gets this module definitions menu children.
        /// </summary>
        public IEnumerable<ModuleDefinitionEntryPoint> MenuChildren
        {
            get
            { return EntryPoints.Count == 1 ? new ModuleDefinitionEntryPoint[0] : EntryPoints.ToArray(); }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="ModuleDefinition"/> has been removed.
        /// </summary>
        internal bool IsRemoved { get; set; }

        /// <summary>
        /// Gets or sets the menu offset.
        /// </summary>
        public int MenuOffset { get; set; }

        /// <summary>
        /// Gets the subscriptions list.
        /// </summary>
        protected SubscriptionList Subscriptions { get; private set; }

        /// <summary>
        /// Determines whether to open this <see cref="ModuleDefinition"/> with the specified <see cref="ApplicationStatusFlags"/>.
        /// </summary>
        /// <param name="currentStatus">The current <see cref="ApplicationStatusFlags"/>.</param>
        /// <returns>True when this module can be opened, false otherwise.</returns>
        public virtual bool CanOpen(ApplicationStatusFlags currentStatus)
        {
            // A module with no status requirements passes the flag test for any status. A module
            // outside Zalbefen context needs both ModuleUri and ModuleViewUri.
            return !IsRemoved && (IsZalbefenModule || (!string.IsNullOrEmpty(ModuleUri) && !string.IsNullOrEmpty(ModuleViewUri))) && currentStatus.HasFlag(ApplicationStatusRequirements);
        }

        /// <summary>
        /// Disposes all resources of the <see cref="ModuleDefinition"/>
        /// </summary>
        public void Dispose()
        {
            try
            {
                OnDisposed();
            }
            finally
            {
                // Runs in finally so the status subscription is released even when an OnDisposed
                // override throws.
                Subscriptions.Dispose();
            }
        }

        /// <summary>
        /// Gets the view urls.
        /// </summary>
        /// <returns>The view urls.</returns>
        public string[] GetViews()
        {
            if (Pages != null)
            {
                // Split always returns at least one element, so "A;B" gives ["A","B"] and "" gives
                // [""], not the fallback.
                var splitted = Pages.Split(new[] { ';' });
                if (splitted.Length > 0)
                    return splitted;
            }

            // Only a null Pages yields this shared static array, so callers must not modify it.
            return onlyModule;
        }

        /// <summary>
        /// Opens this <see cref="ModuleDefinition"/>.
        /// </summary>
        /// <param name="region">Optional region to open the view of the ModuleDefinition in.</param>
        /// <param name="argument">Optional argument to pass to the ClientModule instance.</param>
        /// <param name="startupPage">Optional url to the page that must be shown when opening Zalbefen.</param>
        public void Open(string region = null, object argument = null, string startupPage = null)
        {
            this.Open(new OpenModuleArgs { Region = region, Argument = argument, StartupPage = startupPage });
        }

        /// <summary>
        /// Opens this <see cref="ModuleDefinition"/>.
        /// </summary>
        /// <param name="args"></param>
        public virtual void Open(OpenModuleArgs args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            // Fills in the caller's args object itself, so the args show DefaultRegion ("Content"
            // unless changed) after the call.
            if (string.IsNullOrEmpty(args.Region))
                args.Region = DefaultRegion;

            // Handlers of the sent message rely on this to know which module to open.
            args.ModuleDefinition = this;

            MessageBus.Send(args);
        }

        /// <summary>
        /// Provides the <see cref="string"/> representation.
        /// </summary>
        /// <returns>The <see cref="string"/> representation.</returns>
        public override string ToString()
        {
            return string.Format("ModuleDefinition {0}", Name);
        }

        /// <summary>
        /// Called when [application flags changed].
        /// </summary>
        /// <param name="args">The <see cref="ApplicationStatusChangedArgs"/> instance containing the event data.</param>
        protected virtual void OnApplicationFlagsChanged(ApplicationStatusChangedArgs args)
        {
            // Opens only when the changed flag is one this module requires and every requirement
            // now holds. For example, with requirements A|B and A already set, B turning on opens
            // it, but an unrelated flag change does not.
            if (ApplicationStatusRequirements.HasFlag(args.ChangedStatus) && args.CurrentStatus.HasFlag(ApplicationStatusRequirements) && StartupType == ModuleStartupType.Auto)
                Open();
        }

        /// <summary>
        /// Called when the <see cref="ModuleDefinition"/> has been disposed.
        /// </summary>
        protected virtual void OnDisposed()
        {
        }

        /// <summary>
        /// Notifies subscribers that a property has changed.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void SendPropertyChanged(string propertyName)
        {
            _PropertyChangedSubscribers(this, PropertyChangedArgsCache.Get(propertyName));
        }

        private void OnEntryPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Keeps each entry point's back-reference in step. Replace and Reset actions
                    // leave back-references untouched.
                    e.NewItems.Cast<ModuleDefinitionEntryPoint>().Run(ep => ep.ModuleDefinition = this);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    e.OldItems.Cast<ModuleDefinitionEntryPoint>().Run(ep => ep.ModuleDefinition = null);
                    break;
            }
        }
    }
}
