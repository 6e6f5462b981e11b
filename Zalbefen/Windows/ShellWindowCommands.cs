/*
 * Gives every WPF Window three routed commands (minimize, maximize/restore and close) by attaching
 * class-level bindings once the class is first used. A control raises one of these commands, it
 * routes to the enclosing Window, and the shared handlers first decide whether the command is
 * enabled and then change that window's state.
 */
namespace Zalbefen.Windows {
    using System.Windows;
    using System.Windows.Input;

    /// <summary>Provides commands to be able to minimize, maximize and close <see cref="ShellWindow"/>s.</summary>
    public static class ShellWindowCommands {
        public static readonly RoutedCommand MinimizeCommand = new RoutedCommand("Minimize", typeof(ShellWindowCommands));
        public static readonly RoutedCommand MaximizeCommand = new RoutedCommand("Maximize", typeof(ShellWindowCommands));
        public static readonly RoutedCommand CloseCommand = new RoutedCommand("Close", typeof(ShellWindowCommands));

        /// <summary>
        /// Runs once, before the class is first used (for example, when a command field is first
        /// read). Registering on Window means every Window, derived types included, handles these
        /// commands without its own CommandBindings.
        /// </summary>
        static ShellWindowCommands() {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(MinimizeCommand, ExecuteCommandHandler, CanExecuteCommandHandler));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(MaximizeCommand, ExecuteCommandHandler, CanExecuteCommandHandler));
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(CloseCommand, ExecuteCommandHandler, CanExecuteCommandHandler));
        }

        /// <summary>
        /// Minimize and Maximize are disabled while the window is minimized or when the sender is
        /// not a Window. Close is always enabled. Setting Handled stops the query at this window.
        /// </summary>
        private static void CanExecuteCommandHandler(object sender, CanExecuteRoutedEventArgs e) {
            if (e.Command == MinimizeCommand) {
                var ctrl = sender as Window;
                e.CanExecute = ctrl != null && !(ctrl.WindowState == WindowState.Minimized);
                e.Handled = true;

                return;
            }
            else if (e.Command == MaximizeCommand) {
                var ctrl = sender as Window;
                e.CanExecute = ctrl != null && !(ctrl.WindowState == WindowState.Minimized);
                e.Handled = true;

                return;
            }
            else if (e.Command == CloseCommand) {
                e.CanExecute = true;
                e.Handled = true;

                return;
            }
        }

        private static void ExecuteCommandHandler(object sender, ExecutedRoutedEventArgs e) {
            var ctrl = sender as Window;
            if (ctrl == null)
                return;

            // Acts as a toggle: a Normal window becomes Maximized, and any other state returns to
            // Normal.
            if (e.Command == MaximizeCommand) {
                if (ctrl.WindowState == WindowState.Normal) {
                    // Content sizing is switched off before maximizing, and it stays Manual after
                    // the window is restored.
                    ctrl.SizeToContent = SizeToContent.Manual;
                    ctrl.WindowState = WindowState.Maximized;
                }
                else {
                    ctrl.WindowState = WindowState.Normal;
                }
            }
            else if (e.Command == MinimizeCommand) {
                ctrl.WindowState = WindowState.Minimized;
            }
            else if (e.Command == CloseCommand) {
                ctrl.Close();
            }
        }
    }
}
