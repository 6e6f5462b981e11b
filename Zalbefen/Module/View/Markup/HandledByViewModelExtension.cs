using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace Zalbefen.Module.View.Markup
{
    /// <summary>
    /// Provides a command that runs the view-model method of that name on the view model of its
    /// target element.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ICommand))]
    public class HandledByViewModelExtension : MarkupExtension
    {
        public HandledByViewModelExtension()
        {
        }

        public HandledByViewModelExtension(string command)
        {
            Command = command;
        }

        /// <summary>
        /// Gets or sets the name of the view-model method to run.
        /// </summary>
        [ConstructorArgument("command")]
        public string Command { get; set; }

        /// <summary>
        /// Gets or sets the name of the target's event that runs the command.
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets or sets whether the method runs on a worker thread.
        /// </summary>
        public bool IsAsync { get; set; }

        /// <summary>
        /// Gets or sets the binding that gives the command's parameter when an event runs it.
        /// </summary>
        public BindingBase Parameter { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            UIElement target;
            if (!CommandCollection.TryGetTarget(serviceProvider, out target))
                return this;

            // While a page is being built its view model is not yet reachable from the element.
            INotifyPropertyChanged viewModel = ModuleView.CurrentPageViewModel.Value;
            var element = target as FrameworkElement;
            if (viewModel == null && element != null)
                viewModel = element.GetViewModel();

            return new HandledByViewModelRoutedCommand(viewModel, Command, target, EventName, Parameter, IsAsync);
        }
    }
}
