/*
 * Keeps a module's page navigation journal and, in the generic subclass, the data context its
 * pages share. Pages are opened by name: OpenPage finds the view model type by naming convention,
 * builds it through Create, asks the view for a page view and makes the result Current, which
 * appends it to the ordered breadcrumb list. GoBack and GoForward move Current along that list and
 * flag the pages after it as forward. Opening a new page first discards those forward pages. Title
 * and description follow the current page's view model. The generic subclass creates its context
 * on first activation, using a factory compiled once per context type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Zalbefen;
using Zalbefen.Collections;
using Zalbefen.Extensions;
using Zalbefen.Mapping;
using Zalbefen.Module;
using Zalbefen.Services;
using Zalbefen.Translation;

namespace Zalbefen.Module
{
    public class ModuleViewModel : ModuleViewModelBase
    {
        /// <summary>
        /// Calls the static generic ServiceLocator.GetService&lt;IAuthenticatorService&gt;() with
        /// no arguments. The compiled context factories embed this call, so the service is looked
        /// up each time a factory runs.
        /// </summary>
        protected static readonly MethodCallExpression GetAuthenticatorServiceExpression;
        /// <summary>
        /// Reads ConnectionString from the result of that service lookup, for contexts built from a
        /// connection string.
        /// </summary>
        protected static readonly MemberExpression GetAuthenticatorConnectionStringExpression;

        /// <summary>
        /// Ordered journal of open pages, oldest first. Pages before Current form the back stack,
        /// and pages after it, flagged IsForward, form the forward stack.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ObservableBehaviorCollection<PageInstance> _Breadcrumb = new ObservableBehaviorCollection<PageInstance>();
        /// <summary>
        /// Holds the subscription to the current page's property changes; disposed in OnDisposed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly System.Reactive.Disposables.SerialDisposable currentPageChanged = new System.Reactive.Disposables.SerialDisposable();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _CanGoBack;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _CanGoForward;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PageInstance _Current;

        static ModuleViewModel()
        {
            GetAuthenticatorServiceExpression = Expression.Call(typeof(ServiceLocator), "GetService", new[] { typeof(IAuthenticatorService) });
            GetAuthenticatorConnectionStringExpression = Expression.Property(GetAuthenticatorServiceExpression, "ConnectionString");
        }

        public IEnumerable<PageInstance> BackStack
        {
            // Leaves out the current page and any page flagged forward, which leaves the pages
            // behind Current in journal order.
            get { return _Breadcrumb.Where(p => !p.IsForward && !p.IsCurrent); }
        }

        public IEnumerable<PageInstance> Breadcrumb
        {
            get { return _Breadcrumb; }
        }

        public IObservable<IEnumerable<PageInstance>> BreadcrumbChanged
        {
            // Same collection as Breadcrumb, seen as an observable; GoBack and GoForward call
            // OnChanged on it after moving Current.
            get { return _Breadcrumb; }
        }

        public bool CanGoBack
        {
            get { return _CanGoBack; }
            private set
            {
                if (_CanGoBack != value)
                {
                    _CanGoBack = value;
                    SendPropertyChanged("CanGoBack");
                }
            }
        }

        public bool CanGoForward
        {
            get { return _CanGoForward; }
            private set
            {
                if (_CanGoForward != value)
                {
                    _CanGoForward = value;
                    SendPropertyChanged("CanGoForward");
                }
            }
        }

        public PageInstance Current
        {
            get { return _Current; }
            private set
            {
                if (_Current != value)
                {
                    // The old page loses its current and active flags before the new page receives
                    // them.
                    if (_Current != null)
                    {
                        _Current.IsCurrent = false;
                        _Current.IsActive = false;
                    }

                    _Current = value;

                    if (_Current != null)
                    {
                        _Current.IsActive = true;
                        _Current.IsCurrent = true;
                        // Replacing the SerialDisposable's disposable drops the subscription to
                        // the previous page, so only the current page can change title or
                        // description.
                        currentPageChanged.Disposable = ((ViewModelBase)_Current.ViewModel).PropertyChanged.Where(p => p.PropertyName == "ModuleTitle" || p.PropertyName == "ModuleDescription").Subscribe(CurrentPagePropertyChanged);

                        // A page reached by GoBack or GoForward is already in the journal, so only
                        // newly opened pages are appended, at the end.
                        if (!_Breadcrumb.Contains(_Current))
                            _Breadcrumb.Add(_Current);

                        // Example: with journal [A, B, C] and Current B, the index is 1, so
                        // CanGoBack is true and CanGoForward is true because 1 < 2. With Current C
                        // they are true and false.
                        var index = _Breadcrumb.IndexOf(_Current);
                        CanGoBack = index > 0;
                        CanGoForward = index < (_Breadcrumb.Count - 1);
                    }
                    else
                    {
                        // A null Current, as set by ClosePages, disables both directions.
                        CanGoBack = false;
                        CanGoForward = false;
                    }

                    // Description, Title and both stacks depend on Current, so all are announced.
                    SendPropertyChanged("Current");
                    SendPropertyChanged("Description");
                    SendPropertyChanged("Title");
                    SendPropertyChanged("TitleWithSuffix");
                    SendPropertyChanged("BackStack");
                    SendPropertyChanged("ForwardStack");
                }
            }
        }

        public override string Description
        {
            // Prefers the current page view model's ModuleDescription and falls back to the base
            // value when there is no page or the page gives null.
            get { return Current == null ? base.Description : Current.ViewModel.ModuleDescription ?? base.Description; }
            set { base.Description = value; }
        }

        public IEnumerable<PageInstance> ForwardStack
        {
            // Pages after Current, which GoBack flagged as forward.
            get { return _Breadcrumb.Where(p => p.IsForward); }
        }

        public override string Title
        {
            // Same fallback as Description, using the page's ModuleTitle.
            get { return Current == null ? base.Title : Current.ViewModel.ModuleTitle ?? base.Title; }
        }

        [DisplayName(TranslationIds.Back)]
        public virtual void GoBack()
        {
            // Flags the page being left as forward before moving back, so it leaves BackStack and
            // joins ForwardStack. Example: journal [A, B, C] with Current C becomes Current B,
            // with BackStack [A] and ForwardStack [C].
            if (CanGoBack)
            {
                Current.IsForward = true;
                Current = _Breadcrumb[_Breadcrumb.IndexOf(Current) - 1];
                _Breadcrumb.OnChanged();
            }
        }

        [DisplayName(TranslationIds.Forward)]
        public virtual void GoForward()
        {
            if (CanGoForward)
            {
                // Moves to the next page and clears its forward flag; pages after it keep theirs.
                Current = _Breadcrumb[_Breadcrumb.IndexOf(Current) + 1];
                Current.IsForward = false;
                _Breadcrumb.OnChanged();
            }
        }

        public virtual void NavigateJournal(PageInstance pageInstance)
        {
            // Steps one page at a time so every move updates the flags and CanGoBack/CanGoForward.
            // A page in neither stack, such as Current itself, null or an unknown page, changes
            // nothing.
            if (BackStack.Contains(pageInstance))
            {
                while (Current != pageInstance)
                    GoBack();
            }
            else if (ForwardStack.Contains(pageInstance))
            {
                while (Current != pageInstance)
                    GoForward();
            }
        }

        public override void OnLoaded()
        {
            base.OnLoaded();

            // Opens the startup page named in OpenModuleArgs, if there is one, with its argument.
            var openModuleArgs = OpenModuleArgs;
            if (openModuleArgs != null && openModuleArgs.StartupPage != null)
                OpenPage(openModuleArgs.StartupPage, openModuleArgs.Argument);
        }

        public virtual void OpenPage(string pageName, object argument = null)
        {
            // View model types are looked up by convention in the concrete module's assembly. For
            // example, a module type X.Y.MyModule opening page "Orders" looks for
            // X.Y.ViewModels.Orders.
            var pageViewModelType = GetType().Assembly.GetType(GetType().Namespace + ".ViewModels." + pageName);
            if (pageViewModelType == null)
                throw new InvalidOperationException("PageViewModel not found for page " + pageName);

            // Both checks throw on the caller's thread, before any message is sent or page is
            // built.
            if (!ModuleDefinition.GetViews().Contains(pageName))
                throw new InvalidOperationException("Page " + pageName + " is not licensed.");

            // Announces the request on the message bus before the page exists.
            MessageBus.Send<OpenPageArgs>(new OpenPageArgs(this, pageName, argument));

            // Page creation runs as a task on the module's TaskFactory scheduler. OpenPage returns
            // without waiting, and exceptions inside the task do not reach its caller.
            new Task(() =>
            {
                try
                {
                    // While the page view model and view are being built, CurrentViewModel exposes
                    // this module to code on this thread; the finally block clears it even when
                    // creation throws.
                    CurrentViewModel.Value = this;

                    var pageViewModel = CreatePageViewModel(pageName, pageViewModelType, argument);
                    // View is cast to dynamic, so CreatePageView is bound at run time on whatever
                    // object the view provider returns. The result must be IActivatable or the
                    // cast throws.
                    var pageView = (IActivatable)((dynamic)View).CreatePageView(pageName, pageViewModel);

                    // Forward pages are discarded first, so the new page becomes the last journal
                    // entry and CanGoForward ends false. The last constructor argument is true
                    // only when the journal is empty at this point.
                    ClearForwardStack();
                    Current = new PageInstance(pageName, pageViewModel, pageView, _Breadcrumb.Count == 0);

                    LogFormat("Opened Page {0}.", pageName);
                }
                finally
                {
                    CurrentViewModel.Value = null;
                }
            }).LogOnException().Start(TaskFactory.Scheduler);
        }

        /// <summary>
        /// Packs the arguments into a Tuple, which Create unpacks into a constructor whose
        /// parameter types equal the tuple's.
        /// </summary>
        public void OpenPage<TArg1, TArg2>(string pageName, TArg1 arg1, TArg2 arg2)
        {
            OpenPage(pageName, Tuple.Create(arg1, arg2));
        }

        public void OpenPage<TArg1, TArg2, TArg3>(string pageName, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            OpenPage(pageName, Tuple.Create(arg1, arg2, arg3));
        }

        public void OpenPage<TArg1, TArg2, TArg3, TArg4>(string pageName, TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4)
        {
            OpenPage(pageName, Tuple.Create(arg1, arg2, arg3, arg4));
        }

        internal void ClearForwardStack()
        {
            // Copied to an array first, because removing pages while enumerating the filtered view
            // would change the collection being enumerated.
            var forwards = ForwardStack.ToArray();
            forwards.Run(fp => { fp.Dispose(); _Breadcrumb.Remove(fp); });

            CanGoForward = false;
        }

        internal void NavigateJournal(object instance)
        {
            // An instance that is not a PageInstance becomes null, so nothing happens.
            NavigateJournal(instance as PageInstance);
        }

        protected void ClosePages(string newPageName = null, object pageArgument = null)
        {
            // Runs on the IScheduler from the service provider. Clearing Current first disables
            // back and forward. Then every page is disposed and the journal emptied, and a
            // non-empty newPageName opens a fresh first page.
            GetService<IScheduler>().Schedule(() =>
            {
                Current = null;

                Breadcrumb.Run(p => p.Dispose());
                _Breadcrumb.Clear();

                if (!string.IsNullOrEmpty(newPageName))
                    OpenPage(newPageName, pageArgument);
            });
        }

        protected virtual IPageViewModel CreatePageViewModel(string pageName, Type pageViewModelType, object argument)
        {
            // Overridable hook for building page view models; the default goes through Create and
            // the cast throws if the result is not an IPageViewModel.
            return (IPageViewModel)Create(pageViewModelType, argument);
        }

        protected override void OnDisposed()
        {
            try
            {
                base.OnDisposed();
            }
            finally
            {
                // Runs even if base cleanup throws: the subscription to the current page is
                // dropped, pages are closed and the journal disposed.
                currentPageChanged.Dispose();
                ClosePages();
                _Breadcrumb.Dispose();
            }
        }

        private void CurrentPagePropertyChanged(PropertyChangedEventArgs args)
        {
            // Re-announces page changes under this module's property names; a title change also
            // affects TitleWithSuffix.
            switch (args.PropertyName)
            {
                case "ModuleDescription":
                    SendPropertyChanged("Description");
                    break;
                case "ModuleTitle":
                    SendPropertyChanged("Title");
                    SendPropertyChanged("TitleWithSuffix");
                    break;
            }
        }

        /// <summary>
        /// Chooses a public constructor for the argument. With null, a parameterless one is used.
        /// Otherwise the first constructor taking one parameter assignable from the argument's
        /// run-time type wins. Failing that, for a System.Tuple, a constructor whose parameter
        /// types equal the tuple's type arguments in order is used.
        /// </summary>
        protected static object Create(Type type, object argument)
        {
            object result = null;

            var constructors = type.GetConstructors();

            if (argument == null)
            {
                var ctor = constructors.FirstOrDefault(c => c.GetParameters().Length == 0);
                if (ctor != null)
                    result = ctor.Invoke(null);
            }
            else
            {
                var argumentType = argument.GetType();

                var ctor = constructors.FirstOrDefault(c =>
                {
                    var parameters = c.GetParameters();
                    return (parameters.Length == 1) &&
                        (parameters[0].ParameterType.IsAssignableFrom(argumentType));
                });

                // Example: an argument Tuple<int, string>, with no constructor taking that tuple
                // or object, picks a constructor (int, string) and passes Item1 and Item2. A
                // constructor (long, string) does not match, because the types must be equal, not
                // merely assignable.
                if (ctor == null && argumentType.Name.StartsWith("Tuple`") && argumentType.Assembly == typeof(Tuple).Assembly)
                {
                    var argumentTypes = argumentType.GetGenericArguments();
                    ctor = constructors.FirstOrDefault(c =>
                    {
                        var parameters = c.GetParameters();

                        if (parameters.Length != argumentTypes.Length)
                            return false;

                        if (!argumentTypes.SequenceEqual(parameters.Select(p => p.ParameterType).ToArray()))
                            return false;

                        return true;
                    });

                    if (ctor != null)
                        result = ctor.Invoke(Enumerable.Range(1, argumentTypes.Length).Select(i => argumentType.GetProperty("Item" + i).GetValue(argument, null)).ToArray());
                }
            }

            // Reached when no constructor matched, leaving Activator.CreateInstance to choose one
            // for the argument.
            return result ?? Activator.CreateInstance(type, argument);
        }
    }

    /// <summary>
    /// Adds a data context of type TContext, created on first activation and wrapped by the base
    /// class's context provider.
    /// </summary>
    public abstract class ModuleViewModel<TContext>
        : ModuleViewModel
        where TContext : class
    {
        /// <summary>
        /// Placeholders: {0} is the module type name, {1} the context type name, {2} the public
        /// constructors found.
        /// </summary>
        private const string NoContextConstructorsFormat = "No valid constructor found, override the CreateContext() method on ModuleViewModel '{0}'.\r\n\r\nSupported: {1}(IAuthenticatorService service); {1}(string connectionString); {1}()\r\nFound: {2}";

        /// <summary>
        /// Static in a generic class, so there is one cached factory per TContext, shared by every
        /// module using that context type.
        /// </summary>
        private static Func<TContext> bestCreateContext;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TContext _Context;

        public TContext Context
        {
            get { return _Context; }
            protected set
            {
                // Uses reference equality, so assigning the same instance again does nothing. The
                // old provider is disposed before OnContextChanged builds one for the new value
                // and calls OnContextCreated.
                if (!object.ReferenceEquals(_Context, value))
                {
                    if (ContextProvider != null)
                        ContextProvider.Dispose();

                    _Context = value;
                    OnContextChanged(value);
                    SendPropertyChanged("Context");
                }
            }
        }

        public bool HasChanges
        {
            // False while no context provider exists, before the first context is created.
            get { return ContextProvider.CanHaveChanges(); }
        }

        public void RecreateContext()
        {
            // Goes through the Context setter, so the previous provider is disposed and the change
            // is announced.
            Context = CreateContext();
        }

        protected virtual TContext CreateContext()
        {
            // Constructors are tried in order: (IAuthenticatorService), then (string) fed the
            // service's ConnectionString, then a parameterless one. The chosen one is compiled
            // into a delegate and reused.
            if (bestCreateContext == null)
            {
                var ctor = typeof(TContext).GetConstructor(new[] { typeof(IAuthenticatorService) });
                if (ctor != null)
                    bestCreateContext = Expression.Lambda<Func<TContext>>(Expression.New(ctor, GetAuthenticatorServiceExpression)).Compile();
                else
                {
                    ctor = typeof(TContext).GetConstructor(new[] { typeof(string) });
                    if (ctor != null)
                        bestCreateContext = Expression.Lambda<Func<TContext>>(Expression.New(ctor, GetAuthenticatorConnectionStringExpression)).Compile();
                    else
                    {
                        ctor = typeof(TContext).GetConstructor(Type.EmptyTypes);
                        // With no match no factory is kept, so every call throws for the module
                        // asking, listing the public constructors found.
                        bestCreateContext = ctor != null ? Expression.Lambda<Func<TContext>>(Expression.New(ctor)).Compile() : null;
                    }
                }

                // Logs the chosen constructor, or that none was found.
                LogFormat("Best constructor for context {0} => {1}.", typeof(TContext).FullName, ctor != null ? ctor.ToString() : "nothing found!");
            }

            return bestCreateContext != null ? bestCreateContext() : NoValidConstructorFoundForContext();
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // The context is created on the first activation; later activations keep the existing
            // one.
            if (Context == null)
                RecreateContext();
        }

        protected override void OnDisposed()
        {
            try
            {
                base.OnDisposed();
            }
            finally
            {
                // Clears the field directly rather than through Context, so no new provider is
                // built and no change is announced; the base Dispose then disposes the provider.
                _Context = null;
            }
        }

        /// <summary>
        /// Declared to return TContext so it fits the conditional in CreateContext, but it always
        /// throws. The message lists each public constructor as Name(Type param, ...).
        /// </summary>
        private TContext NoValidConstructorFoundForContext()
        {
            var contextName = typeof(TContext).Name;
            var ctors = typeof(TContext).GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            throw new InvalidOperationException(string.Format(NoContextConstructorsFormat, GetType().Name, contextName, string.Join("; ", ctors.Select(c => string.Format("{0}({1})", contextName, string.Join(", ", c.GetParameters().Select(p => string.Format("{0} {1}", p.ParameterType.Name, p.Name))))))));
        }
    }
}
