namespace Zalbefen.Module.View.Markup
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Linq;
    using System.Windows.Threading;
    using Zalbefen.Module.View.Controls;

    /// <summary>
    /// Provides a markup extension that extends the <see cref="System.Windows.Data.Binding"/> with a Block setter.
    /// </summary>
    public sealed class ZalbefenBindingExtension : MarkupExtension
    {
        /// <summary>
        /// Element and property captured from the last ProvideValue call; the TargetUpdated handler
        /// reads them, so a single instance only tracks one target.
        /// </summary>
        private UIElement element;
        private DependencyProperty targetProperty;
        /// <summary>
        /// Counts async loads in flight on an element, so the spinner stays until the last pending
        /// binding on it reports back.
        /// </summary>
        private static readonly DependencyProperty AsyncCountProperty = DependencyProperty.RegisterAttached("AsyncCount", typeof(int), typeof(ZalbefenBindingExtension), new UIPropertyMetadata(0));
        /// <summary>
        /// Holds the element's own effect while the blur replaces it, so it can be restored
        /// afterwards.
        /// </summary>
        private static readonly DependencyProperty PreviousEffectProperty = DependencyProperty.RegisterAttached("PreviousEffect", typeof(Effect), typeof(ZalbefenBindingExtension), new UIPropertyMetadata(null));
        private BindingStatus lastStatus;

        /// <summary>
        /// Creates a new instance of the ZalbefenBindingExtension class.
        /// </summary>
        public ZalbefenBindingExtension()
        {
        }

        /// <summary>
        /// Creates a new instance of the ZalbefenBindingExtension class.
        /// </summary>
        /// <param name="binding">The Binding used to create the extension.</param>
        public ZalbefenBindingExtension(Binding binding)
        {
            Binding = binding;
        }

        /// <summary>
        /// Copy used for template targets; it takes the binding and async flag but no target state.
        /// </summary>
        private ZalbefenBindingExtension(ZalbefenBindingExtension binding)
        {
            _IsAsync = binding._IsAsync;
            _Binding = binding._Binding;
        }

        private Binding _Binding;
        /// <summary>
        /// Gets or sets the Binding.
        /// </summary>
        [ConstructorArgument("binding")]
        public Binding Binding
        {
            get { return _Binding;  }
            set 
            {
                if (_Binding != value)
                {
                    _Binding = value;
                    if (value != null)
                    {
                        // Every binding gets exception and data-error validation, whatever the
                        // markup set.
                        value.ValidatesOnExceptions = true;
                        value.ValidatesOnDataErrors = true;
                        // Target updates are only raised for async bindings, and only those drive
                        // the spinner.
                        value.IsAsync = IsAsync;
                        value.NotifyOnTargetUpdated = IsAsync;

                        // A binding with no explicit source is rewritten to read from the
                        // DataContext of the nearest enclosing PageView. For example, "Name"
                        // becomes "DataContext.Name" resolved against that page, and no path
                        // becomes "DataContext".
                        if (string.IsNullOrEmpty(value.ElementName) && value.RelativeSource == null && value.Source == null)
                        {
                            value.Path = value.Path == null ? new PropertyPath("DataContext") : new PropertyPath("DataContext." + value.Path.Path, value.Path.PathParameters.ToArray());
                            value.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(PageView), 1);
                        }
                    }
                }
            }
        }

        private bool _IsAsync = true;
        /// <summary>
        /// Gets or sets a value indicating whether the extension is async.
        /// </summary>
        public bool IsAsync
        {
            get
            {
                return _IsAsync;
            }
            set
            {
                if (_IsAsync != value)
                {
                    _IsAsync = value;
                    if (Binding != null)
                    {
                        // Keeps the wrapped binding in step when IsAsync is set after Binding.
                        Binding.IsAsync = value;
                        Binding.NotifyOnTargetUpdated = value;
                    }
                }
            }
        }

        /// <summary>
        /// When implemented in a derived class, returns an object that is provided as the value of the target property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
        /// <returns>The object value to set on the property where the extension is applied.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (IsAsync)
            {
                var providerService = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
                if (providerService != null)
                {
                    // Inside a template the target is a shared placeholder, not the real control,
                    // so a fresh copy is returned; WPF calls ProvideValue again for each templated
                    // instance.
                    if (providerService.TargetObject != null && providerService.TargetObject.GetType().FullName == "System.Windows.SharedDp")
                        return new ZalbefenBindingExtension(this);

                    element = providerService.TargetObject as UIElement;
                    targetProperty = providerService.TargetProperty as DependencyProperty;

                    if (element != null)
                        Binding.AddTargetUpdatedHandler(element, Handler);
                }
            }
            
            // Non-async bindings and targets that are not UIElements fall through here with no
            // spinner handling.
            return Binding.ProvideValue(serviceProvider);
        }

        private static int GetAsyncCount(DependencyObject obj)
        {
            return (int)obj.GetValue(AsyncCountProperty);
        }

        private static void ResetPreviousEffect(UIElement element)
        {
            element.Effect = (Effect)element.GetValue(PreviousEffectProperty);
            SetPreviousEffect(element, null);
        }

        private static void SetAsyncCount(DependencyObject obj, int value)
        {
            obj.SetValue(AsyncCountProperty, value);
        }

        private static void SetPreviousEffect(DependencyObject obj, Effect value)
        {
            obj.SetValue(PreviousEffectProperty, value);
        }

        private void Handler(object sender, DataTransferEventArgs e)
        {
            // One handler sees updates for every property on the element; only the bound property
            // counts.
            if (e.Property != targetProperty)
                return;

            var bindingExpression = BindingOperations.GetBindingExpressionBase(element, e.Property);
            if (bindingExpression == null) 
                return;

            var status = bindingExpression.Status;
            // Repeated updates with an unchanged status are ignored so the counter moves once per
            // transition.
            if (status == lastStatus)
                return;

            lastStatus = status;
            
            // Subscribed only while this binding's request is pending; removing before adding
            // keeps a single subscription however many transitions occur.
            Application.Current.DispatcherUnhandledException -= HandlerException;
            if (status == BindingStatus.AsyncRequestPending)
                Application.Current.DispatcherUnhandledException += HandlerException;

            var adornerLayer = AdornerLayer.GetAdornerLayer(element);
            // An element with no adorner layer, such as one not yet in the visual tree, gets no
            // spinner and no blur.
            if (adornerLayer == null)
                return;

            Adorner spinner = null;
            var adorners = adornerLayer.GetAdorners(element);
            if (adorners != null)
                spinner = adorners.OfType<SpinnerAdorner>().FirstOrDefault();

            if (status == BindingStatus.AsyncRequestPending)
            {
                // The count rises on every pending request, but the blur and spinner are only
                // added for the first.
                SetAsyncCount(element, GetAsyncCount(element) + 1);

                if (spinner == null)
                {
                    SetPreviousEffect(element, element.Effect);
                    element.Effect = new BlurEffect { Radius = 3 };
                    adornerLayer.Add(new SpinnerAdorner(element, Colors.Black));
                }
            }
            else if (spinner != null)
            {
                // Any status other than pending counts as finished. The count is clamped at zero
                // so an extra completion cannot make it negative.
                var currentCount = GetAsyncCount(element) - 1;
                if (currentCount <= 0)
                {
                    currentCount = 0;

                    ResetPreviousEffect(element);
                    adornerLayer.Remove(spinner);
                }

                SetAsyncCount(element, currentCount);
            }
        }

        /// <summary>
        /// An unhandled dispatcher exception while loading could leave the control blurred with a
        /// live spinner, so everything is reset here.
        /// </summary>
        private void HandlerException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                if (element != null)
                {
                    // The blur, and the effect it hides, are only there while a load is counted.
                    var blurred = GetAsyncCount(element) > 0;
                    SetAsyncCount(element, 0);
                    if (blurred)
                        ResetPreviousEffect(element);

                    var adornerLayer = AdornerLayer.GetAdornerLayer(element);
                    if (adornerLayer == null)
                        return;

                    var adorners = adornerLayer.GetAdorners(element);
                    if (adorners != null)
                    {
                        var spinner = adorners.OfType<SpinnerAdorner>().FirstOrDefault();
                        if (spinner != null)
                            adornerLayer.Remove(spinner);
                    }
                }
            }
            finally
            {
                // Runs even when the adorner layer is gone, so the handler never stays subscribed.
                Application.Current.DispatcherUnhandledException -= HandlerException;
            }
        }
    }
}
