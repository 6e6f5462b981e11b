/*
 * A Border whose background is one reused solid brush coloured from Foreground, with
 * ForegroundTransparency as its opacity. The colour is recomputed in the ForegroundTransparency
 * callback, which reads the current Foreground.
 */
using Zalbefen.Module.View.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zalbefen.Module.View.Controls {
    public sealed class SpinnerBar : Border {
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Color), typeof(SpinnerBar), new UIPropertyMetadata(Colors.Black));
        /// <summary>
        /// Defaults to 1.0, fully opaque; the value is the alpha fraction of the background colour.
        /// </summary>
        public static readonly DependencyProperty ForegroundTransparencyProperty = DependencyProperty.Register("ForegroundTransparency", typeof(double), typeof(SpinnerBar), new UIPropertyMetadata(1.0, ForegroundTransparencyChanged));

        private readonly SolidColorBrush backgroundBrush = new SolidColorBrush();

        public Color Foreground {
            get { return (Color)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        public double ForegroundTransparency {
            get { return (double)GetValue(ForegroundTransparencyProperty); }
            set { SetValue(ForegroundTransparencyProperty, value); }
        }

        private static void ForegroundTransparencyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            SpinnerBar spinnerBar = (SpinnerBar)sender;
            // Alpha is 255 times the value, rounded by Convert.ToByte: 0.5 gives 127.5, which
            // rounds to even 128; a value below 0 or above 1 falls outside a byte and throws
            // OverflowException.
            spinnerBar.backgroundBrush.Color = Color.FromArgb(System.Convert.ToByte(255 * (double)e.NewValue), spinnerBar.Foreground.R, spinnerBar.Foreground.G, spinnerBar.Foreground.B);
            spinnerBar.Background = spinnerBar.backgroundBrush;
        }
    }
}
