/*
 * Module menu as a ComboBox whose template holds list views of modules and pages. In both lists,
 * moving the mouse over an item makes it the selected item, so selection follows the pointer. The
 * menu clears the module list's selection whenever its drop-down opens or closes and when a module
 * is launched. Launching runs through the class-level LaunchModule command, which hands the
 * command parameter to OpenModuleExtension.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalbefen.Module.View.Markup;

namespace Zalbefen.Windows
{
    public class ModuleMenuModulesListView : ListView
    {
        public class ModuleMenuModulesListViewItem : ListViewItem
        {
            private readonly ModuleMenuModulesListView parent;

            internal ModuleMenuModulesListViewItem(ModuleMenuModulesListView parent)
            {
                this.parent = parent;
            }

            protected override void OnPreviewMouseMove(MouseEventArgs e)
            {
                // Selects the item's data rather than the container on every preview mouse move,
                // before the base handling runs.
                this.parent.SelectedItem = this.DataContext;
                base.OnPreviewMouseMove(e);
            }
        }

        /// <summary>
        /// Supplying this item type is what gives every row of the list its hover-to-select
        /// behavior.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ModuleMenuModulesListViewItem(this);
        }
    }

    public class ModuleMenuModulePagesListView : ListView
    {
        public class ModuleMenuModulePagesListViewItem : ListViewItem
        {
            private readonly ModuleMenuModulePagesListView parent;

            internal ModuleMenuModulePagesListViewItem(ModuleMenuModulePagesListView parent)
            {
                this.parent = parent;
            }

            protected override void OnPreviewMouseMove(MouseEventArgs e)
            {
                // Same hover-to-select behavior as the modules list, applied to the pages list.
                this.parent.SelectedItem = this.DataContext;
                base.OnPreviewMouseMove(e);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ModuleMenuModulePagesListViewItem(this);
        }
    }

    /// <summary>
    /// Represents a menu containing all application Modules.
    /// </summary>
    [TemplatePart(Name = partPages, Type = typeof(ModuleMenuModulePagesListView))]
    [TemplatePart(Name = partModules, Type = typeof(ModuleMenuModulesListView))]
    public class ModuleMenu : ComboBox
    {
        private const string partModules = "PART_Modules";
        private const string partPages = "PART_Pages";

        /// <summary>
        /// Identifies the LaunchModule routed command.
        /// </summary>
        public static readonly RoutedCommand LaunchModule = new RoutedCommand("Launch", typeof(ModuleMenu));

        /// <summary>
        /// Stays null when the template has no PART_Modules of the expected type, and
        /// ResetSelection then does nothing.
        /// </summary>
        private ModuleMenuModulesListView modulesPart;

        /// <summary>
        /// Initializes the <see cref="ModuleMenu" /> class.
        /// </summary>
        static ModuleMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModuleMenu), new FrameworkPropertyMetadata(typeof(ModuleMenu)));
            // Overriding the metadata attaches a change callback while keeping false as the
            // default, so every open or close of the drop-down resets the module selection.
            IsDropDownOpenProperty.OverrideMetadata(typeof(ModuleMenu), new FrameworkPropertyMetadata(false, OnIsDropDownOpenChanged));

            // A class binding serves every ModuleMenu instance, so the handler is static and gets
            // the menu from sender.
            CommandManager.RegisterClassCommandBinding(typeof(ModuleMenu), new CommandBinding(LaunchModule, OnLaunchModuleExecuted));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.modulesPart = this.Template.FindName(partModules, this) as ModuleMenuModulesListView;
        }

        private void ResetSelection()
        {
            if (this.modulesPart != null)
                this.modulesPart.SelectedItem = null;
        }

        private static void OnLaunchModuleExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var sendingInstance = sender as ModuleMenu;
            if (sendingInstance != null)
                sendingInstance.ResetSelection();

            // Releases mouse capture held by any element before the module is opened.
            Mouse.Capture(null);
            // The command parameter is passed unchanged to Execute as the module to open.
            new OpenModuleExtension().Execute(e.Parameter);
        }

        private static void OnIsDropDownOpenChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var instance = obj as ModuleMenu;
            if (instance != null)
                instance.ResetSelection();
        }
    }
}
