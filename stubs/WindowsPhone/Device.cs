// Stand-in of the phone itself, around the app: it launches the app as the phone does, runs the UI
// thread until idle, taps, goes back, swipes, runs the scheduled agent, shows the Start screen's
// tiles and prints the screen. The start (stubs/PhoneHost) and the tests share it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Notification;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    public class Phone
    {
        private readonly Dispatcher dispatcher;
        private XDocument manifest;

        /// <summary>A phone as new: no tiles but the app's own, nothing scheduled, no push channel.</summary>
        public Phone()
        {
            Deployment.Current = new Deployment();
            dispatcher = Deployment.Current.Dispatcher;
            ShellTile.Reset();
            ScheduledActionService.Actions = new Dictionary<string, ScheduledAction>();
            ScheduledActionService.AgentsDisabled = false;
            HttpNotificationChannel.Channels = new Dictionary<string, HttpNotificationChannel>();
        }

        /// <summary>The phone's setting that lets the app's background agent be scheduled.</summary>
        public bool BackgroundAgentsOn
        {
            set { ScheduledActionService.AgentsDisabled = !value; }
        }

        /// <summary>Runs once a command while the app waits for the network, as the screen stands then.</summary>
        public Action WhileWaiting;

        public PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)Application.Current.Frame.Content; }
        }

        /// <summary>
        /// From the app's folder: creates the app, raises Launching and goes to the start page that
        /// WMAppManifest.xml names.
        /// </summary>
        public void Launch(Type appType)
        {
            string folder = Path.GetDirectoryName(appType.Assembly.Location);
            Environment.CurrentDirectory = folder;
            manifest = XDocument.Load(Path.Combine(folder, "WMAppManifest.xml"));
            string start = (string)manifest.Descendants("DefaultTask").Single().Attribute("NavigationPage");
            Run(() =>
            {
                XamlLoader.New(appType);
                PhoneApplicationService.Current.OnLaunching();
                Application.Current.Frame.Navigate(new Uri("/" + start, UriKind.Relative));
            });
        }

        /// <summary>Queues the work on the UI thread and runs until idle.</summary>
        public void Run(Action work)
        {
            dispatcher.BeginInvoke(work);
            dispatcher.RunUntilIdle(WhileWaiting);
        }

        /// <summary>Taps each text in turn, queued as the phone queues input, then runs until idle.</summary>
        public void Tap(params string[] texts)
        {
            foreach (string text in texts)
                dispatcher.BeginInvoke(() => TapNow(text));
            dispatcher.RunUntilIdle(WhileWaiting);
        }

        /// <summary>Back; on the first page it closes the app. False when the app has ended.</summary>
        public bool Back()
        {
            if (!Application.Current.Frame.CanGoBack)
            {
                Quit();
                return false;
            }
            Run(() => Application.Current.Frame.GoBack());
            return true;
        }

        public void Quit()
        {
            Run(() => PhoneApplicationService.Current.OnClosing());
        }

        /// <summary>Moves the visible Pivot to its next item.</summary>
        public void Swipe()
        {
            Run(() =>
            {
                Pivot pivot = Visible(Page).OfType<Pivot>().FirstOrDefault();
                if (pivot != null && pivot.Items.Count > 0)
                    pivot.SelectedIndex = (pivot.SelectedIndex + 1) % pivot.Items.Count;
            });
        }

        /// <summary>Runs the agent that the manifest's ExtendedTask names with the scheduled task.</summary>
        public void RunAgent()
        {
            ScheduledTask task = ScheduledActionService.Actions.Values.OfType<ScheduledTask>().FirstOrDefault();
            if (task == null)
            {
                Console.WriteLine("agent: nothing is scheduled");
                return;
            }
            XElement agent = manifest.Descendants("BackgroundServiceAgent").Single();
            Type type = Assembly.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true);
            Run(() => ((ScheduledTaskAgent)XamlLoader.New(type)).OnInvoke(task));
        }

        public string Tiles()
        {
            return string.Concat(ShellTile.ActiveTiles.Select(t => string.Format("tile {0} image {1} title {2} count {3}{4}",
                t.NavigationUri, t.Data.BackgroundImage, t.Data.Title, t.Data.Count, Environment.NewLine)));
        }

        /// <summary>The page's visible texts in tree order, list items, check states, buttons, images, the application bar.</summary>
        public string Screen()
        {
            List<string> lines = new List<string> { "== " + Page.GetType().Name };
            Write(Page, lines);
            if (Page.ApplicationBar != null)
                lines.Add("appbar: " + string.Join(" | ", BarItems().Select(i => i.Text)));
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        /// <summary>The application bar's buttons, then its menu items; none without a bar.</summary>
        private IEnumerable<ApplicationBarMenuItem> BarItems()
        {
            ApplicationBar bar = Page.ApplicationBar;
            return bar == null ? Enumerable.Empty<ApplicationBarMenuItem>()
                : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>());
        }

        private void TapNow(string text)
        {
            FrameworkElement element = Visible(Page).FirstOrDefault(e => e.Name == text || Label(e) == text);
            if (element is ButtonBase)
            {
                ((ButtonBase)element).OnClick();
            }
            else if (element != null)
            {
                ListBoxItem item = Ancestors(element).OfType<ListBoxItem>().FirstOrDefault();
                if (item != null)
                    item.Tap();
                MouseButtonEventArgs e = new MouseButtonEventArgs { OriginalSource = element };
                foreach (FrameworkElement target in Ancestors(element).TakeWhile(t => !e.Handled))
                    target.RaiseMouseLeftButtonUp(e);
            }
            else
            {
                ApplicationBarMenuItem button = BarItems().FirstOrDefault(b => b.Text == text);
                if (button == null)
                    Console.WriteLine("nothing to tap: " + text);
                else
                    button.OnClick();
            }
        }

        private static IEnumerable<FrameworkElement> Visible(FrameworkElement element)
        {
            if (element.Visibility == Visibility.Collapsed)
                yield break;
            yield return element;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foreach (FrameworkElement e in Visible((FrameworkElement)VisualTreeHelper.GetChild(element, i)))
                    yield return e;
            }
        }

        private static IEnumerable<FrameworkElement> Ancestors(FrameworkElement element)
        {
            for (DependencyObject e = element; e != null; e = VisualTreeHelper.GetParent(e))
                yield return (FrameworkElement)e;
        }

        private static string Label(FrameworkElement element)
        {
            if (element is TextBlock)
                return ((TextBlock)element).Text;
            ContentControl control = element as ContentControl;
            return control != null && !(control.Content is UIElement) && control.Content != null ? control.Content.ToString() : null;
        }

        private static void Write(FrameworkElement element, List<string> lines)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;
            List<string> target = element is ListBoxItem ? new List<string>() : lines;
            string line = Describe(element);
            if (!string.IsNullOrEmpty(line))
                target.Add(line);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                Write((FrameworkElement)VisualTreeHelper.GetChild(element, i), target);
            if (target != lines)
                lines.Add("* " + string.Join(" | ", target));
        }

        private static string Describe(FrameworkElement element)
        {
            if (element is CheckBox)
                return (((CheckBox)element).IsChecked == true ? "[x] " : "[ ] ") + Label(element);
            if (element is ButtonBase)
                return "<" + Label(element) + ">";
            Image image = element as Image;
            if (image != null)
                return image.Source is BitmapImage ? "image " + ((BitmapImage)image.Source).UriSource : null;
            Panel panel = element as Panel;
            if (panel != null)
            {
                ImageBrush brush = panel.Background as ImageBrush;
                return brush != null && brush.ImageSource is BitmapImage ? "background " + ((BitmapImage)brush.ImageSource).UriSource : null;
            }
            return Label(element);
        }
    }
}
