/*
 * Defines what binding code needs from a view: a log writer, elements registered under named
 * scopes and found again by scope name, binding of a scope's elements to a ViewModel together with
 * its ViewModelInformation, registering and clearing bindings, a property lookup by element type,
 * and typed service lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Data;

namespace Zalbefen.Module.View
{
    public interface IView
    {
        TextWriter Log { get; }
        IEnumerable<string> Scopes { get; }

        void BindScope(string scope, IEnumerable<DependencyObject> elements, object viewModel, IView view, ViewModelInformation information);
        void ClearBindings(DependencyObject element);
        void ClearScopes();
        IEnumerable<DependencyObject> FindScope(string scope);

        DependencyProperty GetPropertyMapping(Type elementType);
        T GetService<T>() where T : class;

        void RegisterBinding(DependencyObject element, DependencyProperty property, BindingBase binding);
        void RegisterScope(DependencyObject element, string scope);
    }
}
