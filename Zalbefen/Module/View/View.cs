using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using Zalbefen.Module.View.Controls;
using Zalbefen.Module.View.Markup;

namespace Zalbefen.Module.View
{
    /// <summary>
    /// Base content control that wires named elements to a view model by convention and records
    /// every binding it applies, so a derived view can clear them all on unload through
    /// DisposeBindings.
    /// </summary>
    public abstract class View : ContentControl, IView
    {
        #region Types

        private sealed class NotConnectedCommand : ICommand
        {
            public static readonly ICommand Instance = new NotConnectedCommand();

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
            }

            public bool CanExecute(object parameter)
            {
                return false;
            }
        }

        #endregion


        private static readonly Lazy<BooleanToVisibilityConverter> booleanToVisibilityConverter = new Lazy<BooleanToVisibilityConverter>();
        private static readonly Dictionary<Type, DependencyProperty> defaultPropertyMapping = new Dictionary<Type, DependencyProperty>
            {
                {typeof(TextBox), TextBox.TextProperty},
                {typeof(TextBlock), TextBlock.TextProperty},
                {typeof(EntityPresenter), FrameworkElement.DataContextProperty},
                {typeof(ItemsControl), ItemsControl.ItemsSourceProperty},
                {typeof(ToggleButton), ToggleButton.IsCheckedProperty},
                {typeof(DatePicker), DatePicker.SelectedDateProperty},
                {typeof(Calendar), Calendar.SelectedDateProperty},
                {typeof(Image), Image.SourceProperty},
                {typeof(Frame), Frame.SourceProperty},
                {typeof(MediaElement), System.Windows.Controls.MediaElement.SourceProperty},
                {typeof(RangeBase), RangeBase.ValueProperty},
                {typeof(ContentControl), ContentControl.ContentProperty},
                {typeof(ContentPresenter), ContentPresenter.ContentProperty}
            };
        private readonly ConcurrentDictionary<string, List<DependencyObject>> scopes = new ConcurrentDictionary<string, List<DependencyObject>>();
        private readonly List<Tuple<DependencyObject, DependencyProperty>> usedBindings = new List<Tuple<DependencyObject, DependencyProperty>>();


        #region IView Members

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <value>The log.</value>
        public virtual TextWriter Log
        {
            // Returns null by default, which turns logging off. Derived views can override it to
            // trace binding decisions.
            get { return null; }
        }

        /// <summary>
        ///   Gets all the registered scopes
        /// </summary>
        /// <value>
        ///   The scopes.
        /// </value>
        public IEnumerable<string> Scopes
        {
            get { return scopes.Keys; }
        }

        /// <summary>
        ///   Binds a specific scope to the given viewmodel.
        /// </summary>
        /// <param name = "scope">The scope or property to bind.</param>
        /// <param name = "elements">The initial elements that are bound.</param>
        /// <param name = "viewModel">The viewModel.</param>
        /// <param name = "view">The view.</param>
        /// <param name = "information">Some viewmodel information.</param>
        public virtual void BindScope(string scope, IEnumerable<DependencyObject> elements, object viewModel, IView view, ViewModelInformation information)
        {
            // Only the text before the first dot names the view-model member. A scope that starts
            // with a dot (index 0) is used whole.
            var name = scope;
            var levelIdx = scope.IndexOf('.');

            if (levelIdx > 0)
                name = scope.Substring(0, levelIdx);

            // Properties take precedence over command methods with the same name. Anything matched
            // by neither goes to OnScopeNotFound.
            var p = information.GetProperty(name);
            if (p != null)
                BindPropertyScope(scope, elements.OfType<FrameworkElement>(), p, viewModel, view, information);
            else
            {
                var m = information.GetCommandMethod(name);
                if (m != null)
                    BindMethodScope(m, elements.OfType<ICommandSource>(), (INotifyPropertyChanged)viewModel, view, information);
                else
                    OnScopeNotFound(scope, elements, viewModel, view, information);
            }
        }

        /// <summary>
        /// Clears all the bindings.
        /// </summary>
        public void ClearBindings(DependencyObject element)
        {
            // ToArray snapshots the matches because usedBindings is modified inside the loop.
            foreach (var binding in usedBindings.Where(t => t.Item1 == element).ToArray())
            {
                BindingOperations.ClearBinding(element, binding.Item2);
                usedBindings.Remove(binding);
            }
        }

        /// <summary>
        ///     Clears the scopes registered on the current view.
        /// </summary>
        public void ClearScopes()
        {
            // Each element list is emptied before the dictionary is cleared, so sequences already
            // returned by FindScope become empty as well.
            scopes.Values.Run(h => h.Clear());
            scopes.Clear();
        }

        /// <summary>
        ///   Finds all the elements registered to a scope.
        /// </summary>
        /// <param name = "scope">The scope.</param>
        public IEnumerable<DependencyObject> FindScope(string scope)
        {
            List<DependencyObject> elements;
            // An unknown scope yields an empty sequence, not null. A known scope returns the live
            // list.
            return scopes.TryGetValue(scope, out elements) ? (IEnumerable<DependencyObject>)elements : Enumerable.Empty<DependencyObject>();
        }

        /// <summary>
        /// Gets the default <see cref="DependencyProperty">DependencyProperty</see> for the given element <see cref="Type">type</see>.
        /// </summary>
        /// <param name="elementType">The type of the element for which to resolve the default <see cref="DependencyProperty">DependencyProperty</see>.</param>
        public virtual DependencyProperty GetPropertyMapping(Type elementType)
        {
            // Returns the first dictionary entry whose key is assignable from the element type.
            // The result depends on enumeration order when several keys match, for example a
            // TextBox also being a Control.
            return defaultPropertyMapping.Where(pm => pm.Key.IsAssignableFrom(elementType)).Select(pm => pm.Value).FirstOrDefault();
        }

        /// <summary>Gets a service.</summary>
        public T GetService<T>() where T : class
        {
            return FrameworkElementExtensions.GetService<T>(this);
        }

        /// <summary>
        /// Registers the <see cref="BindingBase">binding</see> and ensures it is cleared when the current <see cref="IView">view</see> is unloaded.
        /// </summary>
        /// <param name="element">The element to bind to.</param>
        /// <param name="property">The dependency property where the <see cref="BindingBase">binding</see> should be applied to.</param>
        /// <param name="binding">The <see cref="BindingBase">binding</see> to apply.</param>
        public virtual void RegisterBinding(DependencyObject element, DependencyProperty property, BindingBase binding)
        {
            BindingOperations.SetBinding(element, property, binding);
            usedBindings.Add(new Tuple<DependencyObject, DependencyProperty>(element, property));
        }

        /// <summary>
        ///   Registers the <see cref = "DependencyObject" /> with the given scope, this is useful if you want to be able to FindScope for a specific element.
        /// </summary>
        /// <param name = "element">The element.</param>
        /// <param name = "scope">The scope.</param>
        public void RegisterScope(DependencyObject element, string scope)
        {
            List<DependencyObject> registered = scopes.GetOrAdd(scope, _ => new List<DependencyObject>());
            // Registering the same element twice under one scope has no effect.
            if (!registered.Contains(element))
                registered.Add(element);
        }

        #endregion

        /// <summary>
        /// Binds a method scope
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="targets">The targets.</param>
        /// <param name="viewModel">The viewModel.</param>
        /// <param name="view">The view.</param>
        /// <param name="information">The information.</param>
        protected virtual void BindMethodScope(MethodInfo method, IEnumerable<ICommandSource> targets, INotifyPropertyChanged viewModel, IView view, ViewModelInformation information)
        {
            var writer = Log;
            foreach (var commandSource in targets)
            {
                if (writer != null)
                    writer.WriteLine("Using method '{0}' as Command for element {1}.", method.Name, commandSource.GetType().Name);

                SetCommand(
                    view,
                    commandSource,
                    new HandledByViewModelRoutedCommand(viewModel, method.Name, commandSource as UIElement, null, null, false),
                    method,
                    new Lazy<string>(() => method.GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().Select(dna => dna.DisplayName).FirstOrDefault() ?? method.Name));
            }
        }

        /// <summary>
        /// Binds a property scope.
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="targets">The targets.</param>
        /// <param name="viewModelProperty">The viewModel property.</param>
        /// <param name="viewModel">The viewModel.</param>
        /// <param name="view">The view.</param>
        /// <param name="information">The information.</param>
        protected virtual void BindPropertyScope(string scope, IEnumerable<FrameworkElement> targets, PropertyInfo viewModelProperty, object viewModel, IView view, ViewModelInformation information)
        {
            var writer = Log;
            foreach (var target in targets)
            {
                // The binding path is the full dotted scope, while only its first segment was used
                // to find the member. For "Customer.Name", the lookup uses "Customer" and the path
                // is "Customer.Name".
                var bindingObj = new Binding(scope);
                // Element types with no mapped property fall back to Visibility. A bool member is
                // converted to Visible/Collapsed, and a Visibility member binds directly. Any
                // other member type binds to DataContext instead.
                var bindingProperty = GetPropertyMapping(target.GetType()) ?? UIElement.VisibilityProperty;

                if (bindingProperty == UIElement.VisibilityProperty)
                {
                    if (viewModelProperty.PropertyType == typeof(bool))
                        bindingObj.Converter = booleanToVisibilityConverter.Value;
                    else if (viewModelProperty.PropertyType != typeof(Visibility))
                        bindingProperty = FrameworkElement.DataContextProperty;
                }

                // Elements whose target property is already set are skipped completely, extra
                // properties included. Explicit markup therefore always wins over the naming
                // convention.
                if (!HasValue(target, bindingProperty))
                {
                    // Extra properties are looked up by a prefix and the scope, such as
                    // "Selected", "Header", "Min" and "Max", and are bound only when the target
                    // has no value of its own.
                    if (target is Selector && information.GetExtraProperty("Selected", scope) != null && !HasValue(target, Selector.SelectedItemProperty))
                        ViewModel.SetViewModelBinding(view, viewModel, target, Selector.SelectedItemProperty, information.GetExtraProperty("Selected", scope).Name);

                    if (target is HeaderedContentControl && information.GetExtraProperty("Header", scope) != null && !HasValue(target, HeaderedContentControl.HeaderProperty))
                        ViewModel.SetViewModelBinding(view, viewModel, target, HeaderedContentControl.HeaderProperty, information.GetExtraProperty("Header", scope).Name);

                    if (target is RangeBase)
                    {
                        if (information.GetExtraProperty("Min", scope) != null && !HasValue(target, RangeBase.MinimumProperty))
                            ViewModel.SetViewModelBinding(view, viewModel, target, RangeBase.MinimumProperty, information.GetExtraProperty("Min", scope).Name);

                        if (information.GetExtraProperty("Max", scope) != null && !HasValue(target, RangeBase.MaximumProperty))
                            ViewModel.SetViewModelBinding(view, viewModel, target, RangeBase.MaximumProperty, information.GetExtraProperty("Max", scope).Name);
                    }

                    if (writer != null)
                        writer.WriteLine("Binding property '{0}' to {1} on {2}{3}.", scope, bindingProperty.Name, target.GetType().Name, string.IsNullOrEmpty(target.Name) ? string.Empty : " (" + target.Name + ")");

                    bindingObj.Source = viewModel;

                    // Text boxes push each keystroke to the source, not only when focus is lost.
                    if (target is TextBox && bindingProperty == TextBox.TextProperty)
                        bindingObj.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                    view.RegisterBinding(target, bindingProperty, bindingObj);
                }
            }
        }

        /// <summary>
        /// When the <see cref="IView">view</see> is unloaded, the bindings are disposed.
        /// </summary>
        protected void DisposeBindings()
        {
            // Bindings are cleared in reverse order of registration, and each entry is removed
            // before its binding is cleared.
            while (usedBindings.Count > 0)
            {
                var usedBinding = usedBindings[usedBindings.Count - 1];
                usedBindings.RemoveAt(usedBindings.Count - 1);
                BindingOperations.ClearBinding(usedBinding.Item1, usedBinding.Item2);
            }
        }

        /// <summary>
        /// Called when [scope not found].
        /// </summary>
        /// <param name="scope">The scope.</param>
        /// <param name="elements">The elements.</param>
        /// <param name="viewModel">The viewModel.</param>
        /// <param name="view">The view.</param>
        /// <param name="information">The information.</param>
        protected virtual void OnScopeNotFound(string scope, IEnumerable<DependencyObject> elements, object viewModel, IView view, ViewModelInformation information)
        {
            var name = scope;
            var levelIdx = scope.IndexOf('.');

            if (levelIdx > 0)
                name = scope.Substring(0, levelIdx);

            Action<FrameworkElement> handleViewModel = element =>
                {
                    var scopedViewModel = element.DataContext;
                    // The scope is matched against the element's own DataContext only when it
                    // differs from the outer view model. This avoids binding the same scope twice
                    // against the model that already failed to resolve it.
                    if (scopedViewModel != null && scopedViewModel != viewModel)
                    {
                        var scopedInformation = ViewModelInformation.Get(scopedViewModel);

                        var p = scopedInformation.GetProperty(name);
                        if (p != null)
                            BindPropertyScope(scope, new[] {element}, p, scopedViewModel, view, scopedInformation);
                        else
                        {
                            var m = scopedInformation.GetCommandMethod(name);
                            if (m != null)
                            {
                                var notifier = scopedViewModel as INotifyPropertyChanged;
                                var commandSource = element as ICommandSource;
                                if (notifier != null && commandSource != null)
                                    BindMethodScope(m, new[] {commandSource}, notifier, view, scopedInformation);
                            }
                        }
                    }
                };

            // Every command source in an unresolved scope first gets a command whose CanExecute is
            // always false, with the scope name as its caption. The control shows disabled with a
            // label until a nested view model supplies the real command, and
            // GetSetIfNoCommandValue then replaces the placeholder.
            elements.OfType<ICommandSource>().Run(commandSource => SetCommand(view, commandSource, NotConnectedCommand.Instance, null, new Lazy<string>(() => scope)));

            elements.OfType<FrameworkElement>().Run(element =>
                {
                    // Handle nested viewmodels which are set on the element as DataContext.
                    handleViewModel(element);

                    // Attach to DataContext changed events so we can handle also nested viewmodels
                    // which are set later in the visual tree (i.e. asynchronously)
                    element.DataContextChanged += (sender, args) =>
                        {
                            if (args.OldValue != null)
                                view.ClearBindings(element);

                            handleViewModel(element);
                        };
                });
        }

        /// <summary>
        /// Sets the command for the command source.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="commandSource">The command source.</param>
        /// <param name="command">The command.</param>
        /// <param name="method">The method.</param>
        /// <param name="display">The display.</param>
        protected virtual void SetCommand(IView view, ICommandSource commandSource, ICommand command, MethodInfo method, Lazy<string> display)
        {
            // A command parameter is bound only when the method takes parameters. The empty
            // Binding then passes the element's DataContext as the argument.
            var hasArguments = method != null && method.GetParameters().Any();

            // Use FrameworkElement.Initialized event for hyperlinks because
            // they may not have bubbled up the visual tree in a scrollviewer yet.
            var element = commandSource as FrameworkElement;
            if (element != null)
            {
                // Frame elements are configured after their Initialized event, or at once if they
                // are already initialized. Non-FrameworkElement sources such as hyperlinks and
                // input bindings are configured immediately below.
                OnInitialize(element, () =>
                {
                    var elementHasValue = false;
                    var setElementCommandIfNoValue = GetSetIfNoCommandValue(view, commandSource);
                    var buttonBase = commandSource as ButtonBase;
                    if (buttonBase != null)
                        SetCommandValues(view, buttonBase, setElementCommandIfNoValue, ButtonBase.CommandProperty, command, ButtonBase.CommandParameterProperty, hasArguments, ContentControl.ContentProperty, display, ref elementHasValue);
                    else
                    {
                        var menuItem = commandSource as MenuItem;
                        if (menuItem != null)
                            SetCommandValues(view, menuItem, setElementCommandIfNoValue, MenuItem.CommandProperty, command, MenuItem.CommandParameterProperty, hasArguments, HeaderedItemsControl.HeaderProperty, display, ref elementHasValue);
                        else
                            SetUnknownCommand(view, commandSource, command, method, display, setElementCommandIfNoValue, hasArguments, ref elementHasValue);
                    }
                });

                return;
            }

            var hasValue = false;

            var setCommandIfNoValue = GetSetIfNoCommandValue(view, commandSource);
            var hyperlink = commandSource as Hyperlink;
            if (hyperlink != null)
                SetCommandValues(view, hyperlink, setCommandIfNoValue, Hyperlink.CommandProperty, command, Hyperlink.CommandParameterProperty, hasArguments, null, null, ref hasValue);
            else
            {
                var inputBinding = commandSource as InputBinding;
                if (inputBinding != null)
                    SetCommandValues(view, inputBinding, setCommandIfNoValue, InputBinding.CommandProperty, command, InputBinding.CommandParameterProperty, hasArguments, null, null, ref hasValue);
                else
                    SetUnknownCommand(view, commandSource, command, method, display, setCommandIfNoValue, hasArguments, ref hasValue);
            }
        }

        /// <summary>
        /// Sets the unknown command.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="commandSource">The command source.</param>
        /// <param name="command">The command.</param>
        /// <param name="method">The method.</param>
        /// <param name="display">The display.</param>
        /// <param name="setIfNoValue">The set if no command value.</param>
        /// <param name="hasArguments">if set to <c>true</c> [has arguments].</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        protected virtual void SetUnknownCommand(IView view, ICommandSource commandSource, ICommand command, MethodInfo method, Lazy<string> display, Func<DependencyObject, DependencyProperty, object, bool> setIfNoValue, bool hasArguments, ref bool handled)
        {
            var dp = commandSource as DependencyObject;
            if (dp != null)
            {
                var type = commandSource.GetType();
                // Any other command source is handled by reflection over public static
                // CommandProperty and CommandParameterProperty fields, inherited ones included.
                // Sources without a CommandProperty field are left untouched.
                var commandPropertyField = type.GetField("CommandProperty", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                if (commandPropertyField != null)
                {
                    var commandProperty = commandPropertyField.GetValue(null) as DependencyProperty;
                    if (commandProperty != null)
                    {
                        DependencyProperty commandParameterProperty = null;
                        var commandParameterPropertyField = type.GetField("CommandParameterProperty", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                        if (commandParameterPropertyField != null)
                            commandParameterProperty = commandParameterPropertyField.GetValue(null) as DependencyProperty;

                        DependencyProperty displayProperty = null;
                        // HeaderedContentControl is tested before ContentControl because it
                        // derives from it, and the caption belongs in the header.
                        if (commandSource is HeaderedContentControl)
                            displayProperty = HeaderedContentControl.HeaderProperty;
                        else if (commandSource is ContentControl)
                            displayProperty = ContentControl.ContentProperty;

                        SetCommandValues(view, dp, setIfNoValue, commandProperty, command, commandParameterProperty, hasArguments, displayProperty, display, ref handled);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the command values.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="obj">The obj.</param>
        /// <param name="setIfNoValue">The set if no command value.</param>
        /// <param name="commandProperty">The command property.</param>
        /// <param name="command">The command.</param>
        /// <param name="commandParameterProperty">The command parameter property.</param>
        /// <param name="hasArguments">if set to <c>true</c> [has arguments].</param>
        /// <param name="displayProperty">The display property.</param>
        /// <param name="display">The display.</param>
        /// <param name="handled">if set to <c>true</c> [handled].</param>
        /// <exception cref="System.ArgumentNullException">
        /// view
        /// or
        /// obj
        /// or
        /// setIfNoValue
        /// or
        /// commandProperty
        /// </exception>
        protected virtual void SetCommandValues(IView view, DependencyObject obj, Func<DependencyObject, DependencyProperty, object, bool> setIfNoValue, DependencyProperty commandProperty, ICommand command, DependencyProperty commandParameterProperty, bool hasArguments, DependencyProperty displayProperty, Lazy<string> display, ref bool handled)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            if (obj == null)
                throw new ArgumentNullException("obj");

            if (setIfNoValue == null)
                throw new ArgumentNullException("setIfNoValue");

            if (commandProperty == null)
                throw new ArgumentNullException("commandProperty");

            // The caption and parameter are applied only when the command itself was written.
            // `handled` is set to true even when nothing was written.
            if (setIfNoValue(obj, commandProperty, command))
            {
                if (displayProperty != null && !HasValue(obj, displayProperty))
                    view.RegisterBinding(obj, displayProperty, TranslateExtension.CreateBinding(display.Value));

                if (hasArguments && commandParameterProperty != null && !HasValue(obj, commandParameterProperty))
                    view.RegisterBinding(obj, commandParameterProperty, new Binding());
            }

            handled = true;
        }

        /// <summary>
        /// A property counts as set when it carries a binding, or when its base value comes from
        /// any source other than the default or inheritance. Local values, styles and templates all
        /// count, so convention binding never overrides markup.
        /// </summary>
        protected internal static bool HasValue(DependencyObject target, DependencyProperty property)
        {
            // The value is a binding
            if (BindingOperations.GetBindingExpression(target, property) != null)
                return true;

            var source = DependencyPropertyHelper.GetValueSource(target, property);
            return source.BaseValueSource != BaseValueSource.Default && source.BaseValueSource != BaseValueSource.Inherited;
        }

        /// <summary>
        /// Use FrameworkElement.Initialized event for hyperlinks because
        /// they may not have bubbled up the visual tree in a scrollviewer yet.
        /// </summary>
        protected static void OnInitialize(FrameworkElement element, Action onInitialized)
        {
            if (!element.IsInitialized)
            {
                // The handler removes itself before running, so the callback runs at most once per
                // call.
                EventHandler handler = null;
                handler = (a, c) =>
                    {
                        element.Initialized -= handler;
                        onInitialized();
                    };

                element.Initialized += handler;
            }
            else
                onInitialized();
        }

        /// <summary>
        /// When the source still holds the NotConnectedCommand placeholder, the returned setter
        /// always overwrites the command, so a scope that was unresolved at first can be connected
        /// later. Otherwise it writes only where HasValue is false, which keeps a command set in
        /// markup or already bound.
        /// </summary>
        private static Func<DependencyObject, DependencyProperty, object, bool> GetSetIfNoCommandValue(IView view, ICommandSource commandSource)
        {
            Func<DependencyObject, DependencyProperty, object, bool> ret;
            if (commandSource.Command == NotConnectedCommand.Instance)
                ret = (obj, dp, value) =>
                    {
                        SetValue(view, obj, dp, value);
                        return true;
                    };
            else
                ret = (obj, dp, value) =>
                    {
                        if (!HasValue(obj, dp))
                        {
                            SetValue(view, obj, dp, value);
                            return true;
                        }
                        return false;
                    };

            return ret;
        }

        private static void SetValue(IView view, DependencyObject target, DependencyProperty property, object value)
        {
            // Even a plain value is applied as a Binding with a Source, so that it is tracked in
            // usedBindings and removed by ClearBindings and DisposeBindings.
            view.RegisterBinding(target, property, new Binding { Source = value });
        }
    }
}
