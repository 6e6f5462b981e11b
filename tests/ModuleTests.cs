/*
 * Drives a ModuleViewModel through page navigation without WPF. PageViews plays the module's view.
 * The module asks it for page views and services, and it answers with the module definition, with
 * itself, or by asking the service locator. The page classes live in Orders.ViewModels, and the
 * definition's Pages list decides which of them the module may open. OpenPage waits for each
 * asynchronous open to finish, so every assertion sees the settled journal.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Zalbefen.Mapping;
using Zalbefen.Module;
using Zalbefen.Services;
using Zalbefen.Tests.Orders;
using Zalbefen.Tests.Orders.ViewModels;

namespace Zalbefen.Tests.Orders
{
    public class OrdersModule : ModuleViewModel
    {
    }

    /// <summary>
    /// Stands for the module's view, which builds the page views (ModuleView is WPF).
    /// </summary>
    public sealed class PageViews : IServiceProvider, IDynamicService
    {
        private readonly ModuleDefinition definition;

        public PageViews(ModuleDefinition definition)
        {
            this.definition = definition;
        }

        /// <summary>
        /// Every page gets a fresh PageViewStandIn, whatever its name or view model.
        /// </summary>
        public object CreatePageView(string pageName, INotifyPropertyChanged pageViewModel)
        {
            return new PageViewStandIn();
        }

        public object GetProvider()
        {
            return this;
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IDynamicService))
                return this;

            return serviceType == typeof(ModuleDefinition) ? definition : ServiceLocator.GetServiceByType(serviceType);
        }
    }

    public sealed class PageViewStandIn : IActivatable
    {
        /// <summary>
        /// Handlers are discarded, so the event is never raised.
        /// </summary>
        public event EventHandler IsActiveChanged { add { } remove { } }

        public bool IsActive { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace Zalbefen.Tests.Orders.ViewModels
{
    public class List : PageViewModel
    {
    }

    public class Detail : PageViewModel
    {
        /// <summary>
        /// The tuple passed to OpenPage supplies these two arguments in order: 7 and 'Order 7' in
        /// the navigation test.
        /// </summary>
        public Detail(int id, string name)
        {
            Id = id;
            ModuleTitle = name;
        }

        public int Id { get; private set; }
    }

    public class Hidden : PageViewModel
    {
    }
}

namespace Zalbefen.Tests
{
    public class ModuleTests
    {
        private static OrdersModule OpenModule()
        {
            TestServices.Ensure();
            var module = new OrdersModule();
            // Only List and Detail are listed in Pages; Hidden exists as a class but is not
            // listed, so opening it is refused.
            module.ServiceProvider = new PageViews(new ModuleDefinition { Name = "Orders", Pages = "List;Detail" });
            return module;
        }

        private static void OpenPage(OrdersModule module, string pageName, object argument = null)
        {
            // The page opens on the module's task scheduler; ForwardStack is the last change it sends.
            using (var opened = new ManualResetEventSlim())
            using (module.PropertyChanged.Where(p => p.PropertyName == "ForwardStack").Subscribe(_ => opened.Set()))
            {
                module.OpenPage(pageName, argument);
                Assert.True(opened.Wait(5000), "page not opened");
            }
        }

        [Fact]
        public void AnAutoModuleOpensItselfOnceItsStatusIsReached()
        {
            var definition = new ModuleDefinition { Name = "tests.auto", StartupType = ModuleStartupType.Auto, ApplicationStatusRequirements = ApplicationStatusFlags.IsStarted | ApplicationStatusFlags.IsAuthenticated };
            var opened = new List<OpenModuleArgs>();
            using (definition)
            using (MessageBus.Listen<OpenModuleArgs>().Where(a => a.ModuleDefinition == definition).Subscribe(opened.Add))
            {
                MessageBus.Send(new ApplicationStatusChangedArgs(ApplicationStatusFlags.IsStarted, ApplicationStatusFlags.IsStarted));
                Assert.Empty(opened);

                // Only this message's status holds both required flags, so the auto module opens
                // now, and exactly once.
                MessageBus.Send(new ApplicationStatusChangedArgs(ApplicationStatusFlags.IsStarted | ApplicationStatusFlags.IsAuthenticated, ApplicationStatusFlags.IsAuthenticated));
            }

            Assert.Equal("Content", Assert.Single(opened).Region);
        }

        [Fact]
        public void DefinitionRules()
        {
            var definition = new ModuleDefinition { Name = "tests.rules", ApplicationStatusRequirements = ApplicationStatusFlags.IsAuthenticated };
            // Without ModuleUri and ModuleViewUri a definition cannot open, even when the status
            // meets its requirements.
            Assert.False(definition.CanOpen(ApplicationStatusFlags.IsAuthenticated));
            definition.ModuleUri = "Orders";
            definition.ModuleViewUri = "Orders.View";
            Assert.False(definition.CanOpen(ApplicationStatusFlags.IsStarted));
            Assert.True(definition.CanOpen(ApplicationStatusFlags.IsStarted | ApplicationStatusFlags.IsAuthenticated));

            var first = new ModuleDefinitionEntryPoint { Name = "first", Class = "List" };
            var second = new ModuleDefinitionEntryPoint { Name = "second", Class = "Detail", IsDefault = true };
            definition.EntryPoints.Add(first);
            // A single entry point gives no menu children.
            Assert.Empty(definition.MenuChildren);
            definition.EntryPoints.Add(second);
            Assert.Same(definition, first.ModuleDefinition);
            Assert.Same(second, definition.DefaultEntryPoint);
            definition.EntryPoints.Remove(first);
            Assert.Null(first.ModuleDefinition);

            // With no Pages a definition has the one view Module; Pages is split on semicolons.
            Assert.Equal(new[] { "Module" }, definition.GetViews());
            definition.Pages = "List;Detail";
            Assert.Equal(new[] { "List", "Detail" }, definition.GetViews());
            definition.Dispose();
        }

        [Fact]
        public void PagesOpenWithTheirArgumentAndNavigateBackAndForward()
        {
            var module = OpenModule();
            var titles = new List<string>();
            module.PropertyChanged.Where(p => p.PropertyName == "Title").Subscribe(_ => titles.Add(module.Title));

            OpenPage(module, "List");
            var list = module.Current;
            OpenPage(module, "Detail", Tuple.Create(7, "Order 7"));

            var detail = (Detail)module.Current.ViewModel;
            Assert.Equal(7, detail.Id);
            // PageViewModel.GetService asks the module, which answers ModuleViewModelBase with
            // itself.
            Assert.Same(module, detail.GetService<ModuleViewModelBase>());
            // The module's Title follows the current page's ModuleTitle, and later changes to it
            // are published as Title changes.
            Assert.Equal("Order 7", module.Title);
            detail.ModuleTitle = "Order 7 (changed)";
            Assert.Equal("Order 7 (changed)", titles[titles.Count - 1]);

            detail.NavigateBack();
            Assert.Same(list, module.Current);
            Assert.True(module.CanGoForward);
            // List sets no ModuleTitle, so the title shows the definition's name.
            Assert.Equal("Orders", module.Title);

            module.GoForward();
            Assert.Same(detail, module.Current.ViewModel);
            // Jumps straight to a journal entry and leaves Detail on the forward stack; only the
            // current entry is active.
            module.NavigateJournal(list);
            Assert.Same(list, module.Current);
            Assert.True(list.IsActive && !module.ForwardStack.Single().IsActive);

            // Opening a page drops the pages ahead of the current one.
            OpenPage(module, "List");
            Assert.Empty(module.ForwardStack);
            // The breadcrumb now holds the first List entry and the newly opened one.
            Assert.Equal(2, module.Breadcrumb.Count());
        }

        [Fact]
        public void APageTheDefinitionDoesNotLicenseIsRefused()
        {
            var module = OpenModule();

            // Both calls are refused synchronously, before anything is scheduled, for a class
            // missing from Pages and for an unknown name alike.
            Assert.Throws<InvalidOperationException>(() => module.OpenPage("Hidden"));
            Assert.Throws<InvalidOperationException>(() => module.OpenPage("Missing"));
            Assert.Null(module.Current);
        }
    }
}
