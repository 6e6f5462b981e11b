/*
 * Drives sign-in for the authenticator module through the IAuthenticatorService found in
 * ServiceLocator, which is looked up again on every use. Activation resets the service and starts
 * SignIn at once when the service asks for automated sign-in. SignIn turns CanAuthenticate off and
 * runs OnAuthenticate on a task. Afterwards it records any fault in LastError, then schedules the
 * re-enabling and a translated welcome message on the IScheduler service.
 */
using System.ComponentModel.Composition;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Zalbefen.Extensions;
using Zalbefen.Module;
using Zalbefen.Services;
using Zalbefen.Translation;

namespace Zalbefen.Components.Authenticator
{
    [ModuleViewModel("Zalbefen.Authenticator"), PartCreationPolicy(CreationPolicy.NonShared)]
    public class AuthenticatorViewModel : ModuleViewModelBase
    {
        private bool _CanAuthenticate;
        private System.Exception _LastError;
        private string _WelcomeMessage;

        public IAuthenticatorService Authenticator
        {
            get { return ServiceLocator.GetService<IAuthenticatorService>(); }
        }

        /// <summary>
        /// Each setter raises a change notification only when the new value differs from the stored
        /// one.
        /// </summary>
        public bool CanAuthenticate
        {
            get { return _CanAuthenticate; }
            protected set
            {
                if (_CanAuthenticate != value)
                {
                    _CanAuthenticate = value;
                    SendPropertyChanged("CanAuthenticate");
                }
            }
        }

        public System.Exception LastError
        {
            get { return _LastError; }
            protected set
            {
                if (_LastError != value)
                {
                    _LastError = value;
                    SendPropertyChanged("LastError");
                }
            }
        }

        public string WelcomeMessage
        {
            get { return _WelcomeMessage; }
            protected set
            {
                if (_WelcomeMessage != value)
                {
                    _WelcomeMessage = value;
                    SendPropertyChanged("WelcomeMessage");
                }
            }
        }

        public virtual void SignIn()
        {
            CanAuthenticate = false;
            LastError = null;

            var task = new Task(OnAuthenticate);
            // This runs only when OnAuthenticate threw, and it sets LastError directly from the
            // continuation rather than through the scheduler.
            task.ContinueWith(t => LastError = t.Exception.GetTaskException(), TaskContinuationOptions.OnlyOnFaulted);
            // This continuation runs after success and failure alike, so CanAuthenticate turns
            // back on and the welcome message is built even after a failed sign-in.
            task.ContinueWith(t => ServiceLocator.GetService<IScheduler>().Schedule(() =>
            {
                CanAuthenticate = true;
                WelcomeMessage = string.Format(ServiceLocator.GetService<ITranslationService>().Translate(TranslationIds.WelcomeMessage), Authenticator.DisplayUserName);
            }));

            task.Start();
        }

        public virtual void SignOut()
        {
            Authenticator.Logout();
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            var authenticator = Authenticator;
            // It is turned on before any automated SignIn, which turns it off again while that
            // attempt runs.
            CanAuthenticate = true;

            authenticator.ResetValues();

            if (authenticator.TryAutomatedAuthenticate)
                SignIn();
        }

        protected virtual void OnAuthenticate()
        {
            Authenticator.Authenticate();
        }
    }
}
