/*
 * Shows the application's modal UI: message boxes and resource-defined dialog boxes in a
 * MessageBoxHost window, Win32 open and save file dialogs, and a Windows Forms folder browser
 * reached through reflection. The IDialog entry points check their arguments and run synchronously
 * on the dispatcher passed to the constructor. The public ShowDialogBox and ShowMessageBox
 * overloads fill in defaults and call the private static builders directly on the calling thread.
 * Both builders make the active or main window the owner and set DialogView's modal flag on it
 * while the dialog is open. CloseDialog closes every such host and clears that flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Zalbefen.Windows;
using Zalbefen.Module.View;
using MessageBox = Zalbefen.Windows.MessageBox;
using Zalbefen.Translation;

namespace Zalbefen.Services
{
    internal sealed class DialogService : IDialogService, IDialog
    {
        /// <summary>
        /// IDialog calls and CloseDialog run their window work through Invoke on this dispatcher,
        /// so a caller waits until that work, including a modal dialog, has finished.
        /// </summary>
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Cached folder browser type, shared by all instances; it is looked up again on each call
        /// for as long as the lookup returns null.
        /// </summary>
        private static Type folderBrowserType;

        public DialogService(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Owner for every dialog: the first window that is currently active, or the application's
        /// main window when no window is active.
        /// </summary>
        private static Window MainWindow
        {
            get { return Application.Instance.Windows.Cast<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Instance.MainWindow; }
        }

        /// <summary>
        /// Button captions for the simple OK and OK/Cancel overloads; index 0 is OK, matching the
        /// action at index 0 of the responses they build.
        /// </summary>
        private static readonly string[] buttonsOk = new[] { TranslationIds.OKButton };
        private static readonly string[] buttonsOkCancel = new[] { TranslationIds.OKButton, TranslationIds.CancelButton };

        public void CloseDialog()
        {
            // Runs synchronously on the dispatcher thread, closing every open MessageBoxHost,
            // which both builders use, and clearing the modal flag on the current owner.
            dispatcher.Invoke(new Action(() =>
            {
                Application.Instance.Windows.OfType<MessageBoxHost>().Run(w => w.Close());
                DialogView.SetIsModalMessageBoxActive(MainWindow, false);
            }));
        }

        public string ShowBrowseFolder(string selectedPath = "", string description = "", bool showNewFolderButton = true)
        {
            // If Type.GetType returns null, the method shows nothing and returns null.
            if (folderBrowserType == null)
                folderBrowserType = Type.GetType("System.Windows.Forms.FolderBrowserDialog, System.Windows.Forms, Version=0.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

            if (folderBrowserType != null)
            {
                var folderBrowser = Activator.CreateInstance(folderBrowserType);
                // The same property presets the start folder and later reads back the chosen one.
                var selectedPathProp = folderBrowserType.GetProperty("SelectedPath");

                // Null or empty arguments leave the dialog's own defaults in place, and the
                // new-folder button is only touched when it is to be hidden.
                if (!string.IsNullOrEmpty(selectedPath))
                    selectedPathProp.SetValue(folderBrowser, selectedPath, null);

                if (!string.IsNullOrEmpty(description))
                    folderBrowserType.GetProperty("Description").SetValue(folderBrowser, description, null);

                if (!showNewFolderButton)
                    folderBrowserType.GetProperty("ShowNewFolderButton").SetValue(folderBrowser, false, null);

                // Calls the parameterless ShowDialog; only a result whose integer value is 1
                // returns the selected path, and any other result falls through to null.
                if ((int)folderBrowserType.GetMethod("ShowDialog", Type.EmptyTypes).Invoke(folderBrowser, null) == 1)
                    return (string)selectedPathProp.GetValue(folderBrowser, null);
            }

            return null;
        }

        void IDialog.ShowDialogBox(string title, string resourceKey, object viewModel)
        {
            // Rejected before marshalling, so a null key never reaches the resource lookup.
            if (resourceKey == null)
                throw new ArgumentNullException("resourceKey");

            // Binds to the private static ShowDialogBox with the same parameters and runs it
            // synchronously on the dispatcher thread.
            dispatcher.Invoke(new Action<string, string, object>(ShowDialogBox), title, resourceKey, viewModel);
        }

        void IDialog.ShowMessageBox(string title, string message, string[] buttons, Action<int> response, Action[] responses, MessageBoxIcon icon, int defaultButton)
        {
            // Buttons are required, and a responses array, when given, must pair one action with
            // each button: two buttons need exactly two actions.
            if (buttons == null)
                throw new ArgumentNullException("buttons");
            if (responses != null && responses.Length != buttons.Length)
                throw new ArgumentOutOfRangeException("responses");

            // The private builder takes responses before response, the reverse of this method's
            // parameter order.
            dispatcher.Invoke(new Action(() => ShowMessageBox(title, message, buttons, responses, response, icon, defaultButton)));
        }

        public OpenFileResult ShowOpenFile(OpenFileArgs args)
        {
            // Copies every option from args onto a new Win32 dialog.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = args.Title;
            dlg.Filter = args.Filter;
            dlg.CheckFileExists = args.CheckFileExists;
            dlg.CheckPathExists = args.CheckPathExists;
            dlg.InitialDirectory = args.InitialDirectory;
            dlg.RestoreDirectory = args.RestoreDirectory;

            dlg.FileName = args.DefaultFileName;
            dlg.Multiselect = args.Multiselect;
            // A null or false result (cancel or close) yields null; true wraps all selected names,
            // which can be more than one with Multiselect.
            bool? result = dlg.ShowDialog();
            if (result == true)
                return OpenFileResult.Create(dlg.FileNames);

            return null;
        }

        public string ShowSaveFile(SaveFileArgs args)
        {
            // Same option copying as ShowOpenFile plus the create and overwrite prompts; returns
            // the single chosen name, or null.
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = args.Title;
            dlg.Filter = args.Filter;
            dlg.CheckFileExists = args.CheckFileExists;
            dlg.CheckPathExists = args.CheckPathExists;
            dlg.InitialDirectory = args.InitialDirectory;
            dlg.RestoreDirectory = args.RestoreDirectory;

            dlg.FileName = args.DefaultFileName;
            dlg.CreatePrompt = args.CreatePrompt;
            dlg.OverwritePrompt = args.OverwritePrompt;

            bool? result = dlg.ShowDialog();
            if (result == true)
                return dlg.FileName;

            return null;
        }

        private static void ShowDialogBox(string title, string resourceKey, object viewModel)
        {
            // Remembers the view holding keyboard focus, so its resources are searched for the
            // dialog template before falling back to the main window's.
            var lastFocusedElement = (Keyboard.FocusedElement as FrameworkElement).GetView() as FrameworkElement;
            var messageBoxHost = new MessageBoxHost
            {
                Owner = MainWindow,
                DataContext = viewModel,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanResize,
                ShowInTaskbar = false
            };
            // The host takes the owner's Language, and also its Title when no title is passed.
            messageBoxHost.SetBinding(FrameworkElement.LanguageProperty, new Binding("Language") { Source = MainWindow });

            if (string.IsNullOrEmpty(title))
                messageBoxHost.SetBinding(Window.TitleProperty, new Binding("Title") { Source = MainWindow });
            else
                messageBoxHost.Title = title;

            // The focused view's resources, or the main window's, are merged into the DialogView
            // so that resourceKey resolves through them.
            var window = new DialogView();
            window.Resources.MergedDictionaries.Add((lastFocusedElement ?? MainWindow).Resources);
            // A resource that is not a DependencyObject, or that holds no ControlTemplate in
            // Template, leaves the DialogView with its default template and the host auto-sized
            // and resizable.
            var dialogTemplateElement = window.TryFindResource(resourceKey) as DependencyObject;
            if (dialogTemplateElement != null)
            {
                var dialogTemplate = dialogTemplateElement.GetValue(Control.TemplateProperty) as ControlTemplate;
                if (dialogTemplate != null)
                {
                    // A NaN width or height on the resource element means that dimension stays
                    // sized to content.
                    var dialogWidth = (double)dialogTemplateElement.GetValue(FrameworkElement.WidthProperty);
                    var dialogHeight = (double)dialogTemplateElement.GetValue(FrameworkElement.HeightProperty);

                    window.Template = dialogTemplate;
                    if (!double.IsNaN(dialogWidth))
                    {
                        messageBoxHost.Width = dialogWidth;
                        messageBoxHost.SizeToContent = SizeToContent.Height;
                    }

                    // Explicit sizes narrow SizeToContent step by step: width 400 with a NaN
                    // height gives SizeToContent.Height; adding height 300 turns it into Manual; a
                    // height alone gives SizeToContent.Width.
                    if (!double.IsNaN(dialogHeight))
                    {
                        messageBoxHost.Height = dialogHeight;
                        messageBoxHost.SizeToContent = messageBoxHost.SizeToContent == SizeToContent.Height
                            ? SizeToContent.Manual
                            : SizeToContent.Width;
                    }

                    // ResizeMode is copied once from the resource element, replacing the CanResize
                    // set above.
                    messageBoxHost.SetBinding(Window.ResizeModeProperty, new Binding("ResizeMode") { Source = dialogTemplateElement, Mode = BindingMode.OneTime });
                }
            }

            messageBoxHost.Content = window;

            // The owner's modal flag is raised before ShowDialog blocks and lowered in finally, so
            // it is cleared even if the dialog throws.
            DialogView.SetIsModalMessageBoxActive(MainWindow, true);
            try
            {
                messageBoxHost.ShowDialog();
            }
            finally
            {
                DialogView.SetIsModalMessageBoxActive(MainWindow, false);
            }
        }

        private static void ShowMessageBox(string title, string message, string[] buttons, Action[] responses, Action<int> response, MessageBoxIcon icon, int defaultButton)
        {
            var messageBox = new MessageBox(message, buttons, responses, response) { Icon = icon };
            // A single button is always the default; otherwise an out-of-range index, such as the
            // -1 used by most overloads, marks no button as default.
            if (buttons != null && buttons.Length == 1)
                defaultButton = 0;

            if (defaultButton >= 0 && defaultButton < messageBox.Buttons.Length)
                messageBox.Buttons[defaultButton].IsDefault = true;

            var messageBoxHost = new MessageBoxHost
            {
                Owner = MainWindow,
                DataContext = messageBox,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
            messageBoxHost.SetBinding(FrameworkElement.LanguageProperty, new Binding("Language") { Source = MainWindow });

            if (string.IsNullOrEmpty(title))
                messageBoxHost.SetBinding(Window.TitleProperty, new Binding("Title") { Source = MainWindow });
            else
                messageBoxHost.Title = title;

            messageBoxHost.Content = new ContentControl() { Content = messageBox };

            DialogView.SetIsModalMessageBoxActive(MainWindow, true);
            try
            {
                // Only an explicit false result runs the default choice: response gets
                // defaultButton as is, even -1, while responses uses index max(defaultButton, 0).
                // An OK/Cancel box from the simple overloads, closed this way, therefore runs the
                // OK action.
                if (messageBoxHost.ShowDialog() == false)
                {
                    if (response != null)
                        response(defaultButton);
                    else if (responses != null && responses.Length > 0)
                    {
                        var res = responses[Math.Max(defaultButton, 0)];
                        if (res != null)
                            res();
                    }
                }
            }
            finally
            {
                DialogView.SetIsModalMessageBoxActive(MainWindow, false);
            }
        }

        /// <summary>
        /// These overloads call the private static builder directly on the calling thread, passing
        /// a null title and/or a null data context.
        /// </summary>
        public void ShowDialogBox(string resourceKey)
        {
            ShowDialogBox(null, resourceKey, null);
        }

        public void ShowDialogBox(string title, string resourceKey)
        {
            ShowDialogBox(title, resourceKey, null);
        }

        public void ShowDialogBox(string resourceKey, object dataContext)
        {
            ShowDialogBox(null, resourceKey, dataContext);
        }

        /// <summary>
        /// Passing a cancel action is what adds the Cancel button; a null okResponse gives a null
        /// entry that is skipped when the box closes without a choice.
        /// </summary>
        public void ShowMessageBox(string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            if (cancelResponse != null)
                ShowMessageBox(null, message, buttonsOkCancel, new[] { okResponse, cancelResponse }, null, icon, -1);
            else
                ShowMessageBox(null, message, buttonsOk, new[] { okResponse }, null, icon, -1);
        }

        /// <summary>
        /// One caller-supplied caption with no action; as the only button, it becomes the default.
        /// </summary>
        public void ShowMessageBox(string message, string button, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            ShowMessageBox(null, message, new[] { button }, null, null, icon, -1);
        }

        /// <summary>
        /// A defaultButton of -1 marks no button as default unless there is exactly one button.
        /// </summary>
        public void ShowMessageBox(string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1)
        {
            ShowMessageBox(null, message, buttons, null, response, icon, defaultButton);
        }

        public void ShowMessageBox(string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1)
        {
            ShowMessageBox(null, message, buttons, responses, null, icon, defaultButton);
        }

        /// <summary>
        /// Same as the message-only OK/Cancel overload, but with an explicit title instead of the
        /// owner's bound title.
        /// </summary>
        public void ShowMessageBox(string title, string message, Action okResponse = null, Action cancelResponse = null, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            if (cancelResponse != null)
                ShowMessageBox(title, message, buttonsOkCancel, new[] { okResponse, cancelResponse }, null, icon, -1);
            else
                ShowMessageBox(title, message, buttonsOk, new[] { okResponse }, null, icon, -1);
        }

        public void ShowMessageBox(string title, string message, string button, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            ShowMessageBox(title, message, new[] { button }, null, null, icon, -1);
        }

        public void ShowMessageBox(string title, string message, string[] buttons, Action[] responses, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1)
        {
            ShowMessageBox(title, message, buttons, responses, null, icon, defaultButton);
        }

        public void ShowMessageBox(string title, string message, string[] buttons, Action<int> response, MessageBoxIcon icon = MessageBoxIcon.None, int defaultButton = -1)
        {
            ShowMessageBox(title, message, buttons, null, response, icon, defaultButton);
        }

        /// <summary>
        /// Shorthand that leaves every other OpenFileArgs option at the defaults OpenFileArgs
        /// gives.
        /// </summary>
        public OpenFileResult ShowOpenFile(string title = "", string filter = "")
        {
            return ShowOpenFile(new OpenFileArgs() { Title = title, Filter = filter });
        }
    }
}
