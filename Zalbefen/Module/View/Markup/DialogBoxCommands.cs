/*
 * Defines a Close routed command and registers a class binding for it on Control, so any control
 * can execute it without a binding of its own. Executing it closes the dialog through the service
 * registered for IDialogService.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Zalbefen.Services;

namespace Zalbefen.Module.View.Markup {
    public static class DialogBoxCommands {
        static DialogBoxCommands() {
            Close = new RoutedCommand("Close", typeof(DialogBoxCommands));

            CommandManager.RegisterClassCommandBinding(typeof(Control), new CommandBinding(Close, CloseExecuted));
        }

        public static RoutedCommand Close { get; private set; }

        private static void CloseExecuted(object sender, ExecutedRoutedEventArgs args) {
            Zalbefen.Windows.IDialog dialog = (Zalbefen.Windows.IDialog)ServiceLocator.GetService<IDialogService>();

            dialog.CloseDialog();
        }
    }
}
