// Stand-in of the Windows Phone 7.1 SDK's Microsoft.Phone assemblies and System.Windows.Navigation:
// pages and the frame, Pivot, the application bar, the application service, Start screen tiles,
// toasts, scheduled agents, launchers and the push channel, each doing on this machine what the
// phone does, and printing what the phone would show outside the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public PhoneApplicationPage()
        {
            State = new Dictionary<string, object>();
        }

        public IDictionary<string, object> State { get; private set; }
        public NavigationService NavigationService { get; internal set; }
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    /// <summary>
    /// Navigation is queued on the dispatcher. Going forward makes a new page from the XAML that the
    /// URI names (a query is allowed); Back returns to the kept page. Order: the old page's
    /// OnNavigatedFrom, the page, Navigated, OnNavigatedTo, Loaded.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly NavigationService service;

        public PhoneApplicationFrame()
        {
            service = new NavigationService(this);
            Application.Current.Frame = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        /// <summary>
        /// Always returns true, because the page is made later on the dispatcher. A missing page
        /// shows up only through NavigationFailed or an exception from the dispatcher. On the
        /// phone, Navigate returns false when the navigation cannot start.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Show(source, null));
            return true;
        }

        public void GoBack()
        {
            PhoneApplicationPage kept = backStack.Pop();
            Dispatcher.BeginInvoke(() => Show(null, kept));
        }

        private void Show(Uri source, PhoneApplicationPage kept)
        {
            PhoneApplicationPage old = Content as PhoneApplicationPage;
            // The old page gets null Content, and on Back a null Uri as well. The phone's
            // NavigationEventArgs carries the page and address being navigated to, and also a
            // NavigationMode, which this stub lacks.
            if (old != null)
                old.OnNavigatedFrom(new NavigationEventArgs(null, source));
            PhoneApplicationPage page = kept;
            if (page == null)
            {
                try
                {
                    page = CreatePage(source);
                }
                catch (Exception ex)
                {
                    NavigationFailedEventArgs failed = new NavigationFailedEventArgs(source, ex);
                    if (NavigationFailed != null)
                        NavigationFailed(this, failed);
                    if (failed.Handled)
                        return;
                    throw;
                }
                if (old != null)
                    backStack.Push(old);
            }
            page.NavigationService = service;
            Content = page;
            // On Back, source is null, so Navigated and OnNavigatedTo both see a null Uri. The
            // phone gives the address of the page being returned to.
            NavigationEventArgs e = new NavigationEventArgs(page, source);
            if (Navigated != null)
                Navigated(this, e);
            page.OnNavigatedTo(e);
            page.RaiseLoaded();
        }

        private static PhoneApplicationPage CreatePage(Uri source)
        {
            Assembly assembly = Application.Current.GetType().Assembly;
            XElement xaml = XamlLoader.ReadResource(assembly, source.OriginalString.Split('?')[0].TrimStart('/'));
            if (xaml == null)
                throw new InvalidOperationException("No XAML was found at the location " + source);
            return (PhoneApplicationPage)XamlLoader.New(assembly.GetType((string)xaml.Attribute(XamlLoader.X + "Class"), true));
        }
    }

    /// <summary>Shows one item at a time: the first, until another is selected.</summary>
    public class Pivot : Selector
    {
        internal override ContentControl CreateContainer()
        {
            return new PivotItem();
        }

        internal override void ShowSelection(ContentControl container, bool selected)
        {
            container.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
        }

        internal override void Refresh()
        {
            base.Refresh();
            if (SelectedItem == null && Items.Count > 0)
                SelectedIndex = 0;
        }
    }

    public class PivotItem : ContentControl { }
}

namespace Microsoft.Phone.Shell
{
    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public ApplicationBar()
        {
            Buttons = new List<object>();
            MenuItems = new List<object>();
        }

        public IList Buttons { get; private set; }
        public IList MenuItems { get; private set; }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }

        public event EventHandler Click;

        internal void OnClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated are never raised in this stub, so no deactivation or resuming
        /// is ever seen. Launching and Closing come only through the internal calls.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void OnLaunching()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        internal void OnClosing()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
        }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
    }

    /// <summary>
    /// The Start screen's tiles: the app's own (NavigationUri "/") first, always. ActiveTiles is a
    /// new snapshot at each call.
    /// </summary>
    public sealed class ShellTile
    {
        internal static List<ShellTile> Tiles;
        internal readonly StandardTileData Data = new StandardTileData();

        private ShellTile(Uri navigationUri)
        {
            NavigationUri = navigationUri;
        }

        public Uri NavigationUri { get; private set; }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get { return Tiles.ToList(); }
        }

        internal static void Reset()
        {
            Tiles = new List<ShellTile> { new ShellTile(new Uri("/", UriKind.Relative)) };
        }

        /// <summary>
        /// Here the tile is added and the app keeps running. On the phone, creating a secondary
        /// tile also sends the user to the Start screen and deactivates the app.
        /// </summary>
        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (Tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString))
                throw new InvalidOperationException("A tile for " + navigationUri + " is already pinned.");
            ShellTile tile = new ShellTile(navigationUri);
            tile.Update(initialData);
            Tiles.Add(tile);
        }

        /// <summary>Sets what the data gives; what it leaves null stays.</summary>
        public void Update(ShellTileData data)
        {
            StandardTileData standard = (StandardTileData)data;
            Data.BackgroundImage = standard.BackgroundImage ?? Data.BackgroundImage;
            Data.Title = standard.Title ?? Data.Title;
            Data.Count = standard.Count ?? Data.Count;
        }

        public void Delete()
        {
            if (Tiles[0] == this)
                throw new InvalidOperationException("The application's own tile cannot be deleted.");
            Tiles.Remove(this);
        }
    }

    public class ShellToast
    {
        public string Title { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Always printed here. On the phone, a toast shown this way appears only while the app is
        /// not in the foreground, as from a background agent.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("toast: " + Title + ": " + Content);
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
            ExpirationTime = DateTime.Now.AddDays(14);
        }

        public string Name { get; private set; }
        public DateTime ExpirationTime { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }

        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public static class ScheduledActionService
    {
        internal static Dictionary<string, ScheduledAction> Actions;
        internal static bool AgentsDisabled;

        public static void Add(ScheduledAction action)
        {
            if (AgentsDisabled)
                throw new InvalidOperationException("Background agents are turned off for this app in the phone's settings.");
            if (Actions.ContainsKey(action.Name))
                throw new InvalidOperationException("A scheduled action named " + action.Name + " already exists.");
            if (action is PeriodicTask && string.IsNullOrEmpty(((PeriodicTask)action).Description))
                throw new InvalidOperationException("A periodic task needs a Description.");
            Actions.Add(action.Name, action);
        }

        public static ScheduledAction Find(string name)
        {
            ScheduledAction action;
            Actions.TryGetValue(name, out action);
            return action;
        }

        public static void Remove(string name)
        {
            if (!Actions.Remove(name))
                throw new InvalidOperationException("No scheduled action named " + name + ".");
        }
    }

    public abstract class BackgroundAgent
    {
        /// <summary>
        /// Only prints. On the phone, this call tells the system that the agent has finished its
        /// work.
        /// </summary>
        protected void NotifyComplete()
        {
            Console.WriteLine("agent: complete");
        }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected internal abstract void OnInvoke(ScheduledTask task);
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        /// <summary>
        /// Only printed here, and the app goes on running. On the phone, the launcher opens the
        /// browser and deactivates the app; MarketplaceReviewTask below behaves the same way.
        /// </summary>
        public void Show()
        {
            Console.WriteLine("browser: " + Uri);
        }
    }

    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("marketplace: review this app");
        }
    }
}

namespace Microsoft.Phone.Notification
{
    public class NotificationChannelUriEventArgs : EventArgs
    {
        internal NotificationChannelUriEventArgs(Uri channelUri)
        {
            ChannelUri = channelUri;
        }

        public Uri ChannelUri { get; private set; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public string Message { get; internal set; }
    }

    /// <summary>
    /// The phone's push channel. Open gives it, on the dispatcher, a channel URI made up for this
    /// phone; it stays open, found by name, while the phone runs.
    /// </summary>
    public class HttpNotificationChannel
    {
        internal static Dictionary<string, HttpNotificationChannel> Channels;

        public HttpNotificationChannel(string channelName)
        {
            ChannelName = channelName;
        }

        public string ChannelName { get; private set; }
        public Uri ChannelUri { get; private set; }
        public bool IsShellToastBound { get; private set; }
        public bool IsShellTileBound { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        /// <summary>
        /// Never raised in this stub. On the phone it reports errors on the push channel.
        /// </summary>
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;

        public static HttpNotificationChannel Find(string channelName)
        {
            HttpNotificationChannel channel;
            Channels.TryGetValue(channelName, out channel);
            return channel;
        }

        public void Open()
        {
            Channels[ChannelName] = this;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                ChannelUri = new Uri("http://push.phone.example/channels/" + Guid.NewGuid());
                if (ChannelUriUpdated != null)
                    ChannelUriUpdated(this, new NotificationChannelUriEventArgs(ChannelUri));
            });
        }

        public void BindToShellToast()
        {
            IsShellToastBound = true;
        }

        public void UnbindToShellToast()
        {
            IsShellToastBound = false;
        }

        public void BindToShellTile()
        {
            IsShellTileBound = true;
        }

        public void UnbindToShellTile()
        {
            IsShellTileBound = false;
        }
    }
}

// Namespaces that the code only imports.
namespace Microsoft.Phone.Info
{
    public static class DeviceStatus { }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation { }
}
