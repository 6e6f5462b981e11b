/*
 * Moves keyboard focus into the templated view once its template is applied, starting at the
 * template part named "content" or at the view itself when that part is missing.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Zalbefen.Module.View;
using System.Threading;

namespace Zalbefen.Components.Authenticator
{
    [Export("Zalbefen.Authenticator", typeof(ModuleViewBase)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class AuthenticatorView : ModuleViewBase
    {
        public AuthenticatorView()
        {
            DefaultStyleKey = typeof(AuthenticatorView);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var cntrl = Template.FindName("content", this) as FrameworkElement ?? this;

            // The focus change is posted from a pool thread to the dispatcher at Render priority,
            // so it runs later rather than inside OnApplyTemplate.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(() =>
                {
                    cntrl.Focus();

                    Keyboard.Focus(cntrl);
                    // Moving to Next steps on from cntrl in tab order, so a container part passes
                    // focus to the next focusable element.
                    cntrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }));
            });
        }
    }
}
