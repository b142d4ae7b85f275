/*
 * Main page that downloads resort data, keeps it in two static lists and persists page state
 * between visits. OnNavigatedTo reuses the in-memory or StateManager-saved lists, or calls
 * RefreshData when none exist or the last update is over 15 minutes old. RefreshData fetches
 * CurrentData.ConfigURL through WebHelper and parses it with CurrentData. It then builds
 * MasterResortList, and LoadFilter derives FilteredResortList from the resort IDs in Filter.txt.
 * The Loaded handler uses small isolated-storage files to track the app version and a load counter
 * for one-time prompts.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CascadeSkier.Helpers;
using CascadeSkier.Services;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.Linq;

namespace CascadeSkier
{
    public partial class MainPage : PhoneApplicationPage
    {
        #region Constructor

        /// <summary>
        /// Only the CLR setter of IsResortsLoading swaps the page background, so code that calls
        /// SetValue on this property directly changes the flag without changing the image.
        /// </summary>
        public static readonly DependencyProperty IsResortsLoadingProperty =
            DependencyProperty.Register("IsResortsLoading", typeof(bool), typeof(MainPage), new PropertyMetadata(false));
        /// <summary>
        /// Holds "Loading..." until PickRandomLoadingMessage replaces it at the start of each
        /// refresh.
        /// </summary>
        public static readonly DependencyProperty LoadingMessageProperty =
            DependencyProperty.Register("LoadingMessage", typeof(string), typeof(MainPage), new PropertyMetadata("Loading..."));

        /// <summary>
        /// Keys for StateManager.SaveState and LoadState; each load must pass the same key string
        /// as the save it reads back.
        /// </summary>
        public static string ResortsKey = "ResortsKey";
        public static string MasterResortsKey = "MasterResortsKey";
        public static string CurrentIndexKey = "CurrentIndexKey";
        public static string NewsTextKey = "NewsTextKey";
        public static string NewsUrlKey = "NewUrlKey";
        private static string LastUpdateKey = "LastUpdateKey";
        /// <summary>
        /// Holds one ResortIndex per line, in the user's display order; SaveFilter writes it and
        /// LoadFilter reads it.
        /// </summary>
        private static string FilterFilename = "Filter.txt";

        /// <summary>
        /// MasterResortList holds every parsed resort and FilteredResortList the chosen subset in
        /// display order. They are static, so they outlive page instances and are reachable as
        /// MainPage.MasterResortList and MainPage.FilteredResortList.
        /// </summary>
        public static ObservableCollection<ResortDisplay> MasterResortList;
        public static ObservableCollection<ResortDisplay> FilteredResortList;

        /// <summary>
        /// Starts as DateTime.MinValue until restored from state or set by a successful refresh; at
        /// MinValue NeedUpdate is true.
        /// </summary>
        DateTime LastUpdate;

        public MainPage()
        {
            InitializeComponent();
        }

        public bool IsResortsLoading
        {
            get { return (bool)GetValue(IsResortsLoadingProperty); }
            set
            {
                SetValue(IsResortsLoadingProperty, value);

                ImageBrush background = null;
                if (value)
                {
                    background = new ImageBrush { ImageSource = new BitmapImage(new Uri("resources/LoadingPage.png", UriKind.Relative)) };
                }
                else
                {
                    background = new ImageBrush { ImageSource = new BitmapImage(new Uri("resources/Homepage.png", UriKind.Relative)) };
                }
                // Draws the image at its natural size, pinned to the top of LayoutRoot.
                background.Stretch = Stretch.None;
                background.AlignmentY = AlignmentY.Top;
                LayoutRoot.Background = background;

            }
        }

        public string LoadingMessage
        {
            get { return (string)GetValue(LoadingMessageProperty); }
            set { SetValue(LoadingMessageProperty, value); }
        }

        private void TextBlockResort_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The tapped TextBlock's DataContext is the ResortDisplay bound to that row of
            // lstResorts.
            ResortDisplay resortDisplay = (sender as TextBlock).DataContext as ResortDisplay;
            NavigationService.Navigate(new Uri("/Views/ResortPage.xaml", UriKind.Relative));
            // The tapped resort reaches ResortPage through this static field, not through the
            // navigation URI.
            Views.ResortPage.Global_CurrentResort = resortDisplay;
        }

        #endregion

        #region States

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            Views.Settings.SetSchedule();

            // Hides any error left over from an earlier failed refresh; RefreshData shows it again
            // if it fails.
            txtError.Visibility = Visibility.Collapsed;

            // Returns null when nothing was saved, leaving LastUpdate at MinValue. The cast works
            // because RefreshData saves a DateTime under this key.
            object time = StateManager.LoadState<object>(this, LastUpdateKey);
            if (time != null)
            {
                LastUpdate = (DateTime)time;
            }
            
            // Three outcomes. Lists still in memory and fresh: rebind them. Lists gone, for
            // example after the app restarted: load them from state. If they are still null or
            // stale after that, download again. Example: last update 10 minutes ago with lists in
            // memory takes the final else branch.
            if (MainPage.FilteredResortList == null || NeedUpdate)
            {
                MainPage.FilteredResortList = StateManager.LoadState<ObservableCollection<ResortDisplay>>(this, ResortsKey);
                MainPage.MasterResortList = StateManager.LoadState<ObservableCollection<ResortDisplay>>(this, MasterResortsKey);

                // Checked again because the state may hold no list, and an old saved list is
                // replaced rather than shown.
                if (MainPage.FilteredResortList == null || NeedUpdate)
                {
                    RefreshData();
                }
                else
                {
                    lstResorts.DataContext = MainPage.FilteredResortList;
                    txtNews.Text = StateManager.LoadState<string>(this, NewsTextKey);
                }
            }
            else
            {
                lstResorts.DataContext = MainPage.FilteredResortList;
                txtNews.Text = StateManager.LoadState<string>(this, NewsTextKey);
            }

            // Clears the selection so no row shows as selected when the user returns to the page.
            lstResorts.SelectedItem = null;
        }

        private bool NeedUpdate
        {
            get
            {
                // Example: LastUpdate 10:00 and now 10:16 gives 10:15 < 10:16, so the data is
                // stale. At exactly 10:15 it is not.
                if (LastUpdate.AddMinutes(15) < DateTime.Now)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Only the two lists are saved here; LastUpdate and the news text are saved by RefreshData
        /// after a successful download.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            StateManager.SaveState(this, ResortsKey, MainPage.FilteredResortList);
            StateManager.SaveState(this, MasterResortsKey, MainPage.MasterResortList);
        }

        private void PickRandomLoadingMessage()
        {
            string[] messages = {
				"Loading snowfall data...",
				"Reticulating splines...",
				"Measuring snowfall...",
				"Chasing Sasquatch...",
				"Analyzing snowflakes...",
				"Avoiding yellow snow...",
				"Spinning up lifts...",
				"The bits are breeding...",
				"Checking gravitational constant...",
                "Increasing fun levels...",
                "Testing your patience...",
                "Moving satellites into position...",
                "Reconfoobling energymotron...",
                "Filling hydration pack...",
                "Searching for powder...",
                "Scoping powder lines...",
                "Installing snow tires...",
                "Waxing skis...",
                "PC load letter...",
                "Insert quarter to continue...",
                "Offering libations to Ullr...",
                "Activating hand warmers...",
                "Your call is important to us..."
			};

            System.Random random = new System.Random();
            // Random.Next's upper bound is exclusive, so the index stays within the array however
            // many messages it holds.
            LoadingMessage = messages[random.Next(0, messages.Length)];
        }

        private void RefreshData()
        {
            PickRandomLoadingMessage();
            IsResortsLoading = true;

            // Empties the same collection the list box is bound to, so old entries disappear while
            // loading.
            if (MainPage.FilteredResortList != null)
            {
                MainPage.FilteredResortList.Clear();
            }

            // The first callback handles a response and the second a failed request. The trailing
            // null is passed through to WebHelper.GetURL as given.
            WebHelper.GetURL(CurrentData.ConfigURL,
                result =>
                {
                    try
                    {
                        // Any exception from parsing or the steps after it ends in the catch,
                        // which shows txtError; finally clears the loading state either way.
                        CurrentData.ParseData(result);

                        // The news text update is marshalled to the UI thread through the
                        // Dispatcher.
                        Dispatcher.BeginInvoke(() => { txtNews.Text = CurrentData.StatusText; });
                        // Rebuilt from scratch on each refresh. ResortIndex takes the resort's ID,
                        // which is the value stored in Filter.txt, and Links and WebCamUrls are
                        // copied into arrays.
                        MasterResortList = new ObservableCollection<ResortDisplay>();
                        foreach (Resort resort in CurrentData.Resorts)
                        {
                            MasterResortList.Add(new ResortDisplay
                                                 {
                                                     Last24Hour = resort.Last24Hour,
                                                     Links = resort.Links.ToArray(),
                                                     FullName = resort.FullName,
                                                     Name = resort.ShortName,
                                                     ResortIndex = resort.ID,
                                                     Temp = resort.Temp,
                                                     TotalSnow = resort.TotalSnow,
                                                     WebCamURLs = resort.WebCamUrls.ToArray(),
                                                     DayName0 = resort.DayName0,
                                                     IconURL0 = resort.IconURL0,
                                                     Temps0 = resort.Temps0,
                                                     Percentage0 = resort.Percentage0,
                                                     DayName1 = resort.DayName1,
                                                     IconURL1 = resort.IconURL1,
                                                     Temps1 = resort.Temps1,
                                                     Percentage1 = resort.Percentage1,
                                                     DayName2 = resort.DayName2,
                                                     IconURL2 = resort.IconURL2,
                                                     Temps2 = resort.Temps2,
                                                     Percentage2 = resort.Percentage2
                                                 });
                        }

                        // Must follow the loop above because LoadFilter matches saved IDs against
                        // MasterResortList. It also replaces FilteredResortList with a new
                        // instance, so the list box is rebound on the next line.
                        LoadFilter();
                        lstResorts.DataContext = MainPage.FilteredResortList;

                        
                        // LastUpdate advances only on success, so after a failure NeedUpdate still
                        // reports the old time and the next visit tries again.
                        LastUpdate = DateTime.Now;
                        StateManager.SaveState(this, LastUpdateKey, LastUpdate);
                        StateManager.SaveState(this, NewsTextKey, CurrentData.StatusText);
                        StateManager.SaveState(this, NewsUrlKey, CurrentData.StatusLink);
                    }
                    catch
                    {
                        txtError.Visibility = System.Windows.Visibility.Visible;
                    }
                    finally
                    {
                        IsResortsLoading = false;
                    }
                },
                exception =>
                {
                    // Request failure path: clears the loading background and shows the error
                    // without touching the existing lists.
                    IsResortsLoading = false;
                    txtError.Visibility = System.Windows.Visibility.Visible;
                },
                null);
        }

        private void spNews_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string url = StateManager.LoadState<string>(this, NewsUrlKey);
            // No news link is kept until a refresh has loaded one.
            if (string.IsNullOrEmpty(url)) return;
            WebBrowserTask webBrowserTask = new WebBrowserTask { Uri = new Uri(url) };
            webBrowserTask.Show();
        }

        /// <summary>
        /// Reads the first line of VersionInfo.txt and writes the current version when the file is
        /// missing or differs. Any write also sets isNew, so a first run counts as new. Example:
        /// file holds 1.2 and the app is 1.3, so the result is true and the file becomes 1.3; the
        /// next read returns false. Each read changes the file.
        /// </summary>
        private bool IsNewVersion
        {
            get
            {
                string path = "VersionInfo.txt";
                string currentVersion = Utility.GetCurrentVersion();
                bool isNew = false;

                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    bool shouldWrite = false;
                    if (!store.FileExists(path))
                    {
                        shouldWrite = true;
                    }
                    else
                    {
                        using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(path, System.IO.FileMode.Open, store))
                        {
                            using (StreamReader reader = new StreamReader(isfs))
                            {
                                string version = reader.ReadLine();
                                // The reader is closed before the same file is reopened for
                                // writing below.
                                reader.Close();
                                if (version != currentVersion)
                                {
                                    isNew = true;
                                    shouldWrite = true;
                                }
                            }
                        }
                    }

                    if (shouldWrite)
                    {
                        using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(path, System.IO.FileMode.Create, store))
                        {
                            using (StreamWriter writer = new StreamWriter(isfs))
                            {
                                writer.WriteLine(currentVersion);
                                writer.Close();
                                isNew = true;
                            }
                        }
                    }
                }

                return isNew;
            }
        }

        /// <summary>
        /// Counts reads in LoadCount.txt. The first read creates the file with 1 and returns false;
        /// later reads parse the number, return true if it is 50 and write the number plus one.
        /// Trace: reads 1, 2 and 3 leave 1, 2 and 3, so 50 is read on the 51st read. The count
        /// keeps rising, so it fires once.
        /// </summary>
        private bool IsFiftiethLoad
        {
            get
            {
                string path = "LoadCount.txt";

                bool show = false;
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (!store.FileExists(path))
                    {
                        using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(path, System.IO.FileMode.Create, store))
                        {
                            using (StreamWriter writer = new StreamWriter(isfs))
                            {
                                writer.WriteLine(1);
                                writer.Close();
                            }
                        }
                        return false;
                    }

                    int count = 0;

                    using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(path, System.IO.FileMode.Open, store))
                    {
                        using (StreamReader reader = new StreamReader(isfs))
                        {
                            string line = reader.ReadLine();
                            count = int.Parse(line);
                            reader.Close();
                        }
                    }

                    if (count == 50)
                        show = true;

                    // Truncate opens the existing file emptied, so the new count replaces the old
                    // one rather than being appended.
                    using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(path, System.IO.FileMode.Truncate, store))
                    {
                        using (StreamWriter writer = new StreamWriter(isfs))
                        {
                            writer.WriteLine(++count);
                            writer.Close();
                        }
                    }
                }

                return show;
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // IsNewVersion is evaluated first and on every Loaded, so the version file stays
            // current whether or not tiles exist. ActiveTiles includes the app's own tile, so more
            // than one means at least one extra tile.
            if (IsNewVersion && ShellTile.ActiveTiles.Count() > 1)
            {
                Views.Settings.RemoveAllTiles();
                MessageBox.Show("A bug in the last version caused your tiles to disappear when you reset your phone. The fix in this version requires you to reset your live tile selections. Please open the Live Tile page from the bottom menu and reselect your resorts. Apologies for the inconvenience!");
            }

            // Reading this property advances the counter, so the count tracks Loaded events on
            // this page rather than app starts.
            if (IsFiftiethLoad)
            {
                MessageBoxResult result = MessageBox.Show("Would you like to leave a review for this application? Your feedback is appreciated!", "Review", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    var task = new MarketplaceReviewTask();
                    task.Show();
                }
            }
        }

        #endregion

        #region File I/O

        /// <summary>
        /// Copies every master item in master order into a new collection; MasterResortList must be
        /// non-null here or the foreach throws.
        /// </summary>
        public static void ResetFilteredList()
        {
            MainPage.FilteredResortList = new ObservableCollection<ResortDisplay>();
            foreach (ResortDisplay item in MainPage.MasterResortList)
            {
                MainPage.FilteredResortList.Add(item);
            }
        }

        /// <summary>
        /// Truncate mode needs an existing file, so an empty one is created first. Each resort's
        /// ResortIndex is then written in the filtered list's current order.
        /// </summary>
        public static void SaveFilter()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FilterFilename))
                {
                    using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(FilterFilename, System.IO.FileMode.Create, store)) { }
                }

                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(FilterFilename, System.IO.FileMode.Truncate, store))
                {
                    using (StreamWriter writer = new StreamWriter(isfs))
                    {
                        foreach (ResortDisplay item in MainPage.FilteredResortList)
                        {
                            writer.WriteLine(item.ResortIndex);
                        }

                        writer.Close();
                    }
                }
            }
        }

        public static void LoadFilter()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FilterFilename))
                {
                    MainPage.ResetFilteredList();
                    return;
                }

                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(FilterFilename, System.IO.FileMode.Open, store))
                {
                    using (StreamReader reader = new StreamReader(isfs))
                    {
                        MainPage.FilteredResortList = new ObservableCollection<ResortDisplay>();
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            foreach (ResortDisplay item in MainPage.MasterResortList)
                            {
                                if (item.ResortIndex == int.Parse(line))
                                {
                                    MainPage.FilteredResortList.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Event Handlers

        private void btnFilter_Click(object sender, EventArgs e)
        {
            // The filter page works on the resort lists, so it is not opened while they are being
            // rebuilt.
            if (IsResortsLoading) return;

            NavigationService.Navigate(new Uri("/Views/Reorder.xaml", UriKind.Relative));
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/Help.xaml", UriKind.Relative));
        }

        private void btnLiveTile_Click(object sender, EventArgs e)
        {
            // Same guard as the filter button, keeping the Settings page from opening during a
            // refresh.
            if (IsResortsLoading) return;

            NavigationService.Navigate(new Uri("/Views/Settings.xaml", UriKind.Relative));
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Views/About.xaml", UriKind.Relative));
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Starts a fresh download without checking NeedUpdate.
            RefreshData();
        }

        #endregion
    }
}
