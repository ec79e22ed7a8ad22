/*
 * Extension methods that animate the realized ListBoxItem rows of an ItemsControl in a staggered
 * flip. RotateIn turns each row from edge-on to flat, and RotateOut turns rows away from the
 * bottom upward, fading a kept selected row last. Both methods first scan the generated
 * containers. The scan collects the rows that have height and finds the first and last rows
 * overlapping the control's viewport. They then build one Storyboard, block hit testing, and on
 * Completed clear the per-row values they set before calling the optional callback. RotateOut's
 * completion leaves the whole control at opacity 0, and RotateIn sets it back to 1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Caldevan.Controls
{
    public static class ItemsControlRotateAnimations
    {

        #region Methods (7) 

        /// <summary>
        /// Same as the two-argument overload, with no completion callback.
        /// </summary>
        public static void RotateIn(this ItemsControl control)
        {
            RotateIn(control, null);
        }
        public static void RotateIn(this ItemsControl control, Action completedHandler)
        {
            // Without a control, a laid-out height or a generator, nothing is animated and no
            // callback runs.
            if (control == null)
                return;

            if (control.ActualHeight <= 0)
                return;

            var itemContainerGenerator = control.ItemContainerGenerator;

            if (itemContainerGenerator == null)
                return;

            // Both bounds stay -1 until a row with a resolvable position is found.
            int firstVisibleIndex = -1;
            int lastVisibleIndex = -1;
            int count = control.Items.Count;

            List<ListBoxItem> items = new List<ListBoxItem>();

            for (int index = 0; index <= count; index++)
            {
                // ContainerFromIndex returns null for items that have no generated container, such
                // as virtualized rows. The cast also drops containers that are not ListBoxItem, so
                // both are skipped.
                var item = itemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                
                if (item != null && item.ActualHeight > 0)
                {
                    // Every collected row starts edge-on at 90 degrees, including rows outside the
                    // visible range. These are not animated but are flattened again when the
                    // storyboard completes.
                    var projection = new PlaneProjection
                    {
                        RotationX = 90,
                    };
                    item.Projection = projection;
                    items.Add(item);

                    Point point;
                    // The transformed origin is the row's top edge in control coordinates. For
                    // example, with a control 300 high and rows 60 high, a row whose top is at -30
                    // still shows 30 pixels and becomes the first visible row. A row at 270 is the
                    // last, and one at 330 is excluded.
                    if (item.TransformToVisual(control).TryTransform(new Point(), out point))
                    {
                        if (firstVisibleIndex < 0
                            && point.Y + item.ActualHeight >= 0)
                            firstVisibleIndex = index;

                        if (point.Y <= control.ActualHeight)
                            lastVisibleIndex = index;
                    }
                }
            }
            // Opacity is set back to 1 because a previous RotateOut leaves the control fully
            // transparent.
            control.Opacity = 1.0d;
            // Input stays blocked until the storyboard's Completed handler restores it, or, with
            // no visible row to animate, until the rows are flattened again here.
            control.IsHitTestVisible = false;
            if (firstVisibleIndex < 0 || lastVisibleIndex < 0)
            {
                foreach (var item in items)
                    item.ClearValue(UIElement.ProjectionProperty);
                control.IsHitTestVisible = true;
                return;
            }
            int visibleCount = lastVisibleIndex - firstVisibleIndex + 1;
            var storyboard = new Storyboard();
            
            // One easing instance is shared by all animations in the storyboard.
            var easeIn = new QuarticEase { EasingMode = EasingMode.EaseIn };
            for (int n = 0; n <= visibleCount; n++)
            {
                int index = firstVisibleIndex + n;
                var item = itemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (item != null)
                {
                    // The stagger is 100 ms per step after the first visible row. With a 400 ms
                    // duration, step 3 starts at 300 ms and ends at 700 ms.
                    TimeSpan beginTime = TimeSpan.FromMilliseconds(n * 100d);

                    var animation = new DoubleAnimation
                    {
                        To = 0,
                        BeginTime = beginTime,
                        Duration = TimeSpan.FromMilliseconds(400),
                        EasingFunction = easeIn,
                    };

                    // The target is the PlaneProjection assigned during the scan, so only rows
                    // that received one can rotate.
                    Storyboard.SetTarget(animation, item.Projection);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("RotationX"));

                    storyboard.Children.Add(animation);

                }
            }

            // The handler flattens every collected row, re-enables input, and then invokes the
            // caller's callback. The callback therefore sees the control interactive again.
            EventHandler completedEvent = (d, e) =>
            {
                foreach (var item in items)
                {
                    item.ClearValue(UIElement.ProjectionProperty);
                }
                control.IsHitTestVisible = true;
                if (completedHandler != null)
                    completedHandler();
            };
            

            storyboard.Completed += completedEvent;
            storyboard.Begin();
        }

        /// <summary>
        /// RotateOut Animation durchführen (currentIndex wird beibehalten)
        /// </summary>
        /// <param name="control"></param>
        public static void RotateOut(this Selector control)
        {
            // Passing SelectedIndex makes the selected row fade in place instead of rotating away.
            RotateOut(control, control.SelectedIndex, null);
        }

        public static void RotateOut(this Selector control, Action completedHandler)
        {
            RotateOut(control, control.SelectedIndex, completedHandler);
        }

        /// <summary>
        /// RotateOut Animation durchführen (einfache Animation ohne currentIndex)
        /// </summary>
        /// <param name="control"></param>
        public static void RotateOut(this ItemsControl control)
        {
            // An index of -1 matches no row, so every visible row rotates.
            RotateOut(control, -1, null);
        }

        public static void RotateOut(this ItemsControl control, Action completedHandler)
        {
            RotateOut(control, -1, completedHandler);
        }

        /// <summary>
        /// RotateOut Animation durchführen (currentIndex wird beibehalten)
        /// </summary>
        /// <param name="control"></param>
        private static void RotateOut(this ItemsControl control, int selectedIndex, Action completedHandler)
        {
            // The guards match RotateIn: without a height or a generator, nothing happens and the
            // callback is not invoked.
            if (control == null)
                return;

            if (control.ActualHeight <= 0)
                return;

            var itemContainerGenerator = control.ItemContainerGenerator;

            if (itemContainerGenerator == null)
                return;

            int firstVisibleIndex = -1;
            int lastVisibleIndex = -1;
            int count = control.Items.Count;

            List<ListBoxItem> items = new List<ListBoxItem>();

            for (int index = 0; index <= count; index++)
            {
                var item = itemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (item != null && item.ActualHeight > 0)
                {
                    items.Add(item);

                    Point point;
                    if (item.TransformToVisual(control).TryTransform(new Point(), out point))
                    {
                        if (firstVisibleIndex < 0
                            && point.Y + item.ActualHeight >= 0)
                            firstVisibleIndex = index;

                        if (point.Y <= control.ActualHeight)
                            lastVisibleIndex = index;
                    }
                }
            }
            control.Opacity = 1.0d;
            control.IsHitTestVisible = false;
            // With no visible row, the method returns before any storyboard exists, so
            // completedHandler is never called. Hit testing also remains off.
            if (firstVisibleIndex < 0 || lastVisibleIndex < 0)
                return;
            int visibleCount = lastVisibleIndex - firstVisibleIndex + 1;
            var storyboard = new Storyboard();
            
            // The stagger counter advances only for rotating rows, so the selected row does not
            // consume a delay slot.
            int delayIndex = 0;

            var easeOut = new QuarticEase { EasingMode = EasingMode.EaseOut };

            for (int n = 0; n <= visibleCount; n++)
            {
                // The loop walks upward from one past the last visible row to the first. With
                // first 2 and last 7, visibleCount is 6, and n from 0 to 6 yields indexes 8 down
                // to 2.
                int index = lastVisibleIndex - n + 1;
                var item = itemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (item != null)
                {
                    if (index == selectedIndex)
                    {
                        // The selected row waits until the rotations have finished. With
                        // visibleCount 6, its fade starts at 1100 ms and ends at 1500 ms.
                        TimeSpan beginTime = TimeSpan.FromMilliseconds(visibleCount * 100d + 500d);

                        var opacityAnimation = new DoubleAnimation
                        {
                            To = 0,
                            BeginTime = beginTime,
                            Duration = TimeSpan.FromMilliseconds(400),
                            EasingFunction = easeOut,
                        };

                        Storyboard.SetTarget(opacityAnimation, item);
                        Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("Opacity"));

                        storyboard.Children.Add(opacityAnimation);
                    }
                    else
                    {
                        // Each rotating row gets a new projection pivoting on its left edge. Its
                        // RotationX is then animated from 0 to 90, leaving the row edge-on.
                        var projection = new PlaneProjection
                        {
                            RotationY = 0,
                            CenterOfRotationX = 0,
                        };
                        item.Projection = projection;
                        TimeSpan beginTime = TimeSpan.FromMilliseconds(delayIndex * 100d);

                        delayIndex++;

                        var animation = new DoubleAnimation
                        {
                            To = 90,
                            BeginTime = beginTime,
                            Duration = TimeSpan.FromMilliseconds(400),
                            EasingFunction = easeOut,
                        };

                        Storyboard.SetTarget(animation, projection);
                        Storyboard.SetTargetProperty(animation, new PropertyPath("RotationX"));

                        storyboard.Children.Add(animation);
                    }
                }
            }
            
            EventHandler completedEvent = (d, e) =>
            {
                // The whole control is hidden first, so clearing the rows' opacity and projection
                // restores their normal appearance without showing them again.
                control.Opacity = 0;
                foreach (var item in items)
                {
                    item.ClearValue(UIElement.OpacityProperty);
                    item.ClearValue(UIElement.ProjectionProperty);
                }
                if (completedHandler != null)
                    completedHandler();
            };
            storyboard.Completed += completedEvent;
            storyboard.Begin();
        }

        #endregion Methods 
    }
}
