/*
 * Fluent builder for a message box shown through the registered dialog service. It starts with a
 * single OK button and default button -1. WithButtons and WithOkCancel replace the button list and
 * return the same instance for chaining. The Show overloads pass title, message, buttons, icon and
 * default button on, and differ only in how a choice is reported.
 */
using System;
using Zalbefen.Services;
using Zalbefen.Translation;

namespace Zalbefen.Windows
{
    public sealed class MessageDialog
    {
        public MessageDialog()
        {
            DefaultButton = -1;
            Buttons = new[] { TranslationIds.OKButton };
        }

        public MessageDialog(MessageBoxIcon icon)
            : this()
        {
            Icon = icon;
        }

        public string[] Buttons
        {
            get;
            set;
        }

        public int DefaultButton
        {
            get;
            set;
        }

        public MessageBoxIcon Icon
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public MessageDialogResult Show()
        {
            // Show reads this right after ShowMessageBox returns, so it reports a choice only if
            // the callback ran by then; otherwise the result holds -1 and null text. Example:
            // choosing the second of OK and Cancel gives index 1 and the Cancel id.
            int showResult = -1;

            Action<int> defaultResponse = (i) =>
                {
                    showResult = i;
                };

            ServiceLocator.GetService<IDialogService>().ShowMessageBox(Title, Message, Buttons, defaultResponse, Icon, DefaultButton);
            return new MessageDialogResult(showResult, showResult != -1 ? Buttons[showResult] : null);
        }

        public void Show(Action<int> defaultResponse)
        {
            ServiceLocator.GetService<IDialogService>().ShowMessageBox(Title, Message, Buttons, defaultResponse, Icon, DefaultButton);
        }

        public void Show(params Action[] responses)
        {
            ServiceLocator.GetService<IDialogService>().ShowMessageBox(Title, Message, Buttons, responses, Icon, DefaultButton);
        }

        public MessageDialog WithButtons(params string[] buttons)
        {
            Buttons = buttons;

            return this;
        }

        public MessageDialog WithOkCancel()
        {
            Buttons = new[] { TranslationIds.OKButton, TranslationIds.CancelButton };

            return this;
        }
    }
}
