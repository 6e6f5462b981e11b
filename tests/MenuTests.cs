/*
 * Tests the menu's module list and the open-module command. The assembly-wide attribute runs tests
 * one at a time, because they share the locator, the message bus and the status in
 * TestServices.Instance. The menu's list depends on both the published module definitions and the
 * application status, and is expected to refresh when either of them changes.
 */
using System.Collections.Generic;
using Zalbefen.Components.Authenticator;
using Zalbefen.Components.Menu;
using Zalbefen.Mapping;
using Zalbefen.Module.View.Markup;
using Zalbefen.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalbefen.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Filters by the test's application status (the real one reads Zalbefen.Application,
        /// which is WPF).
        /// </summary>
        private sealed class Authenticator : AuthenticatorService
        {
            /// <summary>
            /// Replaces the base filter so that CanOpen is checked against the test's status flags.
            /// </summary>
            public override IEnumerable<ModuleDefinition> FilterActiveModuleDefinitions(IEnumerable<ModuleDefinition> moduleDefinitions)
            {
                return moduleDefinitions.Where(md => md.CanOpen(TestServices.Instance.Status));
            }
        }

        [Fact]
        public void TheMenuListsTheModulesTheUserMayLaunchNow()
        {
            TestServices.Ensure();
            ServiceLocator.RegisterService(typeof(IAuthenticatorService), new Authenticator());
            var orders = new ModuleDefinition { Name = "Orders", ModuleUri = "Orders", ModuleViewUri = "Orders", ApplicationStatusRequirements = ApplicationStatusFlags.IsAuthenticated };
            var hidden = new ModuleDefinition { Name = "Hidden", ModuleUri = "Hidden", ModuleViewUri = "Hidden", AdvancedProperties = ModuleFlags.BlockUserLaunchable };
            var stock = new ModuleDefinition { Name = "Stock", ModuleUri = "Stock", ModuleViewUri = "Stock" };
            // Published before the menu exists, so the menu must pick up the current definitions
            // when it is created.
            TestServices.Instance.Definitions.OnNext(new[] { orders, hidden });

            using var menu = new MenuViewModel();
            // Orders needs the authenticated flag and Hidden is blocked from user launch, so
            // nothing is listed yet.
            Assert.Empty(menu.ModuleDefinitions);

            TestServices.Instance.SetApplicationFlag(ApplicationStatusFlags.IsAuthenticated, true);
            // The flag is set and also announced on the bus, and the menu is expected to filter
            // again on the message.
            MessageBus.Send(new ApplicationStatusChangedArgs(ApplicationStatusFlags.IsAuthenticated, ApplicationStatusFlags.IsAuthenticated));
            Assert.Equal(new[] { orders }, menu.ModuleDefinitions);

            TestServices.Instance.Definitions.OnNext(new[] { orders, hidden, stock });
            // A new definitions list is filtered again: Stock needs no status, while Hidden stays
            // out.
            Assert.Equal(new[] { orders, stock }, menu.ModuleDefinitions);
            // Clears the flag so that later tests start signed out.
            TestServices.Instance.SetApplicationFlag(ApplicationStatusFlags.IsAuthenticated, false);
        }

        [Fact]
        public void AnEntryPointsPageIsTheStartupPageOfThatLaunchOnly()
        {
            var definition = new ModuleDefinition { Name = "tests.launch", ModuleUri = "Orders", ModuleViewUri = "Orders" };
            var entryPoint = new ModuleDefinitionEntryPoint { Name = "detail", Class = "Detail" };
            definition.EntryPoints.Add(entryPoint);
            var command = new OpenModuleExtension();
            var pages = new List<string>();

            using (definition)
            using (MessageBus.Listen<OpenModuleArgs>().Where(a => a.ModuleDefinition == definition).Subscribe(a => pages.Add(a.StartupPage)))
            {
                // Executing an entry point opens its definition with the entry point's Class as
                // startup page. Executing the definition afterwards gives no startup page, so the
                // page does not stick to the definition.
                command.Execute(entryPoint);
                command.Execute(definition);
            }

            Assert.Equal(new[] { "Detail", null }, pages);
        }
    }
}
