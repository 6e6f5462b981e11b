using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Zalbefen.Windows
{
    /// <summary>
    /// The view model of a message box: its message, icon and buttons. Choosing a button runs its
    /// response and closes the MessageBoxHost showing this message box with a dialog result.
    /// </summary>
    public sealed class MessageBox
    {
        private readonly Action[] responses;
        private readonly Action<int> response;

        public MessageBox(string message, string[] buttons, Action[] responses, Action<int> response)
        {
            Message = message;
            this.responses = responses;
            this.response = response;
            Buttons = (buttons ?? new string[0]).Select((content, index) => new Button(this, content, index)).ToArray();
        }

        public Button[] Buttons { get; private set; }

        public MessageBoxIcon Icon { get; set; }

        public string Message { get; private set; }

        private void Choose(int index)
        {
            if (response != null)
                response(index);
            else if (responses != null && responses[index] != null)
                responses[index]();

            var host = System.Windows.Application.Current.Windows.OfType<MessageBoxHost>().FirstOrDefault(w => w.DataContext == this);
            if (host != null)
                host.DialogResult = true;
        }

        /// <summary>
        /// A button of the message box; it is the command that chooses it.
        /// </summary>
        public sealed class Button : ICommand, INotifyPropertyChanged
        {
            private readonly MessageBox owner;
            private readonly int index;
            private bool _IsDefault;

            public event EventHandler CanExecuteChanged { add { } remove { } }
            public event PropertyChangedEventHandler PropertyChanged = delegate { };

            internal Button(MessageBox owner, string content, int index)
            {
                this.owner = owner;
                this.index = index;
                Content = content;
            }

            /// <summary>
            /// Gets the translation id of the caption.
            /// </summary>
            public string Content { get; private set; }

            public bool IsDefault
            {
                get { return _IsDefault; }
                set
                {
                    if (_IsDefault != value)
                    {
                        _IsDefault = value;
                        PropertyChanged(this, PropertyChangedArgsCache.Get("IsDefault"));
                    }
                }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                owner.Choose(index);
            }
        }
    }
}
