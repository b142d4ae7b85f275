// Stand-in of Silverlight for Windows Phone's System.Windows core: dependency properties, the element
// tree with its DataContext, the application, the UI thread's dispatcher, bindings' public types,
// message boxes, and the namespaces that the code only imports. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public class PropertyMetadata
    {
        internal readonly object DefaultValue;
        internal readonly PropertyChangedCallback Callback;

        public PropertyMetadata(object defaultValue) : this(defaultValue, null) { }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            Callback = propertyChangedCallback;
        }
    }

    public class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }

    public class DependencyProperty
    {
        internal string Name;
        internal PropertyMetadata Metadata;

        /// <summary>
        /// The property type and owner type are ignored, so SetValue accepts a value of any type.
        /// Silverlight rejects a value whose type does not match the registered one.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { Name = name, Metadata = typeMetadata ?? new PropertyMetadata(null) };
        }
    }

    /// <summary>
    /// Values are kept by property name, for registered properties and the stand-in's own alike, so
    /// that bindings can follow both.
    /// </summary>
    public class DependencyObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal event Action<string> ValueChanged;

        /// <summary>
        /// Every object shares the one UI dispatcher, and reading this before Deployment.Current is
        /// set throws a NullReferenceException. On the phone, Deployment.Current always exists.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get { return Deployment.Current.UIDispatcher; }
        }

        /// <summary>
        /// Values are keyed only by name, so two registered properties with the same name on one
        /// object share a single value. A real DependencyProperty keeps its own value.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp.Name, out value) ? value : dp.Metadata.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            if (Set(dp.Name, value) && !Equals(old, value) && dp.Metadata.Callback != null)
            {
                dp.Metadata.Callback(this, new DependencyPropertyChangedEventArgs(old, value));
            }
        }

        internal bool IsSet(string name)
        {
            return values.ContainsKey(name);
        }

        internal T Get<T>(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        /// <summary>Stores the value; false when it was already stored.</summary>
        internal bool Set(string name, object value)
        {
            object old;
            if (values.TryGetValue(name, out old) && Equals(old, value))
                return false;
            values[name] = value;
            if (ValueChanged != null)
                ValueChanged(name);
            return true;
        }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility
        {
            get { return Get<Visibility>("Visibility"); }
            set { Set("Visibility", value); }
        }

        public event MouseButtonEventHandler MouseLeftButtonUp;

        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (MouseLeftButtonUp != null)
                MouseLeftButtonUp(this, e);
        }
    }

    /// <summary>
    /// One tree serves as logical and visual tree. DataContext is inherited from the parent unless
    /// set here; a change reaches the bindings of this element and of the children that inherit it.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        internal FrameworkElement Parent;
        internal readonly List<FrameworkElement> VisualChildren = new List<FrameworkElement>();
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();

        public string Name { get; set; }

        public event RoutedEventHandler Loaded;

        public object DataContext
        {
            get { return IsSet("DataContext") ? Get<object>("DataContext") : (Parent != null ? Parent.DataContext : null); }
            set
            {
                Set("DataContext", value);
                OnDataContextChanged();
            }
        }

        /// <summary>
        /// Searches only this element and its descendants by Name. Silverlight instead looks the
        /// name up in the XAML namescope.
        /// </summary>
        public object FindName(string name)
        {
            if (Name == name)
                return this;
            foreach (FrameworkElement child in VisualChildren)
            {
                object found = child.FindName(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal void OnDataContextChanged()
        {
            foreach (BindingExpression binding in Bindings.ToArray())
                binding.Refresh();
            foreach (FrameworkElement child in VisualChildren.ToArray())
            {
                if (!child.IsSet("DataContext"))
                    child.OnDataContextChanged();
            }
        }

        internal void Attach(UIElement child)
        {
            FrameworkElement element = (FrameworkElement)child;
            VisualChildren.Add(element);
            element.Parent = this;
            element.OnDataContextChanged();
        }

        internal void Detach(UIElement child)
        {
            FrameworkElement element = (FrameworkElement)child;
            VisualChildren.Remove(element);
            element.Parent = null;
        }

        internal void RaiseLoaded()
        {
            if (Loaded != null)
                Loaded(this, new RoutedEventArgs { OriginalSource = this });
            foreach (FrameworkElement child in VisualChildren.ToArray())
                child.RaiseLoaded();
        }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    /// <summary>Keeps its XAML and builds a new copy of it for each item.</summary>
    public class DataTemplate
    {
        private readonly XamlLoader loader;
        private readonly System.Xml.Linq.XElement content;

        internal DataTemplate(XamlLoader loader, System.Xml.Linq.XElement content)
        {
            this.loader = loader;
            this.content = content;
        }

        public DependencyObject LoadContent()
        {
            return (DependencyObject)loader.Create(content);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        internal Microsoft.Phone.Controls.PhoneApplicationFrame Frame;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            ApplicationLifetimeObjects = new List<object>();
            Host = new SilverlightHost();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public SilverlightHost Host { get; private set; }
        public UIElement RootVisual { get; set; }

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            if (UnhandledException != null)
                UnhandledException(this, e);
        }
    }

    public class Deployment : DependencyObject
    {
        internal readonly Dispatcher UIDispatcher = new Dispatcher();

        public static Deployment Current { get; internal set; }
    }

    /// <summary>Prints the box; an OKCancel box reads its answer, ok or cancel, from standard input.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("message: " + (caption == "" ? "" : caption + ": ") + messageBoxText);
            if (button == MessageBoxButton.OK)
                return MessageBoxResult.OK;
            Console.WriteLine("(ok or cancel)");
            string answer = Console.ReadLine();
            return answer != null && answer.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Settings = new Settings();
        }

        public Settings Settings { get; private set; }
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>The property that a XAML element's children go to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The one UI thread's queue. Its SynchronizationContext posts here and counts the asynchronous
    /// operations it is told of (WebClient's), so that RunUntilIdle knows when nothing is left.
    /// </summary>
    public class Dispatcher
    {
        private readonly Queue<Action> queue = new Queue<Action>();
        private int outstanding;
        internal readonly SynchronizationContext Context;

        internal Dispatcher()
        {
            Context = new DispatcherSynchronizationContext(this);
        }

        /// <summary>
        /// Returns nothing here, whereas Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(queue);
            }
        }

        internal void Count(int change)
        {
            lock (queue)
            {
                outstanding += change;
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// Runs queued work on this thread until nothing is queued or outstanding; the first time
        /// there is nothing to do but wait, it runs whileWaiting. An exception goes to
        /// Application.UnhandledException; unhandled, it ends the app, as on the phone.
        /// </summary>
        internal void RunUntilIdle(Action whileWaiting)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            while (true)
            {
                Action next;
                lock (queue)
                {
                    if (queue.Count == 0 && outstanding > 0 && whileWaiting != null)
                    {
                        next = whileWaiting;
                        whileWaiting = null;
                    }
                    else
                    {
                        while (queue.Count == 0)
                        {
                            if (outstanding == 0)
                                return;
                            Monitor.Wait(queue);
                        }
                        next = queue.Dequeue();
                    }
                }
                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
                    if (Application.Current != null)
                        Application.Current.OnUnhandledException(e);
                    if (!e.Handled)
                        ExceptionDispatchInfo.Capture(ex).Throw();
                }
            }
        }
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void OperationStarted()
        {
            dispatcher.Count(1);
        }

        public override void OperationCompleted()
        {
            dispatcher.Count(-1);
        }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay, OneTime, TwoWay }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Lacks Silverlight's Binding(string path) constructor, and also Source and RelativeSource, so
    /// a path can only be given through Path and a source only through ElementName or the
    /// DataContext.
    /// </summary>
    public class Binding
    {
        public string Path { get; set; }
        public string ElementName { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public BindingMode Mode { get; set; }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public enum AlignmentY { Top, Center, Bottom }

    public abstract class ImageSource { }

    public abstract class Brush : DependencyObject { }

    public class ImageBrush : Brush
    {
        /// <summary>
        /// These are plain properties here, not dependency properties, so their changes do not go
        /// through Set and raise no ValueChanged.
        /// </summary>
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
        public AlignmentY AlignmentY { get; set; }
    }

    public static class VisualTreeHelper
    {
        public static int GetChildrenCount(DependencyObject reference)
        {
            FrameworkElement element = reference as FrameworkElement;
            return element == null ? 0 : element.VisualChildren.Count;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((FrameworkElement)reference).VisualChildren[childIndex];
        }

        public static DependencyObject GetParent(DependencyObject reference)
        {
            FrameworkElement element = reference as FrameworkElement;
            return element == null ? null : element.Parent;
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>Keeps its address; nothing is fetched or decoded.</summary>
    public class BitmapImage : ImageSource
    {
        /// <summary>
        /// This is the only constructor. Silverlight's BitmapImage also has a parameterless one.
        /// </summary>
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

// Namespaces that the code only imports.
namespace System.Windows.Media.Animation
{
    public class Storyboard { }
}

namespace System.Windows.Ink
{
    public class Stroke { }
}

namespace System.Windows.Documents
{
    public class LineBreak { }
}
