/*
 * Gives every page a back-reference to its module, captured while that module is constructing it.
 * Closing, service lookup and back navigation all go through that module. Title, description and
 * activity are change-notifying properties, and the title and description setters raise nothing
 * when the value is unchanged.
 */
using System;

namespace Zalbefen.Module
{
    /// <summary>
    /// Base of page view models. It takes its module from the module that is building it, so
    /// its data blocks and services come from that module.
    /// </summary>
    public abstract class PageViewModel : ViewModelBase, IPageViewModel
    {
        private readonly ModuleViewModelBase module;
        private bool _IsActive;
        private string _ModuleDescription;
        private string _ModuleTitle;

        protected PageViewModel()
        {
            // Must run before Initializer.Apply, which receives the module this line captures.
            module = ModuleViewModelBase.CurrentViewModel.Value;
            Initializer.Apply(this, module);
        }

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = delegate { };

        public bool IsActive
        {
            get { return _IsActive; }
            // The callback passed to SetIsActive raises the property change and then
            // IsActiveChanged.
            set { this.SetIsActive(ref _IsActive, value, null, null, p => { SendPropertyChanged(p); IsActiveChanged(this, EventArgs.Empty); }); }
        }

        public string ModuleDescription
        {
            get { return _ModuleDescription; }
            set
            {
                if (_ModuleDescription != value)
                {
                    _ModuleDescription = value;
                    SendPropertyChanged("ModuleDescription");
                }
            }
        }

        public string ModuleTitle
        {
            get { return _ModuleTitle; }
            set
            {
                if (_ModuleTitle != value)
                {
                    _ModuleTitle = value;
                    SendPropertyChanged("ModuleTitle");
                }
            }
        }

        public void Close()
        {
            module.Close();
        }

        public T GetService<T>() where T : class
        {
            return module.GetService<T>();
        }

        public void NavigateBack()
        {
            ((ModuleViewModel)module).GoBack();
        }
    }
}
