namespace Zalbefen.Module.View.Markup
{
    using System;
    using System.Windows;
    using System.Windows.Markup;
    using System.Windows.Input;

    /// <summary>
    /// Provides a markup extension that opens the specified page.
    /// </summary>
    [MarkupExtensionReturnType(typeof(ICommand))]
    public class OpenPageExtension : MarkupExtension
    {
        /// <summary>
        /// Creates a new instance of the <see cref="OpenPageExtension"/> class for the given page.
        /// </summary>
        /// <param name="page">The page to open.</param>
        public OpenPageExtension(string page)
        {
            Page = page;
        }

        /// <summary>
        /// Gets or sets the page to open.
        /// </summary>
        [ConstructorArgument("page")]
        public string Page { get; set; }

        /// <summary>
        /// Gets or sets the name of the event that opens the new page.
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// When implemented in a derived class, returns an object that is provided as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
        /// <returns>An <see cref="ICommand"/> that opens the specified page.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            UIElement target = null;
            if (serviceProvider != null)
            {
                // The current module view is captured once and reused on later calls, including
                // after the template copy.
                view = view ?? ModuleViewBase.CurrentView.Value as ModuleView;

                if (!CommandCollection.TryGetTarget(serviceProvider, out target))
                    return this;
            }
            
            // The target can be null when no service provider or UIElement owner is found; the
            // command is created anyway.
            return new OpenPageRoutedCommand(view, Page, target, EventName);
        }

        private ModuleView view;
    }
}
