/*
 * Shows an unhandled exception taken from its DataContext and wires the Copy command to put that
 * exception's text on the clipboard, using services resolved through ServiceLocator.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalbefen.Services;

namespace Zalbefen.Module.View.Controls
{
    public class UnhandledExceptionViewer : Control
    {
        static UnhandledExceptionViewer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UnhandledExceptionViewer), new FrameworkPropertyMetadata(typeof(UnhandledExceptionViewer)));
        }

        public UnhandledExceptionViewer()
        {
            // The binding is added per instance, so a Copy command routed to this control runs
            // OnCopyExecuted.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, this.OnCopyExecuted));
        }

        private void OnCopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy does nothing when the data context is not an exception.
            var ex = this.DataContext as System.Exception;
            if (ex != null)
            {
                var exceptionService = ServiceLocator.GetService<IExceptionService>();
                // Without a registered exception service, the copied text falls back to the
                // exception's ToString output.
                var message = exceptionService == null ? ex.ToString() : exceptionService.GenerateMessage(ex);

                ServiceLocator.GetService<IClipboardService>().SetText(message);
            }
        }
    }
}
