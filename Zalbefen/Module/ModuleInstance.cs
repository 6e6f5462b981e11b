/*
 * Wraps one opened module: the constructor fills in a missing startup page, makes the view model
 * the view's data context, gives both a service provider that points back to this instance, and
 * then marks the view model active and calls OnLoaded. Changes to IsActive are passed on to the
 * view model through OnActivated and OnDeactivated. Dispose tears down the view and then the view
 * model, and publishes this instance on Disposed even if that teardown throws.
 */
namespace Zalbefen.Module;

using System;
using System.ComponentModel;
using System.Diagnostics;
using Zalbefen.Extensions;
using Windows;

/// <summary>
/// Represents a loaded module instance within the application.
/// </summary>
public sealed class ModuleInstance : IActivatable, IModule, IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// Kept for the service providers, which return it when asked for OpenModuleArgs; it may hold a
    /// startup page that the constructor filled in.
    /// </summary>
    readonly Mapping.OpenModuleArgs arguments;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly Collections.DisposableSubject<ModuleInstance> _Disposed = new();

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool _IsActive;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    Exception _LastError;

    internal ModuleInstance(Mapping.OpenModuleArgs args, ModuleViewModelBase viewModel, View.ModuleViewBase view)
    {
        this.ModuleDefinition = args.ModuleDefinition;
        // When no startup page was given, the default entry point's class is written back into
        // args itself; with no default entry point the page stays empty.
        if (string.IsNullOrEmpty(args.StartupPage))
        {
            var entryPoint = this.ModuleDefinition.DefaultEntryPoint;
            if (entryPoint != null)
                args.StartupPage = entryPoint.Class;
        }

        this.arguments = args;
        this.ViewModel = viewModel;
        // Each provider gets a different type pair: the view model's provider resolves
        // IDynamicService to the view, while the view's provider below resolves IDynamicService to
        // the view model.
        viewModel.ServiceProvider = new ModuleInstanceServiceProvider(this, typeof(ModuleViewModelBase), typeof(Services.IDynamicService));

        this.View = view;
        if (view != null)
        {
            view.ServiceProvider = new ModuleInstanceServiceProvider(this, typeof(Services.IDynamicService), typeof(View.ModuleViewBase));
            view.DataContext = viewModel;
        }

        // Sets the view model active directly before OnLoaded runs; this instance's own IsActive
        // flag is not changed here.
        this.ViewModel.IsActive = true;
        this.ViewModel.OnLoaded();
    }

    public IObservable<ModuleInstance> Disposed => _Disposed.Observable;
    /// <summary>
    /// Gets the module definition.
    /// </summary>
    public Mapping.ModuleDefinition ModuleDefinition { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is active.
    /// </summary>
    public bool IsActive
    {
        get { return _IsActive; }
        // SetIsActive receives the activation and deactivation callbacks and a notifier that
        // raises PropertyChanged and then IsActiveChanged.
        set { this.SetIsActive(ref _IsActive, value, OnActivated, OnDeactivated, p => { SendPropertyChanged(p); IsActiveChanged(this, EventArgs.Empty); }); }
    }

    public event EventHandler IsActiveChanged = delegate { };

    public Exception LastError
    {
        get { return _LastError; }
        internal set
        {
            // Notifies only when the reference differs, so assigning the same exception again
            // raises nothing.
            if (_LastError != value)
            {
                _LastError = value;
                this.SendPropertyChanged(nameof(LastError));
            }
        }
    }

    public Windows.IRegion Region { get; internal set; }

    /// <summary>
    /// Gets or sets the <see cref="Zalbefen.Module.View.ModuleViewBase"/> for this instance.
    /// </summary>
       public Zalbefen.Module.View.ModuleViewBase View { get; private set; }

    /// <summary>
    /// Gets or sets the <see cref="ModuleViewModelBase"/> for this instance.
    /// </summary>
    public ModuleViewModelBase ViewModel { get; private set; }

    /// <summary>
    /// Closes this instance.
    /// </summary>
    public void Close()
    {
        this.ViewModel?.Close();
    }

    public void Dispose()
    {
        try
        {
            // Deactivated first, while View and ViewModel are still set, so OnDeactivated can
            // still reach the view model.
            this.IsActive = false;

            if (this.View != null)
            {
                this.View.Dispose();
                this.View = null;
            }

            if (this.ViewModel != null)
            {
                this.ViewModel.Dispose();
                this.ViewModel = null;
            }
        }
        finally
        {
            // Runs even if disposing the view or view model throws, so subscribers still learn of
            // the disposal before the subject is disposed.
            _Disposed.OnNext(this);
            _Disposed.Dispose();
        }
    }

    /// <summary>
    /// Saves the changes.
    /// </summary>
    public void SaveChanges()
    {
        this.ViewModel?.SaveChanges();
    }

    void OnActivated()
    {
        if (this.ViewModel != null)
            this.ViewModel.IsActive = true;
    }

    void OnDeactivated()
    {
        if (this.ViewModel != null)
            this.ViewModel.IsActive = false;
    }

    public event PropertyChangedEventHandler PropertyChanged = delegate { };

    void SendPropertyChanged(string propertyName)
    {
        this.PropertyChanged(this, PropertyChangedArgsCache.Get(propertyName));
    }

    private sealed class ModuleInstanceServiceProvider(ModuleInstance instance, Type viewModelType, Type viewType) : IServiceProvider
    {
        /// <summary>
        /// Weak, so a provider held by the view or view model does not by itself keep this instance
        /// alive.
        /// </summary>
        readonly WeakReference instanceReference = new(instance);
        readonly Type viewModelType = viewModelType;
        readonly Type viewType = viewType;

        ModuleInstance Instance => (ModuleInstance)this.instanceReference.Target;

        public object GetService(Type serviceType)
        {
            // The checks run in order and the first match wins; any type not listed here falls
            // through to the ServiceLocator.
            if (serviceType == viewModelType || serviceType == typeof(INotifyPropertyChanged))
                return this.Instance.ViewModel;

            if (serviceType == viewType || serviceType == typeof(View.IView))
                return this.Instance.View;

            if (serviceType == typeof(Mapping.OpenModuleArgs))
                return this.Instance.arguments;

            if (serviceType == typeof(IModule) || serviceType == typeof(ModuleInstance))
                return this.Instance;

            if (serviceType == typeof(Mapping.ModuleDefinition))
                return this.Instance.ModuleDefinition;

            if (serviceType == typeof(Windows.IRegion))
                return this.Instance.Region;

            return Services.ServiceLocator.GetServiceByType(serviceType);
        }
    }
}
