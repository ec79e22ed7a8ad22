/*
 * Adds extension methods that animate the list box item containers of an items control in a
 * staggered sequence. WhooshIn rotates items from 90 degrees about their left edge back to flat,
 * and WhooshOut rotates them from flat to 90 degrees. Both scan the realized containers to find
 * the first and last items overlapping the control's height, then build one storyboard. Each item
 * gets a 400 ms quartic ease-out, starting 100 ms after the previous item. The item at
 * selectedIndex is skipped: the Selector overloads pass SelectedIndex, while the ItemsControl
 * overloads pass -1 so nothing is skipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Caldevan.Controls
{
    public static class ItemsControlWhooshAnimations
    {
        #region Selector

        public static void WhooshIn(this Selector control)
        {
            WhooshIn(control, control.SelectedIndex, null);
        }

        public static void WhooshIn(this Selector control, Action completedHandler)
        {
            WhooshIn(control, control.SelectedIndex, completedHandler);
        }

        #endregion

        #region ItemsControl

        public static void WhooshIn(this ItemsControl control)
        {
            WhooshIn(control, -1, null);
        }

        public static void WhooshIn(this ItemsControl control, Action completedHandler)
        {
            WhooshIn(control, -1, completedHandler);
        }

        /// <summary>
        /// Returns without any effect, and without calling completedHandler, when the control is
        /// null, not laid out (ActualHeight 0) or has no generator.
        /// </summary>
        public static void WhooshIn(this ItemsControl control, int selectedIndex, Action completedHandler)
        {
            if(control == null)
            {
                return;
            }

            if(control.ActualHeight <= 0)
            {
                return;
            }

            if(control.ItemContainerGenerator == null)
            {
                return;
            }

            int firstIndex = -1, lastIndex = -1;

            int count = control.Items.Count;

            var items = new System.Collections.Generic.List<ListBoxItem>();
            // Only realized ListBoxItem containers with a positive height are collected; every
            // other index is skipped.
            for(int i = 0; i <= count; i++)
            {
                var item = control.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;

                if(item == null)
                {
                    continue;
                }

                if(item.ActualHeight <= 0)
                {
                    continue;
                }

                // Items other than the selected one are turned edge-on (90 degrees about the left
                // edge) before the storyboard starts, so they stay hidden until their own
                // animation begins.
                if(i != selectedIndex)
                {
                    var p = new PlaneProjection
                    {
                        RotationY = 90,
                        CenterOfRotationX = 0,
                    };

                    item.Projection = p;
                }

                items.Add(item);

                System.Windows.Point pos;
                // firstIndex is the first item whose bottom reaches the control's top, and
                // lastIndex is the last item whose top is within the control's height. Example:
                // with a control height of 300 and 100-high items at Y values -150, -50, 50, 150,
                // 250 and 350, firstIndex is 1 (because -50 + 100 >= 0) and lastIndex is 4
                // (because 250 <= 300).
                if(item.TransformToVisual(control).TryTransform(new System.Windows.Point(), out pos))
                {
                    if(firstIndex < 0 && pos.Y + item.ActualHeight >= 0)
                    {
                        firstIndex = i;
                    }

                    if(pos.Y <= control.ActualHeight)
                    {
                        lastIndex = i;
                    }
                }
            }

            // Opacity is forced to 1 and input is blocked while the items rotate.
            control.Opacity = 1.0;
            control.IsHitTestVisible = false;

            // When no item overlaps the viewport, the projections are removed and input is
            // restored at once; completedHandler is not called on this path.
            if(firstIndex < 0 || lastIndex < 0)
            {
                foreach(var item in items)
                {
                    item.ClearValue(ListBoxItem.ProjectionProperty);
                }
                control.IsHitTestVisible = true;
                return;
            }

            int visibleCount = lastIndex - firstIndex + 1;

            var storyboard = new Storyboard();

            int delayIndex = 0;
            var easing = new QuarticEase { EasingMode = EasingMode.EaseOut };
            for(int i = 0; i <= visibleCount; i++)
            {
                int itemIndex = firstIndex + i;

                var item = control.ItemContainerGenerator.ContainerFromIndex(itemIndex) as ListBoxItem;
                if(item == null || itemIndex == selectedIndex)
                {
                    continue;
                }

                // delayIndex advances only for animated items, so a skipped selected item leaves
                // no gap. For example, the third animated item starts at 200 ms and ends at 600
                // ms.
                TimeSpan time = TimeSpan.FromMilliseconds(delayIndex * 100);
                delayIndex++;

                var rotationAnimation = new DoubleAnimation
                {
                    To = 0,
                    BeginTime = time,
                    Duration = TimeSpan.FromMilliseconds(400),
                    EasingFunction = easing
                };

                // The animation targets the projection assigned during the scan above.
                Storyboard.SetTarget(rotationAnimation, item.Projection);
                Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath("RotationY"));
                storyboard.Children.Add(rotationAnimation);
            }

            // When the storyboard completes, the projections are cleared from every collected
            // item, input is re-enabled, and then the caller's handler runs.
            EventHandler completed = (d, e) =>
            {
                foreach(var item in items)
                {
                    item.ClearValue(ListBoxItem.ProjectionProperty);
                }
                control.IsHitTestVisible = true;
                if(completedHandler != null)
                {
                    completedHandler();
                }
            };
            storyboard.Completed += completed;

            storyboard.Begin();
        }

        #endregion


        #region Selector

        public static void WhooshOut(this Selector control)
        {
            WhooshOut(control, control.SelectedIndex, null);
        }

        public static void WhooshOut(this Selector control, Action completedHandler)
        {
            WhooshOut(control, control.SelectedIndex, completedHandler);
        }

        #endregion

        #region ItemsControl

        public static void WhooshOut(this ItemsControl control)
        {
            WhooshOut(control, -1, null);
        }

        public static void WhooshOut(this ItemsControl control, Action completedHandler)
        {
            WhooshOut(control, -1, completedHandler);
        }

        /// <summary>
        /// Uses the same scan as WhooshIn, but assigns projections only inside the animation loop.
        /// </summary>
        public static void WhooshOut(this ItemsControl control, int selectedIndex, Action completedHandler)
        {
            if(control == null)
            {
                return;
            }

            if(control.ActualHeight <= 0)
            {
                return;
            }

            if(control.ItemContainerGenerator == null)
            {
                return;
            }

            int firstIndex = -1, lastIndex = -1;

            int count = control.Items.Count;

            var items = new System.Collections.Generic.List<ListBoxItem>();
            for(int i = 0; i <= count; i++)
            {
                var item = control.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;

                if(item == null)
                {
                    continue;
                }

                if(item.ActualHeight <= 0)
                {
                    continue;
                }

                items.Add(item);

                System.Windows.Point pos;
                if(item.TransformToVisual(control).TryTransform(new System.Windows.Point(), out pos))
                {
                    if(firstIndex < 0 && pos.Y + item.ActualHeight >= 0)
                    {
                        firstIndex = i;
                    }

                    if(pos.Y <= control.ActualHeight)
                    {
                        lastIndex = i;
                    }
                }
            }

            control.Opacity = 1.0;
            control.IsHitTestVisible = false;

            // With no visible item, the method returns without starting a storyboard or calling
            // completedHandler.
            if(firstIndex < 0 || lastIndex < 0)
            {
                return;
            }

            int visibleCount = lastIndex - firstIndex + 1;

            var storyboard = new Storyboard();

            int delayIndex = 0;
            var easing = new QuarticEase { EasingMode = EasingMode.EaseOut };
            for(int i = 0; i <= visibleCount; i++)
            {
                // Walks upward from lastIndex + 1 so the lower items start first. For example,
                // lastIndex 4 and visibleCount 4 give item indexes 5, 4, 3, 2 and 1.
                int itemIndex = lastIndex - i + 1;

                var item = control.ItemContainerGenerator.ContainerFromIndex(itemIndex) as ListBoxItem;
                if(item == null || itemIndex == selectedIndex)
                {
                    continue;
                }

                // Each animated item gets a new flat projection, which is then turned to 90
                // degrees.
                var p = new PlaneProjection
                {
                    RotationY = 0,
                    CenterOfRotationX = 0,
                };

                item.Projection = p;

                TimeSpan time = TimeSpan.FromMilliseconds(delayIndex * 100);
                delayIndex++;

                var rotationAnimation = new DoubleAnimation
                {
                    To = 90,
                    BeginTime = time,
                    Duration = TimeSpan.FromMilliseconds(400),
                    EasingFunction = easing
                };

                Storyboard.SetTarget(rotationAnimation, p);
                Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath("RotationY"));
                storyboard.Children.Add(rotationAnimation);
            }

            // On completion this only calls completedHandler; the projections remain at 90 degrees
            // on the items.
            EventHandler completed = (d, e) =>
            {
                if(completedHandler != null)
                {
                    completedHandler();
                }
            };
            storyboard.Completed += completed;

            storyboard.Begin();
        }

        #endregion
    }
}
