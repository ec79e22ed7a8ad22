/*
 * Extension methods that fade UI elements by animating Opacity and IsHitTestVisible together in a
 * new Storyboard. Fade-ins make a collapsed element visible and hit-testable; fade-outs turn hit
 * testing off at the start so a fading element stops taking input. Every overload ends in the
 * six-argument Fade, which builds, targets and starts the storyboard and, when given one, queues a
 * completion action on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Caldevan.Controls;

namespace Caldevan.Controls
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Default timings: fade-ins run 400 ms and fade-outs 200 ms.
        /// </summary>
        static readonly TimeSpan FadeInDuration = TimeSpan.FromMilliseconds(400);
        static readonly TimeSpan FadeOutDuration = TimeSpan.FromMilliseconds(200);

        public static void FadeIn(this UIElement element)
        {
            FadeIn(element, FadeInDuration);
        }

        public static void FadeIn(this UIElement element, TimeSpan duration)
        {
            // Collapsed elements are not rendered, so they are made visible before the opacity
            // animation starts; a null element passes through to Fade, which ignores it.
            if (element != null && element.Visibility == Visibility.Collapsed)
            {
                element.Visibility = Visibility.Visible;
            }

            Fade(element, duration, 1, true, null);
        }

        public static void FadeIn(this UIElement element, double opacity)
        {
            if (element != null && element.Visibility == Visibility.Collapsed)
            {
                element.Visibility = Visibility.Visible;
            }

            Fade(element, FadeInDuration, opacity, true, null);
        }

        public static void FadeOut(this UIElement element)
        {
            FadeOut(element, FadeOutDuration);
        }

        public static void FadeOut(this UIElement element, TimeSpan duration)
        {
            Fade(element, duration, 0, false, null);
        }

        public static void FadeOutAndCollapse(this UIElement element)
        {
            Action action = () =>
            {
                // Collapses only if opacity is still 0 when the storyboard completes, so an
                // element brought back up in the meantime stays visible.
                if (element != null && element.Opacity == 0)
                {
                    element.Visibility = Visibility.Collapsed;
                }
            };

            Fade(element, FadeOutDuration, 0, false, action);
        }

        public static void FadeOutAndCollapse(this UIElement element, TimeSpan duration)
        {
            Action action = () =>
            {
                if (element != null && element.Opacity == 0)
                {
                    element.Visibility = Visibility.Collapsed;
                }
            };

            Fade(element, duration, 0, false, action);
        }

        /// <summary>
        /// Unlike FadeIn with an opacity, this leaves the element hit-test invisible at the partial
        /// opacity, for example 0.5.
        /// </summary>
        public static void FadeOut(this UIElement element, double opacity)
        {
            Fade(element, FadeOutDuration, opacity, false, null);
        }

        public static void Fade(this UIElement element, TimeSpan duration, double opacity, bool isHitTestVisible, Action completedAction)
        {
            Fade(element, TimeSpan.Zero, duration, opacity, isHitTestVisible, completedAction);
        }
        
        public static void Fade(this UIElement element, TimeSpan beginTime, TimeSpan duration, double opacity, bool isHitTestVisible, Action completedAction)
        {
            if (element == null)
            {
                return;
            }

            // No From value, so the fade starts from the element's current opacity.
            var opacityAnimation = new DoubleAnimation { BeginTime = beginTime, Duration = duration, To = opacity };
            // The single keyframe at time zero sets hit testing as soon as the storyboard begins;
            // beginTime delays only the opacity animation.
            var hitTestVisibleAnimation = new ObjectAnimationUsingKeyFrames { KeyFrames = { new DiscreteObjectKeyFrame { KeyTime = KeyTime.FromTimeSpan(TimeSpan.Zero), Value = isHitTestVisible } } };
            
            var storyboard = new Storyboard();

            storyboard.Children.Add(opacityAnimation);
            storyboard.Children.Add(hitTestVisibleAnimation);
            
            if (completedAction != null)
            {
                storyboard.Completed += (d, e) =>
                {
                    // The action is queued on the dispatcher instead of running inside the
                    // Completed handler.
                    storyboard.Dispatcher.BeginInvoke(completedAction);
                };
            }

            Storyboard.SetTarget(opacityAnimation, element);
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath("(Opacity)"));

            Storyboard.SetTarget(hitTestVisibleAnimation, element);
            Storyboard.SetTargetProperty(hitTestVisibleAnimation, new PropertyPath("(IsHitTestVisible)"));

            storyboard.Begin();
        }
    }
}
