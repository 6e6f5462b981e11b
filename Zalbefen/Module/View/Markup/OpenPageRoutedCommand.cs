using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zalbefen.Services;

namespace Zalbefen.Module.View.Markup
{
    /// <summary>
    /// Represents a command that can be used to open a specific page within the <see cref="ModuleView"/>.
    /// </summary>
    sealed class OpenPageRoutedCommand : IEventCommand, ICommand
    {
        readonly string page;
        UIElement target;
        readonly ModuleView view;
        readonly bool validPage;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenPageRoutedCommand"/> class.
        /// </summary>
        /// <param name="view">The <see cref="ModuleView"/>.</param>
        /// <param name="page">The page to open.</param>
        /// <param name="target">The target <see cref="UIElement"/>.</param>
        /// <param name="eventName">The name of the event that will be used for <see cref="EventTrigger"/>.</param>
        public OpenPageRoutedCommand(ModuleView view, string page, UIElement target, string eventName)
        {
            this.view = view;
            this.target = target;
            this.page = page;
            EventName = eventName;

            // Evaluated once here. A null view or page list leaves validPage false, so CanExecute
            // stays false, and later changes to Pages are not picked up.
            if (view != null && view.Pages != null)
                validPage = view.Pages.Contains(page);
        }

        /// <summary>
        /// Gets the name of the event that will be used for <see cref="EventTrigger"/>.
        /// </summary>
        public string EventName { get; private set; }

        /// <summary>
        /// Defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public void Execute(object parameter)
        {
            try
            {
                // The command parameter is handed to the page unchanged.
                view.OpenPage(page, parameter);
            }
            catch (Exception ex)
            {
                // The failure is wrapped with the page name and logged instead of rethrown, so an
                // error while opening a page does not propagate out of the UI event that fired the
                // command.
                ApplicationException lex = new ApplicationException("Unable to open page " + page + ".", ex);
                ServiceLocator.GetService<IExceptionService>().Log(lex);
            }
        }

        /// <summary>
        /// Defines the method that determines whether the command can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If the command does not require data to be passed, this object can be set to null.</param>
        /// <returns>True if the page is one of the pages of the view, false otherwise.</returns>
        public bool CanExecute(object parameter)
        {
            return validPage;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The index argument is ignored; only the stored target is replaced.
        /// </summary>
        void IEventCommand.UpdateTarget(FrameworkElement newTarget, int index)
        {
            target = newTarget;
        }
    }
}
