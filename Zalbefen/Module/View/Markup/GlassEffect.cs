/*
 * Supplies an attached Margin property that extends the desktop window manager's glass frame into
 * a window's client area by the given thickness. Setting it on a window applies the margins at
 * once if the window is loaded, or defers them to the window's Loaded event. Applying clears both
 * the WPF background and the HWND composition background to transparent so the glass shows
 * through, then passes the margins to dwmapi. If dwmapi cannot be loaded, the window's earlier
 * background is put back.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Runtime.InteropServices;

namespace Zalbefen.Module.View.Markup
{
    public static class GlassEffect
    {
        #region Dll Imports
        /// <summary>
        /// With PreserveSig false, a failing HRESULT becomes an exception and the native out value
        /// is returned as the bool result.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);
        #endregion

        public static readonly DependencyProperty MarginProperty = DependencyProperty.RegisterAttached("Margin", typeof(Thickness), typeof(GlassEffect), new UIPropertyMetadata(OnMarginChanged));

        public static Thickness GetMargin(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(MarginProperty);
        }

        public static void SetMargin(DependencyObject obj, Thickness value)
        {
            obj.SetValue(MarginProperty, value);
        }

        private static void OnMarginChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var win = obj as Window;
            // Setting the margin on anything other than a Window has no effect. Each change before
            // loading adds another Loaded handler, but each one removes itself; a loaded window
            // takes the new margins at once.
            if (win != null && win.IsLoaded)
                OnWindowLoaded(win, null);
            else if (win != null)
                win.Loaded += OnWindowLoaded;
        }

        private static void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var win = sender as Window;
            if (win != null)
            {
                // Unsubscribing first means a margin set before load is applied only once, on the
                // first Loaded event.
                win.Loaded -= OnWindowLoaded;

                // Kept so the background can be restored if the native library is missing.
                var oldBackgroundValue = win.Background;
                try
                {
                    if (DwmIsCompositionEnabled())
                    {
                        win.Background = Brushes.Transparent;

                        var mainWindowPtr = new WindowInteropHelper(win).Handle;
                        var mainWindowSrc = HwndSource.FromHwnd(mainWindowPtr);
                        // The HWND background must be transparent as well as the WPF one, or the
                        // extended frame is painted over.
                        mainWindowSrc.CompositionTarget.BackgroundColor = Color.FromArgb(0, 0, 0, 0);

                        var margins = GetMargin(win);
                        // Thickness values are doubles and the casts truncate, so a left margin of
                        // 10.7 becomes 10.
                        MARGINS m = new MARGINS()
                        {
                            cxLeftWidth = (int)margins.Left,
                            cxRightWidth = (int)margins.Right,
                            cyTopHeight = (int)margins.Top,
                            cyBottomHeight = (int)margins.Bottom
                        };

                        DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref m);
                    }
                }
                catch (DllNotFoundException)
                {
                    // Only a missing dwmapi library is handled here; the background returns to
                    // what it was before being made transparent.
                    win.Background = oldBackgroundValue;
                }
            }
        }

        /// <summary>
        /// Field order follows the native MARGINS layout: left, right, top and bottom widths.
        /// </summary>
        struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }
    }
}
