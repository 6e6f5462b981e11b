/*
 * Shows a message box in a window that closes on the Close command and, on Ctrl+C, copies the
 * title, the message and the translated button captions to the clipboard as sectioned plain text.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Zalbefen.Services;

namespace Zalbefen.Windows
{
    /// <summary>
    /// Represents a window used by the Message Service.
    /// </summary>
    public sealed class MessageBoxHost : ZalbefenWindow
    {
        static MessageBoxHost()
        {
            // Points the default style key at this type, so WPF looks up the theme style for
            // MessageBoxHost rather than the base window's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageBoxHost), new FrameworkPropertyMetadata(typeof(MessageBoxHost)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxHost"/> class.
        /// </summary>
        public MessageBoxHost()
            : base()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (_, __) => this.Close()));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyExecuted));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Copy, Key.C, ModifierKeys.Control));
        }

        private void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The message box must sit two levels down, as the Content of a ContentControl that is
            // the window's Content; otherwise this is null, the message reads "(empty)" and the
            // button line is left blank.
            var messageBox = (Content as System.Windows.Controls.ContentControl)?.Content as MessageBox;

            var builder = new StringBuilder();
            builder.AppendLine("[Window Title]");
            builder.AppendLine(Title);
            builder.AppendLine();
            builder.AppendLine("[Main Instruction]");
            builder.AppendLine(messageBox != null ? messageBox.Message : "(empty)");
            builder.AppendLine();
            // Each translated caption is put in brackets and joined with spaces; for example, OK
            // and Cancel become "[OK] [Cancel]" if translation leaves them unchanged.
            builder.Append(messageBox != null ? string.Join(" ", messageBox.Buttons.Select(b => "[" + TranslationService.Instance.Translate(b.Content) + "]")) : string.Empty);

            Clipboard.SetText(builder.ToString());
        }
    }
}
