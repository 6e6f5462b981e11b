/*
 * Attached property that turns an ImageSource set on a MenuItem into that item's Icon, wrapped in
 * a new Image that uses high-quality bitmap scaling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zalbefen.Windows
{
    public static class IconSource
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(ImageSource), typeof(IconSource), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnSourceChanged)));

        /// <summary>
        /// Only MenuItem targets react. On any other object the value is stored but has no visible
        /// effect.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var menuItem = d as MenuItem;
            if (menuItem != null)
            {
                var image = e.NewValue as ImageSource;
                // A null or non-image new value leaves img null, so the assignment below clears
                // the menu item's icon.
                var img = image != null ? new Image { Source = image } : null;

                if (img != null)
                {
                    RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
                }

                menuItem.Icon = img;
            }
        }

        public static ImageSource GetSource(DependencyObject d)
        {
            return (ImageSource)d.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject d, ImageSource value)
        {
            d.SetValue(SourceProperty, value);
        }
    }
}
