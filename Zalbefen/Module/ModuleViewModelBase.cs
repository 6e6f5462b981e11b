/*
 * Common base for module view models. It holds the module's description, icon, active state and
 * title, resolves services through a replaceable service provider, and wraps the module's data
 * context in an IContextProvider used for saving. Close and save requests pass through overridable
 * hooks, and PreviewClose and PreviewSave let subscribers take part. Disposal runs subclass
 * cleanup first, then disposes the context provider and points the service provider back to
 * ServiceLocator.Instance.
 */
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Zalbefen.Collections;
using Zalbefen.Extensions;
using Zalbefen.Mapping;
using Zalbefen.Model;
using Zalbefen.Services;
using Zalbefen.Translation;

namespace Zalbefen.Module
{
    [Obfuscation(Feature = "properties renaming", StripAfterObfuscation = true)]
    public abstract class ModuleViewModelBase : ViewModelBase, IModule, IDynamicService, IOverridable, IActivatable, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Description;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _Icon;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _IsActive;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Subject<CancelEventArgs> _PreviewClose = new Subject<CancelEventArgs>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Subject<PreviewSaveArgs> _PreviewSave = new Subject<PreviewSaveArgs>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _Suffix;

        /// <summary>
        /// The first construction creates the TaskFactory shared by all modules, bound to the
        /// constructing thread's synchronization context.
        /// TaskScheduler.FromCurrentSynchronizationContext throws if that thread has none.
        /// </summary>
        protected ModuleViewModelBase()
        {
            Log = DefaultLog;
            ServiceProvider = ServiceLocator.Instance;
            TaskFactory = taskFactory.Value;

            Initializer.Apply(this, this);
        }

        public virtual string Description
        {
            // Falls back to the module definition's description, giving null if neither exists.
            get { return _Description ?? ModuleDefinition?.Description; }
            set
            {
                if (_Description != value)
                {
                    _Description = value;
                    SendPropertyChanged("Description");
                }
            }
        }

        public virtual byte[] Icon
        {
            get { return _Icon; }
            set
            {
                if (_Icon != value)
                {
                    _Icon = value;
                    SendPropertyChanged("Icon");
                }
            }
        }

        public bool IsActive
        {
            get { return _IsActive; }
            // SetIsActive receives OnActivated and OnDeactivated as callbacks, plus a notifier
            // that raises the property change and IsActiveChanged.
            set { this.SetIsActive(ref _IsActive, value, OnActivated, OnDeactivated, p => { SendPropertyChanged(p); IsActiveChanged(this, EventArgs.Empty); }); }
        }

        /// <summary>
        /// The empty delegate means the event can be raised without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = delegate { };

        public TextWriter Log { get; set; }
        public static TextWriter DefaultLog { get; set; }

        public ModuleDefinition ModuleDefinition
        {
            // Resolved from the service provider on every access, so it follows a replaced
            // provider.
            get { return ServiceProvider.GetService<ModuleDefinition>(); }
        }

        public OpenModuleArgs OpenModuleArgs
        {
            get { return ServiceProvider.GetService<OpenModuleArgs>(); }
        }

        public IObservable<CancelEventArgs> PreviewClose
        {
            get { return _PreviewClose; }
        }

        public IObservable<PreviewSaveArgs> PreviewSave
        {
            get { return _PreviewSave; }
        }

        public string Suffix
        {
            get { return _Suffix; }
            // Only TitleWithSuffix is announced, because Title does not depend on Suffix.
            internal set
            {
                if (_Suffix != value)
                {
                    _Suffix = value;
                    SendPropertyChanged("TitleWithSuffix");
                }
            }
        }

        public virtual string Title
        {
            get
            {
                var moduleDefinition = ModuleDefinition;
                return moduleDefinition == null ? string.Empty : moduleDefinition.Title;
            }
        }

        public virtual string TitleWithSuffix
        {
            get { return Title + Suffix; }
        }

        internal IServiceProvider ServiceProvider { get; set; }

        internal TaskFactory TaskFactory { get; private set; }

        /// <summary>
        /// Asks the provider's IDynamicService for the object it stands for.
        /// </summary>
        internal object View { get { return ServiceProvider.GetService<IDynamicService>().GetProvider(); } }

        internal IContextProvider ContextProvider { get; private set; }

        [DisplayName(TranslationIds.CloseModule)]
        public void Close()
        {
            ServiceLocator.GetService<IApplicationService>().CreateCloseModulesTask(new IModule[] { this }).Start();
        }

        /// <summary>
        /// OnDisposed runs before the context provider is disposed, so subclass cleanup can still
        /// use it. The finally block still runs if OnDisposed throws.
        /// </summary>
        public sealed override void Dispose()
        {
            base.Dispose();

            try
            {
                OnDisposed();
            }
            finally
            {
                if (ContextProvider != null)
                {
                    ContextProvider.Dispose();
                    ContextProvider = null;
                }

                ServiceProvider = ServiceLocator.Instance;
            }
        }

        public T GetService<T>() where T : class
        {
            var type = typeof(T);
            // Only these two exact types return this module; anything else, including subclass
            // types, goes to the service provider.
            if (type == typeof(ModuleViewModelBase) || type == typeof(INotifyPropertyChanged))
                return this as T;

            return ServiceProvider.GetService<T>();
        }

        public virtual void OnLoaded()
        {
            //no op
        }

        [DisplayName(TranslationIds.Save)]
        public void SaveChanges()
        {
            OnSave(ContextProvider);
        }

        internal void OnContextChanged(object newContext)
        {
            // Replaces the provider for every new context, null included, and then notifies
            // subclasses.
            ContextProvider = CreateProvider(newContext);
            OnContextCreated(ContextProvider);
        }

        protected virtual IContextProvider CreateProvider(object newContext)
        {
            LogFormat("Creating IContextProvider for context {0}.", newContext ?? "(null)");
            return ContextProviderFactory.Create(newContext);
        }

        protected virtual void OnActivated()
        {
            //no op
        }

        protected internal virtual void OnClose()
        {
            // Disposes the IModule offered by the service provider when there is one, otherwise
            // this view model.
            var module = GetService<IModule>();
            if (module != null)
                module.Dispose();
            else
                Dispose();
        }

        protected virtual void OnContextCreated(IContextProvider contextProvider)
        {
            //no op
        }

        protected virtual void OnDeactivated()
        {
            //no op
        }

        protected virtual void OnDisposed()
        {
            //no op
        }

        protected internal virtual void OnPreviewClose(CancelEventArgs args)
        {
            _PreviewClose.OnNext(args);
        }

        protected internal virtual void OnPreviewSave(PreviewSaveArgs args)
        {
            // The result is preset before subscribers run, so a subscriber can still override it;
            // with nothing to save the module closes without asking.
            args.Result = args.ContextProvider.CanHaveChanges() ? PreviewSaveResult.SaveChanges : PreviewSaveResult.DiscardChanges;
            _PreviewSave.OnNext(args);
        }

        protected internal virtual void OnSave(IContextProvider contextProvider)
        {
            // Saves only when the provider reports that it can have changes.
            if (contextProvider.CanHaveChanges())
                contextProvider.SaveChanges();
        }

        protected void LogFormat(string format, params object[] args)
        {
            // Writes a timestamp, the concrete type name and the formatted message; does nothing
            // when Log is null.
            if (Log != null)
                Log.WriteLine("{0} {1}: {2}", DateTime.Now.ToLongTimeString(), GetType().Name, string.Format(format, args));
        }

        object IDynamicService.GetProvider()
        {
            return this;
        }

        /// <summary>
        /// Per-thread module reference that OpenPage sets while a page is being created.
        /// </summary>
        internal static readonly ThreadLocal<ModuleViewModelBase> CurrentViewModel = new ThreadLocal<ModuleViewModelBase>();

        private static readonly Lazy<TaskFactory> taskFactory = new Lazy<TaskFactory>(() => new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext()));
    }
}
