// Stand-in for Windows Phone's Silverlight runtime (System.Windows.Media, Data and Animation,
// Microsoft.Phone.Tasks). There is no renderer: a storyboard sets each animation's final value on
// its target, then raises Completed on the dispatcher; the browser task writes its address out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace System.Windows.Media
{
    public class Projection : DependencyObject
    {
    }

    public class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double CenterOfRotationX { get; set; }
    }

    public class GeneralTransform
    {
        private readonly double offsetY;

        internal GeneralTransform(double offsetY)
        {
            this.offsetY = offsetY;
        }

        public bool TryTransform(Point inPoint, out Point outPoint)
        {
            // Only the vertical offset is added here; in Silverlight, TryTransform maps the point
            // through the whole transform between the two elements, X included.
            outPoint = new Point(inPoint.X, inPoint.Y + this.offsetY);
            return true;
        }
    }

    public class LicenseAcquirer
    {
        public Uri LicenseServerUriOverride { get; set; }
        public string ChallengeCustomData { get; set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode
    {
        EaseOut,
        EaseIn,
        EaseInOut
    }

    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            return new KeyTime { TimeSpan = timeSpan };
        }
    }

    public abstract class EasingFunctionBase : DependencyObject
    {
        public EasingMode EasingMode { get; set; }
    }

    public class QuarticEase : EasingFunctionBase
    {
    }

    public abstract class Timeline : DependencyObject
    {
        public event EventHandler Completed;

        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }

        internal DependencyObject Target { get; set; }
        internal PropertyPath TargetProperty { get; set; }

        internal virtual object FinalValue
        {
            get { return null; }
        }

        internal void OnCompleted()
        {
            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
        public EasingFunctionBase EasingFunction { get; set; }

        internal override object FinalValue
        {
            get { return this.To; }
        }
    }

    public class DiscreteObjectKeyFrame
    {
        public KeyTime KeyTime { get; set; }
        public object Value { get; set; }
    }

    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public ObjectAnimationUsingKeyFrames()
        {
            this.KeyFrames = new List<DiscreteObjectKeyFrame>();
        }

        public List<DiscreteObjectKeyFrame> KeyFrames { get; private set; }

        internal override object FinalValue
        {
            get { return this.KeyFrames.Count > 0 ? this.KeyFrames[this.KeyFrames.Count - 1].Value : null; }
        }
    }

    public class Storyboard : Timeline
    {
        public Storyboard()
        {
            this.Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.Target = target;
        }

        public static void SetTargetProperty(Timeline timeline, PropertyPath path)
        {
            timeline.TargetProperty = path;
        }

        /// <summary>
        /// Each animation jumps to its final value, "(Opacity)" naming the target's Opacity.
        /// </summary>
        public void Begin()
        {
            foreach (var child in this.Children)
            {
                // Silverlight plays each animation over its Duration, after its BeginTime and
                // through its easing function. This stub ignores all three and looks the target up
                // as a plain CLR property named by the path.
                if (child.Target != null && child.TargetProperty != null && child.FinalValue != null)
                {
                    var property = child.Target.GetType().GetProperty(child.TargetProperty.Path.Trim('(', ')'));
                    property.SetValue(child.Target, child.FinalValue);
                }
            }

            this.Dispatcher.BeginInvoke(new Action(this.OnCompleted));
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            Console.WriteLine(this.URL);
        }
    }
}
