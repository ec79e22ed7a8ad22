// Stand-in for Windows Phone's Silverlight runtime (System.Windows): dependency properties, the
// application, elements and their plain values. There is no layout but a settable Height.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            this.DefaultValue = defaultValue;
            this.PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        private DependencyProperty()
        {
        }

        internal object DefaultValue { get; private set; }
        internal PropertyChangedCallback Callback { get; private set; }

        /// <summary>
        /// Null metadata gives the default of the property type and no callback.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty
            {
                DefaultValue = typeMetadata != null ? typeMetadata.DefaultValue : (propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null),
                Callback = typeMetadata != null ? typeMetadata.PropertyChangedCallback : null
            };
        }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            this.Property = property;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public DependencyProperty Property { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class RoutedPropertyChangedEventArgs<T> : EventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// The process has one UI thread; every object belongs to it.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }

        public object GetValue(DependencyProperty dp)
        {
            // Silverlight throws when a dependency property is read or written from a thread other
            // than the object's own; this stub locks and allows every thread.
            lock (this.values)
            {
                object value;
                return this.values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
            }
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // Silverlight rejects a value that does not match the registered property type, while
            // this stub stores any value.
            this.Change(dp, value, true);
        }

        public void ClearValue(DependencyProperty dp)
        {
            this.Change(dp, dp.DefaultValue, false);
        }

        /// <summary>
        /// The change callback runs only when the value really changes.
        /// </summary>
        private void Change(DependencyProperty dp, object value, bool set)
        {
            object old = this.GetValue(dp);
            lock (this.values)
            {
                if (set)
                {
                    this.values[dp] = value;
                }
                else
                {
                    this.values.Remove(dp);
                }
            }

            if (!object.Equals(old, value) && dp.Callback != null)
            {
                dp.Callback(this, new DependencyPropertyChangedEventArgs(dp, old, value));
            }
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
            : this()
        {
            this.TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }

        public static implicit operator Duration(TimeSpan timeSpan)
        {
            return new Duration(timeSpan);
        }
    }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty =
            DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0, null));

        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), null);

        public static readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true, null));

        public static readonly DependencyProperty ProjectionProperty =
            DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Projection Projection
        {
            get { return (Projection)GetValue(ProjectionProperty); }
            set { SetValue(ProjectionProperty, value); }
        }

        /// <summary>
        /// The only placement known is that of an item inside an ItemsControl.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var control = visual as ItemsControl;
            // Any visual other than an ItemsControl gives offset zero, whereas Silverlight takes
            // the real positions from layout.
            return new GeneralTransform(control != null ? control.OffsetOf(this) : 0);
        }
    }

    public class FrameworkElement : UIElement
    {
        public double Height { get; set; }

        public double ActualHeight
        {
            // In Silverlight, ActualHeight comes from layout and Height defaults to NaN; here
            // ActualHeight only echoes Height, which defaults to zero.
            get { return this.Height; }
        }
    }
}
