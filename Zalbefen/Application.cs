/*
 * Hosts the WPF shell as an abstract application base that derived startup classes run by calling
 * Start. Type initialization builds a composition container over this assembly and registers
 * translations. OnStartup registers the remaining services and the skin. Start opens the shell
 * window, and its Loaded event installs the Shell control, registers it as IShellService and marks
 * the app started. Closing the window cancels the close and runs a module save-and-close task,
 * closing again only when every module agreed. Unhandled dispatcher and task exceptions are logged
 * and replace every window's content with an exception viewer.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using Zalbefen.Extensions;
using Zalbefen.Module;
using Zalbefen.Module.View;
using Zalbefen.Module.View.Controls;
using Zalbefen.Module.View.Services;
using Zalbefen.Properties;
using Zalbefen.Services;
using Zalbefen.Translation;
using Zalbefen.Windows;

namespace Zalbefen
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true, Exclude = true, StripAfterObfuscation = true)]
    public abstract class Application : System.Windows.Application, IServiceProvider, System.ComponentModel.INotifyPropertyChanged, Services.IApplicationService
    {
        /// <summary>
        /// Composition catalog and container shared for the whole process; the static constructor
        /// fills them and RegisterKnownServices hands both to ModuleService.
        /// </summary>
        private static readonly System.ComponentModel.Composition.Hosting.AggregateCatalog catalog;
        private static readonly System.ComponentModel.Composition.Hosting.CompositionContainer container;
        /// <summary>
        /// Set by the first handled exception and never cleared, so any later exception is reported
        /// as unhandled and reaches its default handling.
        /// </summary>
        private bool showingUnhandledExceptions;
        /// <summary>
        /// UI-thread scheduler, null until the shell window has loaded; the close flow uses it to
        /// run OnClose and its continuation on the dispatcher.
        /// </summary>
        private static TaskScheduler taskScheduler;
        private string _Header;
        private string _Title;
        /// <summary>
        /// Starts true so the first window close is always cancelled and routed through the module
        /// check; it becomes false only when that check lets every module close.
        /// </summary>
        private bool hasChanges = true;

        /// <summary>
        /// Seeded with an empty handler so SendPropertyChanged can raise the event without a null
        /// check.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = (sender, args) => { };

        static Application()
        {
            // The container reads from the aggregate catalog, so catalogs added to it later also
            // become part of the container.
            container = new System.ComponentModel.Composition.Hosting.CompositionContainer(catalog = new System.ComponentModel.Composition.Hosting.AggregateCatalog());
            catalog.Catalogs.Add(new System.ComponentModel.Composition.Hosting.AssemblyCatalog(typeof(Application).Assembly));

            // Runs during type initialization, before OnStartup registers the other services, so
            // the translation service must already be available from ServiceLocator.
            RegisterStaticServices();
        }

        protected Application()
        {
            Resources = new System.Windows.ResourceDictionary();
            // Loads the shared theme from this base class's own assembly; derived skins are merged
            // later by LoadCustomShellSkin.
            Resources.MergedDictionaries.Add(LoadBamlFromAssembly<System.Windows.ResourceDictionary>(typeof(Application), "Themes/Generic.xaml"));

            // Walks the new dictionary and its merged dictionaries, passing every entry through
            // Run.
            WalkDictionary(Resources);

            DispatcherUnhandledException += OnUnhandledException;
            // Both exception sources lead to the same OnUnhandledException(Exception) core, which
            // decides whether each is marked handled or observed.
            TaskScheduler.UnobservedTaskException += OnUnhandledException;
        }

        public string Header
        {
            // Falls back to Title while no header was set, so the header tracks the title until a
            // derived class assigns one.
            get { return _Header ?? _Title; }
            protected set
            {
                if (_Header != value)
                {
                    _Header = value;
                    SendPropertyChanged("Header");
                }
            }
        }

        internal static Application Instance
        {
            // The cast throws if the running WPF application is not derived from this class.
            get { return (Application)Current; }
        }

        public static ApplicationStatusFlags CurrentStatus { get; private set; }


        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    SendPropertyChanged("Title");

                    // Header reads Title while _Header is null, so bindings on Header must be told
                    // it changed too.
                    if (_Header == null)
                        SendPropertyChanged("Header");
                }
            }
        }

        /// <summary>
        /// Returns an unstarted task, so the caller must Start it; the result is true when closing
        /// was cancelled and false once every module's OnClose has run.
        /// </summary>
        public Task<bool> CreateCloseModulesTask(params IModule[] modules)
        {
            // View models are resolved on the calling thread, before the task runs on another.
            var viewModels = modules.Select(m => GetModuleViewModel(m)).ToArray();
            return new Task<bool>(() =>
            {
                // Groups view models by their preview-save answer; for example, answers
                // SaveChanges, NoChange and SaveChanges give two groups with two and one members.
                var modulesWhichAskedToSave = AskViewModels(viewModels, c =>
                {
                    var args = new Module.PreviewSaveArgs(c.ContextProvider);
                    c.OnPreviewSave(args);
                    return args.Result;
                });
                // A single Cancel answer stops the whole close and the task returns true.
                if (!modulesWhichAskedToSave.ContainsKey(PreviewSaveResult.Cancel))
                {
                    Zalbefen.Module.ModuleViewModelBase[] viewModelsWhichCanSave;
                    if (modulesWhichAskedToSave.TryGetValue(PreviewSaveResult.SaveChanges, out viewModelsWhichCanSave))
                    {
                        var modulesToSave = viewModelsWhichCanSave.Select(c => c.ServiceProvider.GetService<ModuleInstance>()).ToArray();
                        // Only modules that answered SaveChanges are listed; IsMulti picks the
                        // singular or plural prompt text.
                        var saveModulesDialogArgs = CreateSaveModulesArgs(modulesToSave);
                        var message = ServiceLocator.GetService<ITranslationService>().Translate(saveModulesDialogArgs.IsMulti ? TranslationIds.SaveModules : TranslationIds.SaveModule);
                        ServiceLocator.GetService<IDialogService>().ShowDialogBox(message, "DIALOG_SaveModules", saveModulesDialogArgs);

                        if (saveModulesDialogArgs.Result == PreviewSaveResult.Cancel)
                            return true;
                    }

                    // Check PreviewClose
                    var modulesWhichCanClose = AskViewModels(viewModels, c =>
                    {
                        var args = new System.ComponentModel.CancelEventArgs();
                        c.OnPreviewClose(args);
                        return args.Cancel;
                    });
                    if (!modulesWhichCanClose.ContainsKey(true))
                    {
                        // OnClose must run on the UI thread, so it is queued to the captured
                        // dispatcher scheduler and the background task blocks until it finishes.
                        new TaskFactory(taskScheduler).StartNew(() =>
                        {
                            viewModels.Run(c => c.OnClose());
                        }).Wait();

                        return false;
                    }
                }

                // Reached only when some module refused to close; the Cancel case already returned
                // true directly.
                return true;
            }).LogOnException<bool>();
        }

        public T GetService<T>() where T : class
        {
            return ServiceLocator.GetService<T>();
        }

        public object GetService(Type serviceType)
        {
            return ServiceLocator.GetServiceByType(serviceType);
        }

        protected virtual SaveModulesArgs CreateSaveModulesArgs(ModuleInstance[] pendingChanges)
        {
            return new SaveModulesArgs(pendingChanges);
        }

        protected virtual System.Windows.Window CreateShellWindow()
        {
            return new ShellWindow();
        }

        protected virtual System.Windows.Media.ImageSource CreateShellWindowIcon()
        {
            try
            {
                // Any failure gives a null icon rather than stopping startup. The image source is a
                // copy, so the icon, the bitmap and its GDI handle are released once it is made.
                using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetEntryAssembly().Location))
                using (var bitmap = icon.ToBitmap())
                {
                    var hBitmap = bitmap.GetHbitmap();
                    try
                    {
                        return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                    finally
                    {
                        // GetHbitmap creates a GDI bitmap that the managed bitmap does not own, so
                        // it is released here even when conversion throws.
                        DeleteObject(hBitmap);
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        protected virtual void LoadCustomShellSkin(string shellName)
        {
            // Looks in the derived application's assembly through GetType(); a missing resource
            // yields null and the skin is skipped.
            var customShellTheme = LoadBamlFromBootstrapper<System.Windows.ResourceDictionary>(shellName);
            if (customShellTheme != null)
            {
                WalkDictionary(customShellTheme);
                // Merged after Generic.xaml, so keys defined in both resolve to the custom skin's
                // value.
                Resources.MergedDictionaries.Add(customShellTheme);
            }
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnServicesLoaded()
        {
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Services are registered before the OnServicesLoaded hook runs, so overrides can
            // resolve them; the base startup, which raises the Startup event, runs last.
            RegisterKnownServices();
            OnServicesLoaded();

            LoadCustomShellSkin("Theme.xaml");

            base.OnStartup(e);
        }

        protected virtual bool OnUnhandledException(Exception ex)
        {
            // Returning false leaves the exception unhandled: under a debugger it breaks normally,
            // and while a viewer is already up a second one is not stacked.
            if (showingUnhandledExceptions || System.Diagnostics.Debugger.IsAttached)
                return false;

            var exceptionService = ServiceLocator.GetService<IExceptionService>();

            if (exceptionService != null)
                exceptionService.Log(ex);
            else
                System.Diagnostics.Trace.WriteLine(ex);

            // Set before the dispatcher work is queued so exceptions raised in the meantime are
            // not shown twice.
            showingUnhandledExceptions = true;
            if (!Dispatcher.HasShutdownStarted)
                Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    // Replaces the content of every open window, shell included, with a viewer
                    // bound to the exception.
                    Windows.Cast<System.Windows.Window>().Run(w =>
                    {
                        w.Content = new UnhandledExceptionViewer()
                        {
                            DataContext = ex
                        };
                    });
                }));

            return true;
        }

        protected void SendPropertyChanged(string propertyName)
        {
            // Argument objects come from a per-name cache instead of a new instance for each
            // change.
            PropertyChanged(this, Extensions.PropertyChangedArgsCache.Get(propertyName));
        }

        protected void Start()
        {
            // Order matters: icon, shared resources and handlers are attached before Run shows the
            // window, and Run blocks until the application shuts down.
            var shellWindow = CreateShellWindow();
            shellWindow.CommandBindings.Add(new System.Windows.Input.CommandBinding(ZalbefenCommands.Logout, LogoutExecuted));
            shellWindow.CommandBindings.Add(new System.Windows.Input.CommandBinding(ZalbefenCommands.Restart, RestartExecuted));
            shellWindow.Icon = CreateShellWindowIcon();
            shellWindow.Resources = Resources;
            shellWindow.Loaded += OnHostLoaded;
            shellWindow.Closing += OnHostClosing;
            // The window title follows this object's Title through a binding, which works because
            // the class raises PropertyChanged.
            shellWindow.SetBinding(System.Windows.Window.TitleProperty, new System.Windows.Data.Binding("Title") { Source = this });
            MainWindow = shellWindow;

            Run(shellWindow);
        }

        internal T LoadBamlFromBootstrapper<T>(string relativeName) where T : class
        {
            return LoadBamlFromAssembly<T>(GetType(), relativeName);
        }

        private void OnHostClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // After the module task reports false, hasChanges is false and the Close call from the
            // continuation passes straight through here.
            if (hasChanges)
            {
                // The close is always cancelled first because the module check is asynchronous and
                // cannot answer within this handler.
                e.Cancel = true;

                var shell = ServiceLocator.GetService<IShellService>();
                var modules = shell.Regions.SelectMany(r => r.ActiveModules).ToArray();
                
                var t = CreateCloseModulesTask(modules);
                t.ContinueWith(t2 =>
                {
                    // The continuation runs on the UI scheduler, so it can touch MainWindow; true
                    // keeps the window open.
                    hasChanges = t2.Result;
                    if (!hasChanges)
                        MainWindow.Close();
                }, taskScheduler);

                t.Start();
            }
        }

        private void OnHostLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Captured here because this handler runs on the UI thread once the dispatcher context
            // exists.
            taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            var window = (System.Windows.Window)sender;
            // Detached on first run so the shell is created only once.
            window.Loaded -= OnHostLoaded;
            window.Language = XmlLanguage.GetLanguage(ServiceLocator.GetService<ITranslationService>().Language);

            var shell = new Zalbefen.Windows.Shell();
            window.Content = shell;

            // Registered before OnLoaded runs, so derived code and the close handler can find the
            // shell through IShellService.
            ServiceLocator.RegisterService(typeof(IShellService), shell, true);

            // Forces the template to be applied now rather than waiting for the first layout pass.
            shell.ApplyTemplate();
            shell.Loaded += OnShellLoaded;
        }

        private void OnShellLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var shell = (Windows.Shell)sender;
            shell.Loaded -= OnShellLoaded;

            OnLoaded();

            // The started flag is set only after derived OnLoaded code has finished.
            SetApplicationFlag(ApplicationStatusFlags.IsStarted, true);
        }

        private void OnUnhandledException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs args)
        {
            if (OnUnhandledException(args.Exception))
                args.SetObserved();
        }

        private void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = OnUnhandledException(e.Exception);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public static void Restart()
        {
            if (System.Windows.Application.ResourceAssembly == null)
                throw new NotSupportedException("RestartNotSupported");

            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                var appHref = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.UpdatedApplicationFullName;
                System.Windows.Application.Current.Shutdown();
                // For a network deployment the updated application is launched through the CLR
                // host after shutdown is requested.
                ProcessInformation.CorLaunchApplication(0, appHref, 0, null, 0, null, new ProcessInformation());
            }
            else
            {
                // Element 0 of the command line is the executable path, so only the later
                // arguments are rebuilt, each in quotes.
                var arguments = Environment.GetCommandLineArgs();
                var stringBuilder = new System.Text.StringBuilder((arguments.Length - 1) * 16);
                // Every argument but the last gets a trailing space; for example, arguments a and
                // b give "a" "b" with no trailing space after b.
                for (int i = 1; i < arguments.Length - 1; i++)
                {
                    stringBuilder.Append('"');
                    stringBuilder.Append(arguments[i]);
                    stringBuilder.Append("\" ");
                }

                if (arguments.Length > 1)
                {
                    stringBuilder.Append('"');
                    stringBuilder.Append(arguments[arguments.Length - 1]);
                    stringBuilder.Append('"');
                }

                var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                var startInfo = currentProcess.StartInfo;
                // Starts the same executable file the current process was launched from.
                startInfo.FileName = currentProcess.MainModule.FileName;
                if (stringBuilder.Length > 0)
                    startInfo.Arguments = stringBuilder.ToString();

                // Shutdown must run on the dispatcher thread, so calls from other threads are
                // marshalled synchronously before the new process starts.
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                    System.Windows.Application.Current.Shutdown();
                else
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(System.Windows.Application.Current.Shutdown));

                System.Diagnostics.Process.Start(startInfo);
            }
        }

        protected static void UseSplashScreen(string resourceName, bool topMost = true)
        {
            // The splash screen closes by itself once the application's main window is shown.
            new System.Windows.SplashScreen(resourceName).Show(true, topMost);
        }

        private static Dictionary<TResult, ModuleViewModelBase[]> AskViewModels<TResult>(IEnumerable<ModuleViewModelBase> viewModels, Func<ModuleViewModelBase, TResult> ask)
        {
            // Results become dictionary keys, so an empty input gives an empty dictionary and
            // callers find neither Cancel nor a refusal.
            return viewModels.Select(c => new { ViewModel = c, Result = ask(c) }).GroupBy(r => r.Result, r => r.ViewModel).ToDictionary(g => g.Key, g => g.ToArray());
        }

        /// <summary>
        /// Accepts a view model directly, a module instance, or a module view whose service
        /// provider supplies the instance; anything else yields null.
        /// </summary>
        private static ModuleViewModelBase GetModuleViewModel(IModule module)
        {
            var viewModel = module as ModuleViewModelBase;
            if (viewModel == null)
            {
                var moduleInstance = module as ModuleInstance;
                if (moduleInstance == null)
                {
                    var moduleView = module as ModuleViewBase;
                    if (moduleView != null)
                        moduleInstance = moduleView.ServiceProvider.GetService<ModuleInstance>();
                }

                if (moduleInstance != null)
                    viewModel = moduleInstance.ViewModel;
            }

            return viewModel;
        }

        private static T LoadBamlFromAssembly<T>(Type type, string relativeName) where T : class
        {
            try
            {
                // Builds a component pack URI from the assembly name; for an assembly named Foo
                // this is /Foo;component/Theme.xaml.
                return System.Windows.Application.LoadComponent(new Uri("/" + type.Assembly.GetName().Name + ";component/" + relativeName, UriKind.Relative)) as T;
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }

        private static void LogoutExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            ServiceLocator.GetService<IAuthenticatorService>().Logout();
        }

        private static void RegisterKnownServices()
        {
            ServiceLocator.RegisterService(typeof(IApplicationService), System.Windows.Application.Current, true);
            ServiceLocator.RegisterService(typeof(IScheduler), new DispatcherScheduler(System.Windows.Application.Current.Dispatcher), true);
            ServiceLocator.RegisterService(typeof(IDialogService), new DialogService(System.Windows.Application.Current.Dispatcher), true);
            // Authentication is registered with a SQL Server connection type.
            ServiceLocator.RegisterService(typeof(IAuthenticatorService), new Components.Authenticator.DatabaseAuthenticatorService<System.Data.SqlClient.SqlConnection>(), true);

            // The module service gets the same catalog and container built in the static
            // constructor.
            ServiceLocator.RegisterService(typeof(IModuleService), new ModuleService(catalog, container), true);
            ServiceLocator.RegisterService(typeof(IColorService), DynamicColorDictionary.Instance, true);
            
            // Observe property changes
            ViewModelExtensions.FlagChanged.ObserveOnDispatcher().Subscribe((_) => System.Windows.Input.CommandManager.InvalidateRequerySuggested());
        }

        private static void RegisterStaticServices()
        {
            // Translation
            var translationService = ServiceLocator.GetService<ITranslationService>();
            translationService.Add(new ResourceTranslationProvider(Zalbefen.Properties.Resources.ResourceManager), -1);
        }

        private static void WalkDictionary(System.Windows.ResourceDictionary dict)
        {
            // Passes every entry of this dictionary through Run, then recurses into its merged
            // dictionaries.
            dict.Cast<System.Collections.DictionaryEntry>().Run();

            dict.MergedDictionaries.Run(WalkDictionary);
        }

        private static void RestartExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            Restart();
        }

        void Services.IApplicationService.SetApplicationFlag(ApplicationStatusFlags flag, bool state) { SetApplicationFlag(flag, state); }
        /// <summary>
        /// A message goes out only when the flags really change; for example, setting IsStarted
        /// twice sends one message.
        /// </summary>
        private static void SetApplicationFlag(ApplicationStatusFlags flag, bool state)
        {
            var previous = CurrentStatus;
            if (state)
                CurrentStatus |= flag;
            else
                CurrentStatus &= ~flag;

            if (previous != CurrentStatus)
            {
                MessageBus.Send(new ApplicationStatusChangedArgs(CurrentStatus, flag));
            }
        }

        /// <summary>
        /// Sequential layout so this class matches the native process information record filled in
        /// by CorLaunchApplication.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        [System.Security.SuppressUnmanagedCodeSecurity]
        private sealed class ProcessInformation
        {
            /// <summary>
            /// Marks a closed handle so a later Close call, including from the finalizer, skips it.
            /// </summary>
            private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
            public nint hProcess = IntPtr.Zero;
            public nint hThread = IntPtr.Zero;
            public int dwProcessId;
            public int dwThreadId;

            [System.Runtime.InteropServices.DllImport("clr.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
            public static extern void CorLaunchApplication(uint hostType, string applicationFullName, int manifestPathsCount, string[] manifestPaths, int activationDataCount, string[] activationData, ProcessInformation processInformation);

            [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true, SetLastError = true)]
            private static extern bool CloseHandle(System.Runtime.InteropServices.HandleRef handle);

            ~ProcessInformation()
            {
                Close();
            }

            [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
            private void Close()
            {
                // Zero means the handle was never filled in, and the invalid value means it was
                // already closed.
                if (hProcess != IntPtr.Zero && hProcess != INVALID_HANDLE_VALUE)
                {
                    CloseHandle(new System.Runtime.InteropServices.HandleRef(this, hProcess));
                    hProcess = INVALID_HANDLE_VALUE;
                }

                if (hThread != IntPtr.Zero && hThread != INVALID_HANDLE_VALUE)
                {
                    CloseHandle(new System.Runtime.InteropServices.HandleRef(this, hThread));
                    hThread = INVALID_HANDLE_VALUE;
                }
            }
        }
    }
}
