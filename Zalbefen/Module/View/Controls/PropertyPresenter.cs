/*
 * Once its template is applied, this headered content control hands MemberBinding to the enclosing
 * view so the view binds it onto the content element, choosing the target property by the
 * content's runtime type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zalbefen.Module.View.Controls
{
    public class PropertyPresenter : HeaderedContentControl
    {
        static PropertyPresenter()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyPresenter), new FrameworkPropertyMetadata(typeof(PropertyPresenter)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var contentControl = Content as FrameworkElement;
            // Nothing is registered when the content is not a FrameworkElement (for example a
            // plain string) or no binding was set.
            if (contentControl != null && MemberBinding != null)
            {
                var view = this.GetView();
                if (view != null)
                {
                    // When the view has no mapping for the content's type, the binding targets
                    // DataContext instead.
                    var property = view.GetPropertyMapping(contentControl.GetType()) ?? FrameworkElement.DataContextProperty;
                    view.RegisterBinding(contentControl, property, MemberBinding);
                }
            }
        }

        public BindingBase MemberBinding { get; set; }
    }
}
