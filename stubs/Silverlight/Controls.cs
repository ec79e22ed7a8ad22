// Stand-in for Windows Phone's Silverlight runtime (System.Windows.Controls and Navigation): items
// that stack one under the other, selection, and a frame that reports where it navigated.
using System;
using System.Collections.ObjectModel;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class ListBoxItem : FrameworkElement
    {
    }

    public class ItemsControl : FrameworkElement
    {
        public ItemsControl()
        {
            this.Items = new Collection<object>();
            this.ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public Collection<object> Items { get; private set; }

        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        /// <summary>
        /// An item stands under the ones before it.
        /// </summary>
        internal double OffsetOf(UIElement element)
        {
            double offset = 0;
            foreach (var item in this.Items)
            {
                if (item == element)
                {
                    break;
                }

                var framework = item as FrameworkElement;
                offset += framework != null ? framework.ActualHeight : 0;
            }

            return offset;
        }
    }

    public class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// A ListBoxItem is its own container; an index out of range gives null.
        /// </summary>
        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < this.owner.Items.Count ? this.owner.Items[index] as ListBoxItem : null;
        }
    }

    public class ListBox : Primitives.Selector
    {
    }

    public class Frame : FrameworkElement
    {
        public event EventHandler<NavigationEventArgs> Navigated;

        public bool Navigate(Uri source)
        {
            if (this.Navigated != null)
            {
                this.Navigated(this, new NavigationEventArgs(source));
            }

            return true;
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        public Selector()
        {
            this.SelectedIndex = -1;
        }

        public int SelectedIndex { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            this.Uri = uri;
        }

        public Uri Uri { get; private set; }
    }
}
