using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zalbefen.Module.View.Controls
{
    /// <summary>
    /// A menu item that acts as a button and opens its own submenu. Keyboard focus stays on this
    /// item instead of moving into the child items.
    /// </summary>
    public class SplitButton : MenuItem
    {
        static SplitButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));

            // Opening is coerced so the submenu opens only once loaded and only when it has items.
            // The change handler takes and releases mouse capture.
            IsSubmenuOpenProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(false, OnIsSubmenuOpenChanged, CoerceIsSubmenuOpen));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
            KeyboardNavigation.ControlTabNavigationProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(KeyboardNavigationMode.None));
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(KeyboardNavigationMode.None));
            // handledEventsToo is true, so mouse downs that child elements already handled still
            // reach OnMouseButtonDown.
            EventManager.RegisterClassHandler(typeof(SplitButton), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseButtonDown), true);
        }

        #region Methods

        private void CloseSubmenu()
        {
            if (IsSubmenuOpen)
            {
                // The local value is cleared first so that no local true remains set.
                ClearValue(IsSubmenuOpenProperty);

                // Workaround for bug where IsSubmenuOpen doesn't return false
                if (IsSubmenuOpen)
                    IsSubmenuOpen = false;
            }
        }

        private static void OnIsSubmenuOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SplitButton menu = sender as SplitButton;
            if (menu == null)
                return;

            if ((bool)e.NewValue)
            {
                // SubTree capture routes mouse input to this button and its popup while open, so
                // clicks outside the popup still arrive here.
                if (Mouse.Captured != menu)
                    Mouse.Capture(menu, CaptureMode.SubTree);
            }
            else
            {
                if (Mouse.Captured == menu)
                    Mouse.Capture(null);

                // Focus left inside the closing popup goes back to the button.
                if (menu.IsKeyboardFocusWithin)
                    menu.Focus();
            }
        }

        private static object CoerceIsSubmenuOpen(DependencyObject element, object value)
        {
            SplitButton menu = element as SplitButton;
            if (menu == null)
                return false;

            if ((bool)value)
            {
                // Don't open pull-down menus until they're loaded
                if (!menu.IsLoaded)
                {
                    // Coercion runs again on Loaded, so a request to open made before loading
                    // takes effect then.
                    menu.Loaded += delegate
                        {
                            menu.CoerceValue(IsSubmenuOpenProperty);
                        };
                    return false;
                }

                // A button with no items never opens.
                return menu.HasItems;
            }

            return false;
        }

        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            SplitButton menu = sender as SplitButton;
            if (menu == null)
                return;

            // Since we keep the focus on the menu item itself (instead of moving focus to its child menu items)
            // make sure we move focus to the menu and thus close the open siblings
            if (!menu.IsKeyboardFocusWithin)
            {
                menu.Focus();
                return;
            }

            // Only innermost SplitButton holds the mouse capture, so if
            // OnMouseDown is called, it would only mean that the user clicked
            // within the menu, but outside PART_Popup. In this case we should
            // simply close all menus.
            if (Mouse.Captured == menu && e.OriginalSource == menu)
                menu.CloseSubmenu();
            else if (menu.IsSubmenuOpen)
            {
                var itemWithCommand = e.OriginalSource as FrameworkElement;
                if (itemWithCommand != null)
                {
                    // A DataContext different from the button's means the click hit a child item.
                    // The walk up the visual tree runs the nearest MenuItem's command. A matching
                    // DataContext runs the button's own command.
                    if (itemWithCommand.DataContext != menu.DataContext)
                    {
                        while (itemWithCommand != null)
                        {
                            var item = itemWithCommand as MenuItem;
                            if (item != null)
                            {
                                PerformClick(item);
                                break;
                            }

                            itemWithCommand = VisualTreeHelper.GetParent(itemWithCommand) as FrameworkElement;
                        }
                    }
                    else
                        PerformClick(menu);

                    menu.CloseSubmenu();
                }
            }
        }

        /// <summary>
        /// A null command does nothing. Execute runs only when CanExecute allows it for the same
        /// parameter.
        /// </summary>
        private static void PerformClick(ICommandSource item)
        {
            ICommand command = item.Command;

            if (command != null && command.CanExecute(item.CommandParameter))
                command.Execute(item.CommandParameter);
        }

        #endregion
    }
}
