using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Zalbefen.Module.View.Controls
{
    /// <summary>
    /// Busy indicator laid over an element while its asynchronous binding is pending: a ring of
    /// dots in the given colour that turns continuously.
    /// </summary>
    public sealed class SpinnerAdorner : Adorner
    {
        private const int DotCount = 8;
        private readonly Brush[] brushes = new Brush[DotCount];
        private readonly RotateTransform rotation = new RotateTransform();

        public SpinnerAdorner(UIElement adornedElement, Color color)
            : base(adornedElement)
        {
            IsHitTestVisible = false;

            // Each dot fades a little more, so the ring shows which way it turns.
            for (int i = 0; i < DotCount; i++)
                brushes[i] = new SolidColorBrush(Color.FromArgb((byte)(255 - i * 255 / DotCount), color.R, color.G, color.B));

            rotation.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever });
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = AdornedElement.RenderSize;
            var center = new Point(size.Width / 2, size.Height / 2);
            var radius = Math.Min(16, Math.Min(size.Width, size.Height) / 2);

            rotation.CenterX = center.X;
            rotation.CenterY = center.Y;
            drawingContext.PushTransform(rotation);
            for (int i = 0; i < DotCount; i++)
            {
                var angle = -2 * Math.PI * i / DotCount;
                drawingContext.DrawEllipse(brushes[i], null, new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle)), radius / 5, radius / 5);
            }

            drawingContext.Pop();
        }
    }
}
