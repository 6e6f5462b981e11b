using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace Zalbefen.Module.View.Markup
{
    /// <summary>
    /// Puts page elements in the scopes of the view being built, by which convention binding
    /// binds them to view-model members of the same name.
    /// </summary>
    public static class ViewModel
    {
        /// <summary>
        /// Identifies the Scope attached property: the view-model member the element binds to.
        /// </summary>
        public static readonly DependencyProperty ScopeProperty = DependencyProperty.RegisterAttached("Scope", typeof(string), typeof(ViewModel), new PropertyMetadata(null, OnScopeChanged));

        /// <summary>
        /// The view being built on this thread; PageView sets it and ModuleView clears it once the
        /// page is bound.
        /// </summary>
        internal static readonly ThreadLocal<IView> Current = new ThreadLocal<IView>();

        public static string GetScope(DependencyObject obj)
        {
            return (string)obj.GetValue(ScopeProperty);
        }

        public static void SetScope(DependencyObject obj, string value)
        {
            obj.SetValue(ScopeProperty, value);
        }

        /// <summary>
        /// Binds the target's property to the path on the view model, registered through the view
        /// so it is cleared with the view's bindings.
        /// </summary>
        internal static void SetViewModelBinding(IView view, object viewModel, DependencyObject target, DependencyProperty property, string path)
        {
            view.RegisterBinding(target, property, new Binding(path) { Source = viewModel });
        }

        private static void OnScopeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = Current.Value;
            var scope = e.NewValue as string;
            if (view != null && !string.IsNullOrEmpty(scope))
                view.RegisterScope(d, scope);
        }
    }
}
