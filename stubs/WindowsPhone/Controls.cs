// Stands in for the Windows Phone 7.1 (Silverlight) runtime: the controls, shapes, animation and
// Pivot types that galdeRel's XAML and code use. No rendering: the phone prints them as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();

        internal override IEnumerable<UIElement> VisualChildren => Children;
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Control : FrameworkElement { }

    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get => content;
            set
            {
                content = value;
                if (value is UIElement element)
                    element.Parent = this;
            }
        }

        internal override IEnumerable<UIElement> VisualChildren => Content is UIElement element ? new[] { element } : Enumerable.Empty<UIElement>();
    }

    public class ScrollViewer : ContentControl { }

    public class ListBoxItem : ContentControl { }

    public class Button : ContentControl, IClickable
    {
        public event RoutedEventHandler Click;

        void IClickable.Press() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class Page : ContentControl
    {
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    public class ItemCollection : ObservableCollection<object> { }

    public class ItemContainerGenerator
    {
        internal readonly List<UIElement> Containers = new List<UIElement>();

        public DependencyObject ContainerFromIndex(int index) => index < Containers.Count ? Containers[index] : null;
    }

    /// <summary>Items follow ItemsSource, and each item has one container.</summary>
    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;

        public ItemsControl()
        {
            Items.CollectionChanged += (sender, e) => OnItemsChanged(e);
        }

        public ItemCollection Items { get; } = new ItemCollection();

        public ItemContainerGenerator ItemContainerGenerator { get; } = new ItemContainerGenerator();

        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now)
                    now.CollectionChanged += SourceChanged;
                SourceChanged(value, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        internal override IEnumerable<UIElement> VisualChildren => ItemContainerGenerator.Containers;

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                Items.Insert(e.NewStartingIndex, e.NewItems[0]);
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                Items.RemoveAt(e.OldStartingIndex);
            else
            {
                Items.Clear();
                foreach (var item in itemsSource ?? Enumerable.Empty<object>())
                    Items.Add(item);
            }
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            var containers = ItemContainerGenerator.Containers;
            if (e.Action == NotifyCollectionChangedAction.Add)
                containers.Insert(e.NewStartingIndex, Container(e.NewItems[0]));
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                containers.RemoveAt(e.OldStartingIndex);
            else
            {
                containers.Clear();
                containers.AddRange(Items.Select(Container));
            }
        }

        /// <summary>An element is its own container.</summary>
        internal virtual UIElement Container(object item)
        {
            var element = (UIElement)item;
            element.Parent = this;
            return element;
        }
    }

    public class ListBox : ItemsControl
    {
        /// <summary>
        /// Setting SelectedItem raises no SelectionChanged event and keeps no SelectedIndex, unlike
        /// Silverlight's ListBox.
        /// </summary>
        public object SelectedItem { get; set; }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (!Items.Contains(SelectedItem))
                SelectedItem = null;
        }

        internal override UIElement Container(object item)
        {
            // Every item gets a new ListBoxItem, even one that already is a ListBoxItem, which
            // Silverlight would use as its own container.
            var container = new ListBoxItem { Content = ItemTemplate?.LoadContent() ?? item };
            container.Parent = this;
            container.DataContext = item;
            return container;
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Media
{
    public static class VisualTreeHelper
    {
        /// <summary>
        /// The tree here holds only content, panel children and item containers, without the
        /// template parts that Silverlight's visual tree puts between them, so child counts and
        /// indexes differ from the phone's.
        /// </summary>
        public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.VisualChildren.Count() ?? 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) => ((UIElement)reference).VisualChildren.ElementAt(childIndex);
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        internal string TargetName;
        internal string TargetProperty;
    }

    public class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    /// <summary>Begin sets each animation's target, found by name in its name scope, to its To value.</summary>
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTargetName(Timeline element, string name) => element.TargetName = name;

        public static void SetTargetProperty(Timeline element, string path) => element.TargetProperty = path;

        public void Begin()
        {
            // Each target jumps to its To value at once, with no duration, easing or Completed
            // event, and animations other than DoubleAnimation are skipped.
            foreach (var animation in Children.OfType<DoubleAnimation>().Where(a => a.To.HasValue))
            {
                var target = animation.Scope[animation.TargetName];
                target.GetType().GetProperty(animation.TargetProperty).SetValue(target, animation.To.Value);
            }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public ApplicationBar ApplicationBar { get; set; }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        /// <summary>The frame the phone navigates: the app's last one.</summary>
        internal static PhoneApplicationFrame Current;

        public PhoneApplicationFrame()
        {
            Current = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;

        /// <summary>
        /// NavigationFailed is never raised in this stub.
        /// </summary>
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        internal void Navigate(Page page)
        {
            Content = page;
            var e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
            page.RaiseLoaded();
        }
    }

    public class Pivot : ItemsControl
    {
        private object selectedItem;

        public string Title { get; set; }

        /// <summary>The first item until another is swiped to.</summary>
        public object SelectedItem
        {
            get => selectedItem ?? Items.FirstOrDefault();
            set => selectedItem = value;
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}
