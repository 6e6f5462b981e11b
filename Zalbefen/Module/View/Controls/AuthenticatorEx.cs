/*
 * Lets a PasswordBox take part in two-way binding and lets a ComboBox tell its data context when
 * its drop-down opens. BindPassword turns syncing on by subscribing to PasswordChanged. Typed text
 * then flows from that handler into BoundPassword, and values bound into BoundPassword flow back
 * into Password. A private UpdatingPassword flag, true only while the handler writes
 * BoundPassword, stops that write from being copied straight back. HandleDropDown hooks
 * DropDownOpened and Unloaded on a ComboBox and removes both handlers on unload.
 */
using System.Windows;
using System.Windows.Controls;
using Zalbefen.Security;

namespace Zalbefen.Module.View.Controls {
    public static class AuthenticatorEx {
        /// <summary>
        /// Two-way by default, so a plain binding both receives typed passwords and pushes source
        /// values into the box; starts as the empty string.
        /// </summary>
        public static readonly DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(AuthenticatorEx), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBoundPasswordChanged));
        public static readonly DependencyProperty BindPasswordProperty = DependencyProperty.RegisterAttached("BindPassword", typeof(bool), typeof(AuthenticatorEx), new PropertyMetadata(false, OnBindPasswordChanged));
        /// <summary>
        /// Per-box guard that lets OnBoundPasswordChanged tell a change it caused itself from one
        /// coming from the binding source.
        /// </summary>
        private static readonly DependencyProperty UpdatingPasswordProperty = DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(AuthenticatorEx), new PropertyMetadata(false));
        public static readonly DependencyProperty HandleDropDownProperty = DependencyProperty.RegisterAttached("HandleDropDown", typeof(bool), typeof(AuthenticatorEx), new UIPropertyMetadata(false, OnHandleDropDownChanged));

        public static string GetBoundPassword(PasswordBox d) {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static bool GetHandleDropDown(DependencyObject obj) {
            return (bool)obj.GetValue(HandleDropDownProperty);
        }

        public static void SetBindPassword(PasswordBox dp, bool value) {
            dp.SetValue(BindPasswordProperty, value);
        }

        public static bool GetBindPassword(PasswordBox dp) {
            return (bool)dp.GetValue(BindPasswordProperty);
        }

        public static void SetBoundPassword(PasswordBox d, string value) {
            d.SetValue(BoundPasswordProperty, value);
        }

        public static void SetHandleDropDown(DependencyObject obj, bool value) {
            obj.SetValue(HandleDropDownProperty, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PasswordBox box = d as PasswordBox;

            // Anything that is not a PasswordBox is ignored, and nothing happens while
            // BindPassword is false on that box, so a value set earlier leaves Password unchanged.
            if (box == null || !GetBindPassword(box)) {
                return;
            }

            // Detaching around the write keeps the Password assignment from raising
            // PasswordChanged into HandlePasswordChanged and writing the same value back;
            // re-attaching afterwards leaves one subscription.
            box.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            // When the change came from typing, the box already holds this text, so it is not
            // assigned again.
            if (!GetUpdatingPassword(box)) {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e) {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            PasswordBox box = dp as PasswordBox;

            if (box == null) {
                return;
            }

            // Comparing old and new values means false to true attaches the handler and true to
            // false detaches it.
            bool wasBound = (bool)(e.OldValue);
            bool needToBind = (bool)(e.NewValue);

            if (wasBound) {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind) {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e) {
            PasswordBox box = sender as PasswordBox;

            if (box != null)
            {
                // set a flag to indicate that we're updating the password
                try
                {
                    // PropertyChangedCallback runs synchronously inside SetBoundPassword, so the
                    // flag must be set first for OnBoundPasswordChanged to see it; the finally
                    // clears it even if the binding update throws.
                    SetUpdatingPassword(box, true);
                    // push the new password into the BoundPassword property
                    SetBoundPassword(box, box.Password);
                }
                finally
                {
                    SetUpdatingPassword(box, false);
                }

            }

        }

        private static bool GetUpdatingPassword(DependencyObject dp) {
            return (bool)dp.GetValue(UpdatingPasswordProperty);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value) {
            dp.SetValue(UpdatingPasswordProperty, value);
        }

        private static void CleanUp(object sender, RoutedEventArgs e) {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null) {
                comboBox.DropDownOpened -= OnDropDownOpened;
                comboBox.Unloaded -= CleanUp;
            }
        }

        private static void OnDropDownOpened(object sender, System.EventArgs eventArgs) {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox != null) {
                // Only an AuthenticatorParameter data context is notified; any other or null data
                // context makes the opening a no-op.
                AuthenticatorParameter option = comboBox.DataContext as AuthenticatorParameter;
                if (option != null) {
                    option.OnDropDownOpened();
                }
            }
        }

        private static void OnHandleDropDownChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            ComboBox comboBox = obj as ComboBox;
            // Subscribes only when the new value is true; both handlers stay until the ComboBox
            // raises Unloaded.
            if (comboBox != null && (bool)args.NewValue) {
                comboBox.DropDownOpened += OnDropDownOpened;
                comboBox.Unloaded += CleanUp;
            }
        }
    }
}
