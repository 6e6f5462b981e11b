using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zalbefen.Extensions;
using Zalbefen.Services;

namespace Zalbefen.Security
{
    /// <summary>
    /// Parameter to determine current user credentials.
    /// </summary>
    [DisplayName("Parameter {Name} = {Value}")]
    public class AuthenticatorParameter : INotifyPropertyChanged, IDisposable
    {
        private string _DisplayName;
        private string _Name;
        private string _Value;
        /// <summary>
        /// Pushes the parameter itself, so one subscriber can serve several parameters and still
        /// tell which drop-down opened.
        /// </summary>
        private readonly Subject<AuthenticatorParameter> _DropDownOpened = new Subject<AuthenticatorParameter>();

        /// <summary>
        /// Starts with an empty handler so raising the event needs no null check.
        /// </summary>
        PropertyChangedEventHandler _PropertyChangedSubscribers = (_, __) => { };
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChangedSubscribers += value; }
            remove { _PropertyChangedSubscribers -= value; }
        }

        /// <summary>
        /// Instantiates a new AuthenticatorParameter instance.
        /// </summary>
        public AuthenticatorParameter()
        {
            ListOfValues = new ObservableCollection<string>();
        }

        /// <summary>
        /// Gets the default authenticator.
        /// </summary>
        public IAuthenticatorService Authenticator { get { return ServiceLocator.GetService<IAuthenticatorService>(); } }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName
        {
            // Shows Name until a display name is set. Changes to Name raise no notification here.
            get { return _DisplayName ?? Name; }
            set
            {
                if (_DisplayName != value)
                {
                    _DisplayName = value;
                    SendPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Gets the a list of possible values for this parameters.
        /// </summary>
        public ObservableCollection<string> ListOfValues { get; private set; }

        /// <summary>
        /// Gets the DisplayName or Name of the parameter.
        /// </summary>
        public string Name 
        {
            get { return _Name; }
            set 
            { 
                // Null or empty is rejected even for the first assignment.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("value", "Name can not be null or empty.");

                // Name is write-once: setting the same value again is a no-op, while a different
                // value after the first throws.
                if (_Name != value)
                {

                    if (_Name != null)
                        throw new InvalidOperationException("Name can only be set once.");

                    _Name = value;
                }
            }
        }

        /// <summary>
        /// Gets an observer that emits a value each time the attached DropDown to this parameter is opened.
        /// </summary>
        public IObservable<AuthenticatorParameter> DropDownOpened { get { return _DropDownOpened; } }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public AuthenticatorParameterType Type { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value
        {
            get { return _Value; }
            set
            {
                // Notifies only on an actual change, so repeated writes of the same value raise
                // nothing.
                if (_Value != value)
                {
                    _Value = value;
                    SendPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Disposes the AuthenticatorParameter.
        /// </summary>
        public virtual void Dispose()
        {
            // Completing the drop-down stream tells its subscribers it ended and lets them go.
            _DropDownOpened.OnCompleted();
        }

        /// <summary>
        /// Invoked when the browsebutton has been clicked.
        /// </summary>
        public virtual void OnDropDownOpened()
        {
            _DropDownOpened.OnNext(this);
        }

        /// <summary>
        /// Notifies subscribers that a property has changed.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        protected void SendPropertyChanged(string propertyName)
        {
            _PropertyChangedSubscribers(this, PropertyChangedArgsCache.Get(propertyName));
        }
    }
}
