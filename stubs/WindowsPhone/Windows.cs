// Stands in for the Windows Phone 7.1 (Silverlight) runtime: the System.Windows types that galdeRel uses.
// No rendering, layout, styles or themes; the phone's UI loop is WindowsPhone.Phone.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;
using WindowsPhone;

namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs { }

    public enum MessageBoxButton { OK }

    public enum MessageBoxResult { OK }

    public static class MessageBox
    {
        /// <summary>The phone writes the box to its screen and the user answers OK.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The box does not wait for the user here, and OK is the only button that exists.
            Phone.Out.WriteLine($"** message box [{caption}]: {messageBoxText}  <OK>");
            return MessageBoxResult.OK;
        }
    }

    /// <summary>
    /// Silverlight's arguments also carry the ExceptionObject; this stub's have only Handled.
    /// </summary>
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class DependencyObject
    {
        /// <summary>The XAML name scope the object was loaded in.</summary>
        internal Dictionary<string, object> Scope;

        public Dispatcher Dispatcher => Dispatcher.Main;
    }

    public class UIElement : DependencyObject
    {
        internal UIElement Parent;

        public double Opacity { get; set; } = 1;

        public event EventHandler<GestureEventArgs> Tap;

        internal virtual IEnumerable<UIElement> VisualChildren => Enumerable.Empty<UIElement>();

        /// <summary>Tap bubbles from this element through its parents.</summary>
        internal void RaiseTap(GestureEventArgs e)
        {
            // There is no Handled flag here, so every ancestor's Tap handler runs, where
            // Silverlight lets a handler stop the bubbling.
            for (var element = this; element != null; element = element.Parent)
                element.Tap?.Invoke(element, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        internal readonly List<Binding> Bindings = new List<Binding>();

        public string Name { get; set; }

        public double Height { get; set; } = double.NaN;

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public event RoutedEventHandler Loaded;

        /// <summary>Inherited from the parent unless set here; setting it updates the bindings below.</summary>
        public object DataContext
        {
            get => dataContext ?? (Parent as FrameworkElement)?.DataContext;
            set { dataContext = value; Refresh(); }
        }

        public object FindName(string name) => Scope != null && Scope.TryGetValue(name, out var found) ? found : null;

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());

        internal void Refresh()
        {
            foreach (var binding in Bindings)
                binding.Update(DataContext);
            foreach (var child in VisualChildren.OfType<FrameworkElement>())
                child.Refresh();
        }
    }

    /// <summary>{Binding Path}: the target property follows the source's property.</summary>
    internal class Binding
    {
        private readonly object target;
        private readonly PropertyInfo property;
        private readonly string path;
        private object source;

        internal Binding(object target, PropertyInfo property, string path)
        {
            this.target = target;
            this.property = property;
            this.path = path;
        }

        internal void Update(object dataContext)
        {
            if (!ReferenceEquals(dataContext, source))
            {
                if (source is INotifyPropertyChanged old)
                    old.PropertyChanged -= Changed;
                source = dataContext;
                if (source is INotifyPropertyChanged now)
                    now.PropertyChanged += Changed;
            }
            var value = source?.GetType().GetProperty(path)?.GetValue(source);
            // Only string targets get a conversion; any other type mismatch throws here, where
            // Silverlight bindings fail silently. Bindings here are one-way only.
            property.SetValue(target, property.PropertyType == typeof(string) ? value?.ToString() : value);
        }

        private void Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == path)
                Update(sender);
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Fills the component from the XAML embedded in the app assembly.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var root = Xaml.Read(resourceLocator);
            Xaml.Fill(component, root, component, new Dictionary<string, object>(), new List<object>());
            (component as FrameworkElement)?.Refresh();
        }

        /// <summary>Returns whether a handler marked the exception handled.</summary>
        internal bool RaiseUnhandledException()
        {
            var args = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    /// <summary>Kept unparsed; each LoadContent makes a fresh copy with its own name scope.</summary>
    public class DataTemplate : DependencyObject
    {
        internal XElement Xml;
        internal object Component;

        public DependencyObject LoadContent()
        {
            var content = (DependencyObject)Xaml.Build(Xml, Component, new Dictionary<string, object>(), new List<object>());
            (content as FrameworkElement)?.Refresh();
            return content;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }
}

namespace System.Windows.Threading
{
    /// <summary>The phone's single UI loop: queued actions and timers run when the phone pumps it.</summary>
    public class Dispatcher
    {
        internal static Dispatcher Main = new Dispatcher();
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        public void BeginInvoke(Action a) => queue.Enqueue(a);

        internal void Pump()
        {
            while (queue.Count > 0)
                queue.Dequeue()();
            foreach (var timer in Timers.Where(t => t.Due <= Clock.Elapsed).ToList())
                timer.Fire();
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Due = Dispatcher.Clock.Elapsed + Interval;
            // Starting a running timer adds it a second time here, so it ticks twice when due;
            // Silverlight just restarts it.
            Dispatcher.Main.Timers.Add(this);
        }

        public void Stop() => Dispatcher.Main.Timers.Remove(this);

        internal void Fire()
        {
            Due = Dispatcher.Clock.Elapsed + Interval;
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
