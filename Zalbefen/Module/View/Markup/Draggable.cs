/*
 * Attached properties that let a user drag an element around inside its nearest Canvas ancestor.
 * Setting IsDraggable to true walks up the visual tree to find that Canvas's direct child, stores
 * it in the private Element property and hooks mouse handlers on the element. Mouse down records
 * the start point in static fields and captures the mouse. Mouse move rewrites the child's
 * Canvas.Left and Top from the pointer offset, clamped to the Canvas unless CanDragOutside is set,
 * and mouse up releases capture. A child with no Canvas position is centered and kept centered on
 * size changes until its first drag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zalbefen.Module.View.Markup
{
    public static class Draggable
    {
        #region Dependency Properties

        /// <summary>
        /// When false (the default), a drag keeps the moved element's box inside the Canvas; when
        /// true the pointer offset is applied unclamped.
        /// </summary>
        public static readonly DependencyProperty CanDragOutsideProperty = DependencyProperty.RegisterAttached("CanDragOutside", typeof(bool), typeof(Draggable), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.RegisterAttached("IsDraggable", typeof(bool), typeof(Draggable), new FrameworkPropertyMetadata(false, OnIsDraggableChanged));
        /// <summary>
        /// Acts only on a change to true, and the value stays true afterwards, so it has to be set
        /// back to false before another reset can fire.
        /// </summary>
        public static readonly DependencyProperty ResetProperty = DependencyProperty.RegisterAttached("Reset", typeof(bool), typeof(Draggable), new FrameworkPropertyMetadata(false, OnResetChanged));

        #endregion

        #region Attached Dependency Properties

        /// <summary>
        /// Set on the element carrying IsDraggable to point at the Canvas child that actually
        /// moves, and on the Canvas itself while that child is being auto-centered.
        /// </summary>
        private static readonly DependencyProperty ElementProperty = DependencyProperty.RegisterAttached("Element", typeof(UIElement), typeof(Draggable), new FrameworkPropertyMetadata());

        #endregion

        #region Fields

        /// <summary>
        /// Start state of the current drag, shared by every draggable element: the child's Left and
        /// Top at mouse down and the pointer position in Canvas coordinates.
        /// </summary>
        private static double originalHorizontal;
        private static Point originalPosition;
        private static double originalVertical;

        #endregion

        #region Methods

        public static bool GetCanDragOutside(DependencyObject obj)
        {
            return (bool)obj.GetValue(CanDragOutsideProperty);
        }

        public static bool GetIsDraggable(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDraggableProperty);
        }

        public static bool GetReset(DependencyObject obj)
        {
            return (bool)obj.GetValue(ResetProperty);
        }

        public static void SetCanDragOutside(DependencyObject obj, bool value)
        {
            obj.SetValue(CanDragOutsideProperty, value);
        }

        public static void SetIsDraggable(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDraggableProperty, value);
        }

        public static void SetReset(DependencyObject obj, bool value)
        {
            obj.SetValue(ResetProperty, value);
        }

        /// <summary>
        /// Centers by halving the spare space: a 200-wide parent and a 50-wide element give Left
        /// 75; an element larger than its parent gets a negative offset.
        /// </summary>
        private static void CenterElement(FrameworkElement parent, FrameworkElement element)
        {
            if (double.IsNaN(element.ActualHeight) || double.IsNaN(element.ActualWidth) || double.IsNaN(parent.ActualHeight) || double.IsNaN(parent.ActualWidth))
                return;

            Canvas.SetLeft(element, (parent.ActualWidth - element.ActualWidth) / 2);
            Canvas.SetTop(element, (parent.ActualHeight - element.ActualHeight) / 2);
        }

        static void DraggableMouseDown(object sender, MouseButtonEventArgs e)
        {
            var uie = sender as UIElement;
            if (uie == null)
                return;

            var element = uie.GetValue(ElementProperty) as FrameworkElement;
            if (element == null)
                return;

            var canvas = VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (canvas == null)
                return;

            // Unhooking the centering handlers here means that once the user drags, later size
            // changes no longer snap the child back to the center.
            element.SizeChanged -= ElementSizeChanged;
            canvas.SizeChanged -= ParentSizeChanged;

            originalPosition = Mouse.GetPosition(canvas);
            var originalLeft = Canvas.GetLeft(element);
            var originalTop = Canvas.GetTop(element);
            // An unset Canvas.Left or Top reads as NaN; treating it as 0 keeps the arithmetic in
            // mouse move finite.
            originalHorizontal = double.IsNaN(originalLeft) ? 0 : originalLeft;
            originalVertical = double.IsNaN(originalTop) ? 0 : originalTop;

            // Capture routes later move and up events to this element even off its bounds, and it
            // is what DraggableMouseMove checks before moving anything.
            Mouse.Capture(uie);
        }

        static void DraggableMouseMove(object sender, MouseEventArgs e)
        {
            // Only the element holding capture from its own mouse down moves; plain hovering over
            // a draggable does nothing.
            if (Mouse.Captured == sender)
            {
                var dependencyObject = sender as DependencyObject;
                if (dependencyObject == null)
                    return;

                var element = dependencyObject.GetValue(ElementProperty) as FrameworkElement;
                if (element == null)
                    return;

                var parent = VisualTreeHelper.GetParent(element) as FrameworkElement;
                if (parent == null)
                    return;
                
                var mousePos = Mouse.GetPosition(parent);
                var origDx = mousePos.X - originalPosition.X;
                var origDy = mousePos.Y - originalPosition.Y;

                // New offset is start offset plus pointer travel: starting at Left 40 with the
                // press at X 100, a pointer at X 130 gives dx 70.
                var dx = originalHorizontal + origDx;
                var dy = originalVertical + origDy;

                if (!GetCanDragOutside(dependencyObject))
                {
                    // With dx 70, a 50-wide element and a 100-wide Canvas, Right is 120, so dx
                    // becomes 100 - 50 = 50; Math.Max pins an element wider than the Canvas at 0.
                    var rect = new Rect(new Point(dx, dy), element.RenderSize);
                    if (rect.Left < 0)
                    {
                        dx = 0;
                    }
                    else if (rect.Right > parent.ActualWidth)
                    {
                        dx = Math.Max(parent.ActualWidth - rect.Width, 0);
                    }

                    if (rect.Top < 0)
                    {
                        dy = 0;
                    }
                    else if (rect.Bottom > parent.ActualHeight)
                    {
                        dy = Math.Max(parent.ActualHeight - rect.Height, 0);
                    }
                }

                Canvas.SetLeft(element, dx);
                Canvas.SetTop(element, dy);
            }
        }

        static void DraggableMouseUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
        }

        static void ElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            var canvas = element == null ? null : VisualTreeHelper.GetParent(element) as FrameworkElement;
            if (canvas == null)
                return;

            CenterElement(canvas, element);
        }

        private static void OnIsDraggableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uie = d as UIElement;
            if (uie == null)
                return;

            if ((bool)e.NewValue)
            {
                // Because continue jumps to the while test, the loop climbs until a Canvas is the
                // parent, leaving child as its direct child; with no Canvas ancestor in the visual
                // tree yet, it ends with nothing hooked.
                DependencyObject parent = d;
                do
                {
                    var child = parent;
                    parent = VisualTreeHelper.GetParent(parent);
                    if (!(parent is Canvas))
                        continue;

                    var element = child as FrameworkElement;
                    if (element == null)
                        break;

                    uie.SetValue(ElementProperty, element);
                    uie.MouseDown += DraggableMouseDown;
                    uie.MouseMove += DraggableMouseMove;
                    uie.MouseUp += DraggableMouseUp;

                    // Auto-centering is set up only when none of the four Canvas coordinates is
                    // set; any explicit position leaves the child where it is.
                    if (double.IsNaN(Canvas.GetLeft(element)) && double.IsNaN(Canvas.GetRight(element)) && double.IsNaN(Canvas.GetTop(element)) && double.IsNaN(Canvas.GetBottom(element)))
                    {
                        var canvas = (FrameworkElement)parent;
                        canvas.SetValue(ElementProperty, element);
                        canvas.SizeChanged += ParentSizeChanged;
                        element.SizeChanged += ElementSizeChanged;
                        CenterElement(canvas, element);
                        break;
                    }

                    break;
                } while (parent != null);
            }
            else
            {
                // Detaching removes both the centering hooks on the child and its Canvas and the
                // mouse hooks, so toggling the property leaves no handlers behind.
                var element = uie.GetValue(ElementProperty) as FrameworkElement;
                if (element != null)
                {
                    element.SizeChanged -= ElementSizeChanged;
                    var parent = VisualTreeHelper.GetParent(element) as FrameworkElement;
                    if (parent != null)
                    {
                        parent.SizeChanged -= ParentSizeChanged;
                        parent.ClearValue(ElementProperty);
                    }
                }

                uie.ClearValue(ElementProperty);
                uie.MouseDown -= DraggableMouseDown;
                uie.MouseMove -= DraggableMouseMove;
                uie.MouseUp -= DraggableMouseUp;
            }
        }

        private static void OnResetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                var uie = d as UIElement;
                if (uie != null)
                {
                    // Clears Left and Top on d itself, then toggles IsDraggable off and on so the
                    // attach path runs again and re-centers the child if no other coordinate is
                    // set.
                    Canvas.SetLeft(uie, double.NaN);
                    Canvas.SetTop(uie, double.NaN);
                }

                SetIsDraggable(d, false);
                SetIsDraggable(d, true);
            }
        }

        /// <summary>
        /// The Element value on the Canvas exists only while centering is hooked, so a missing
        /// value means there is nothing to re-center.
        /// </summary>
        static void ParentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var parent = sender as FrameworkElement;
            var element = parent == null ? null : parent.GetValue(ElementProperty) as FrameworkElement;
            if (element == null)
                return;
            
            CenterElement(parent, element);
        }

        #endregion
    }
}
