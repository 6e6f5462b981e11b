/*
 * Keeps the list of module definitions and opens modules on request. The constructor reads module
 * definitions compiled as BAML into the entry assembly's resources, attaches icons, appends two
 * built-in modules and subscribes to OpenModuleArgs on the message bus. Opening a module finds or
 * requests a region and loads the view and module assemblies into the shared AggregateCatalog once
 * each. It then composes the view model and the view while the region, definition and args are
 * registered as temporary services. A static AssemblyResolve handler, which acts only while an
 * assembly is being loaded, resolves that assembly's dependencies from its own folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using Zalbefen.Collections;
using Zalbefen.Mapping;
using Zalbefen.Module;
using Zalbefen.Module.View;
using Zalbefen.Windows;
using Application = Zalbefen.Application;
using Region = Zalbefen.Windows.Region;

namespace Zalbefen.Services
{
    internal sealed class ModuleService : IModuleService, IDisposable
    {
        /// <summary>
        /// Appended to module URIs to name the catalog file, and to dependency names in
        /// OnAssemblyResolve.
        /// </summary>
        private const string Extension = ".dll";
        /// <summary>
        /// Joined with an icon file name found under moduledefinitions/icons/ in the compiled
        /// resources.
        /// </summary>
        private const string ModuleIconPrefix = "pack://application:,,,/ModuleDefinitions/Icons/";
        private readonly AggregateCatalog catalog;
        private readonly CompositionContainer container;
        /// <summary>
        /// URIs, without extension, that have already been loaded; compared case-insensitively, so
        /// differently cased paths load once.
        /// </summary>
        private readonly HashSet<string> loadedBinaries = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly SubscriptionList subscriptions = new SubscriptionList();
        private readonly object syncRoot = new object();
        private readonly ObservableBehaviorCollection<ModuleDefinition> _ModuleDefinitions = new ObservableBehaviorCollection<ModuleDefinition>();
        /// <summary>
        /// Static and shared by every instance because the AssemblyResolve handler is static; true
        /// only inside LoadAndCacheBinary's try block.
        /// </summary>
        private static bool loadingBinary;
        private static readonly Uri modulePlaceholderIcon = new Uri("/Zalbefen;component/Themes/Resources/Images/ModulePlaceholder.png", UriKind.Relative);

        static ModuleService()
        {
            // Registered once per AppDomain, before any instance can load a module assembly.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
        }

        public ModuleService(AggregateCatalog catalog, CompositionContainer container)
        {
            this.catalog = catalog;
            this.container = container;

            // Definitions load in the constructor, so ModuleDefinitions is filled as soon as the
            // service exists.
            LoadModuleDefinitions();
        }

        public IEnumerable<ModuleDefinition> ModuleDefinitions
        {
            get { return _ModuleDefinitions; }
        }

        /// <summary>
        /// The same collection object as ModuleDefinitions, seen through its observable interface.
        /// </summary>
        public IObservable<IEnumerable<ModuleDefinition>> ModuleDefinitionsChanged
        {
            get { return _ModuleDefinitions; }
        }

        /// <summary>
        /// Listeners receive the RegionMissingArgs sent by OnOpenModuleDefinition and can supply a
        /// region by setting its Region.
        /// </summary>
        public IObservable<RegionMissingArgs> RegionMissing
        {
            get { return MessageBus.Listen<RegionMissingArgs>(); }
        }

        public bool RemoveModuleDefinition(ModuleDefinition md)
        {
            // Definitions are only flagged and given BlockUserLaunchable, never taken out of the
            // collection; a second call returns false and raises no further change.
            if (!md.IsRemoved)
            {
                md.IsRemoved = true;
                md.AdvancedProperties |= ModuleFlags.BlockUserLaunchable;
                
                _ModuleDefinitions.OnChanged();

                return true;
            }

            return false;
        }

        private void Add(ModuleDefinition moduleDefinition, params string[] icons)
        {
            // Takes the first icon whose name starts with ModuleClass plus a dot, ignoring case:
            // ModuleClass Foo.Bar matches foo.bar.png. With no match, FirstOrDefault gives null,
            // the URI ends in '/', TryLoad returns null, and the placeholder is used.
            if (moduleDefinition.Icon == null && icons != null && icons.Length > 0)
                moduleDefinition.Icon = TryLoad(ModuleIconPrefix + icons.FirstOrDefault(icon => icon.StartsWith(moduleDefinition.ModuleClass + ".", StringComparison.InvariantCultureIgnoreCase)));

            if (moduleDefinition.Icon == null)
                moduleDefinition.Icon = modulePlaceholderIcon;

            _ModuleDefinitions.Add(moduleDefinition);
        }

        private void AddZalbefenModules()
        {
            Add(new ModuleDefinition
            {
                ApplicationStatusRequirements = ApplicationStatusFlags.IsStarted,
                StartupType = ModuleStartupType.Auto,
                DefaultRegion = "Authenticator",
                ModuleClass = "Zalbefen.Authenticator",
                ModuleViewClass = "Zalbefen.Authenticator",
                Name = "Zalbefen.Authenticator",
                AdvancedProperties = ModuleFlags.BlockUserLaunchable | ModuleFlags.SingleInstance,
                IsZalbefenModule = true
            });

            Add(new ModuleDefinition
            {
                ApplicationStatusRequirements = ApplicationStatusFlags.IsStarted,
                StartupType = ModuleStartupType.Auto,
                DefaultRegion = "Menu",
                ModuleClass = "Zalbefen.Menu",
                ModuleViewClass = "Zalbefen.Menu",
                Name = "Zalbefen.Menu",
                AdvancedProperties = ModuleFlags.BlockUserLaunchable,
                IsZalbefenModule = true
            });
        }

        private void LoadAndCacheBinary(string uri)
        {
            // Checked once without the lock and again inside it, so only one thread adds the
            // catalog for a given URI.
            if (uri != null && !loadedBinaries.Contains(uri))
            {
                lock (syncRoot)
                {
                    if (!loadedBinaries.Contains(uri))
                    {
                        try
                        {
                            loadingBinary = true;
                            // If LoadBinaryCatalog throws, the URI is not recorded, so the next
                            // open tries again; the exception reaches the caller.
                            var binCat = LoadBinaryCatalog(uri + Extension);
                            if (binCat != null)
                                catalog.Catalogs.Add(binCat);

                            // Recorded even when no catalog was returned, so a null result is not
                            // retried.
                            loadedBinaries.Add(uri);
                        }
                        finally
                        {
                            loadingBinary = false;
                        }
                    }
                }
            }
        }

        private void LoadModuleDefinitions()
        {
            Application app = Application.Instance;
            _ModuleDefinitions.Clear();
            
            try
            {
                Assembly entryAsm = app.GetType().Assembly;

                // WPF compiles XAML pages into <assembly name>.g.resources, keyed by their paths
                // with a .baml extension.
                using (var resourceStream = entryAsm.GetManifestResourceStream(entryAsm.GetName().Name + ".g.resources"))
                {
                    if (resourceStream != null)
                    {
                        using (var rs = new ResourceReader(resourceStream))
                        {
                            var keys = rs.Cast<DictionaryEntry>().Select(entry => (string)entry.Key);
                            // Icon names relative to the icons folder: the key
                            // moduledefinitions/icons/foo.bar.png gives foo.bar.png.
                            var moduleDefinitionIcons = keys.Where(key => key.StartsWith("moduledefinitions/icons/", StringComparison.InvariantCultureIgnoreCase)).Select(key => key.Substring("moduledefinitions/icons/".Length)).ToArray();

                            // Each BAML under moduledefinitions/ is loaded as a ModuleDefinition
                            // through its .xaml path (moduledefinitions/foo.baml becomes
                            // moduledefinitions/foo.xaml), then sorted by MenuOffset before being
                            // added.
                            keys.Where(key => key.StartsWith("moduledefinitions/", StringComparison.InvariantCultureIgnoreCase) && key.EndsWith(".baml"))
                                .Select(key => Path.ChangeExtension(key, "xaml").ToLower())
                                .Select(app.LoadBamlFromBootstrapper<ModuleDefinition>)
                                .OrderBy(md => md.MenuOffset)
                                .Run(md => Add(md, moduleDefinitionIcons));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged, and the built-in modules are still appended and the
                // subscription still made.
                ServiceLocator.GetService<IExceptionService>().Log(e);
            }

            // Built-in modules go after the resource-defined ones, whatever their MenuOffset.
            AddZalbefenModules();

            // Open requests are handled on the dispatcher thread.
            subscriptions.Subscribe(MessageBus.Listen<OpenModuleArgs>().ObserveOnDispatcher(), OnOpenModuleDefinition);
        }

        private void OnOpenModuleDefinition(OpenModuleArgs args)
        {
            // A definition that cannot open in the current application status is ignored without
            // any message.
            if (!args.ModuleDefinition.CanOpen(Application.CurrentStatus))
                return;

            var region = ServiceLocator.GetService<IShellService>().FindRegion(args.Region) as Region;
            if (region == null)
            {
                // When the shell has no such region, the request is broadcast and any Region that
                // a listener set on the args is used; if there is none, nothing opens.
                var rma = new RegionMissingArgs(args);
                MessageBus.Send(rma);
                region = rma.Region as Region;
            }

            if (region != null)
            {
                // For a single-instance module, an already active instance in the region becomes
                // the current module instead of a second one being created.
                if (args.ModuleDefinition.AdvancedProperties.HasFlag(ModuleFlags.SingleInstance))
                {
                    var module = region.FindActiveModule(args.ModuleDefinition);
                    if (module != null)
                    {
                        region.CurrentModule = module;
                        return;
                    }
                }

                // The view's assembly is loaded before the module's; a null URI is skipped.
                LoadAndCacheBinary(args.ModuleDefinition.ModuleViewUri);
                LoadAndCacheBinary(args.ModuleDefinition.ModuleUri);

                // Region, definition and args are available from ServiceLocator only while the
                // exports below are created, and the registrations end when the using blocks exit.
                using (ServiceLocator.RegisterTempService(typeof(IRegion), region, false))
                using (ServiceLocator.RegisterTempService(typeof(ModuleDefinition), args.ModuleDefinition, false))
                using (ServiceLocator.RegisterTempService(typeof(OpenModuleArgs), args, false))
                {
                    // The view model export is looked up by the contract name ModuleClass; a
                    // missing export throws rather than opening a partial module.
                    var viewModel = container.GetExportedValueOrDefault<ModuleViewModelBase>(args.ModuleDefinition.ModuleClass);
                    if (viewModel == null)
                        throw new InvalidOperationException("Could not load ModuleViewModel for " + args.ModuleDefinition);

                    // The new view model is offered as INotifyPropertyChanged and IDynamicService
                    // while the view is composed; the view contract falls back to ModuleClass when
                    // ModuleViewClass is null.
                    using (ServiceLocator.RegisterTempService(typeof(INotifyPropertyChanged), viewModel, false))
                    using (ServiceLocator.RegisterTempService(typeof(IDynamicService), viewModel, false))
                    {
                        var view = container.GetExportedValueOrDefault<ModuleViewBase>(args.ModuleDefinition.ModuleViewClass ?? args.ModuleDefinition.ModuleClass);
                        if (view == null)
                            throw new InvalidOperationException("Could not load ModuleView for " + args.ModuleDefinition);

                        region.Add(new ModuleInstance(args, viewModel, view));
                    }
                }
            }
        }

        private static ComposablePartCatalog LoadBinaryCatalog(string uri)
        {
            // Paths are relative to the entry assembly's folder, and leading slashes are trimmed
            // so Path.Combine does not treat the URI as rooted: /Modules/Foo.dll becomes <exe
            // folder>\Modules\Foo.dll.
            var assemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), uri.TrimStart('/', '\\'));
            if (!File.Exists(assemblyPath))
                throw new InvalidOperationException("Module component not found, file '" + assemblyPath + "' does not exist.");
            
            // LoadFile loads from this exact path; dependencies requested while loadingBinary is
            // set are looked for by OnAssemblyResolve.
            var asm = Assembly.LoadFile(assemblyPath);
            if (asm != null)
                return new AssemblyCatalog(asm);

            return null;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Outside LoadAndCacheBinary, and for requests from GAC assemblies, returns null and
            // resolves nothing.
            if (loadingBinary)
            {
                var requestingAssembly = args.RequestingAssembly;
                if (requestingAssembly != null && !requestingAssembly.GlobalAssemblyCache)
                {
                    var requestingAssemblyDir = Path.GetDirectoryName(requestingAssembly.Location);
                    var requestedAssemblyName = new AssemblyName(args.Name);
                    // The dependency is looked for as <simple name>.dll next to the requesting
                    // assembly, ignoring version and culture: a request for Bar from <dir>\Foo.dll
                    // tries <dir>\Bar.dll.
                    var requestedAssemblyFileName = Path.Combine(requestingAssemblyDir, requestedAssemblyName.Name + Extension);

                    if (File.Exists(requestedAssemblyFileName))
                        return Assembly.LoadFile(requestedAssemblyFileName);
                }
            }

            return null;
        }
        
        private static Uri TryLoad(string uriString)
        {
            try
            {
                // Empty strings, and URIs ending in '/' (the prefix with no icon name), are
                // rejected before a Uri is built.
                if (string.IsNullOrEmpty(uriString) || uriString.EndsWith("/"))
                    return null;

                Uri uri = new Uri(uriString, UriKind.Absolute);
                // EndInit makes the image load, so a missing or unreadable resource throws and
                // yields null; only the URI is kept.
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.UriSource = uri;
                img.EndInit();
                return uri;
            }
            catch
            {
                return null;
            }
        }

        public void Dispose()
        {
            try
            {
                // Each definition is disposed first, and finally makes sure the collection and the
                // subscriptions are disposed even if one definition throws.
                ModuleDefinitions.Run(md => md.Dispose());
            }
            finally
            {
                _ModuleDefinitions.Dispose();
                subscriptions.Dispose();
            }
        }
    }
}
