using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CascadeSkier.Helpers;
using Microsoft.Phone.Scheduler;
using CascadeSkier.Services;
using CascadeSkier.Views;

namespace CascadeSkier.Views
{
    public partial class Settings : PhoneApplicationPage
    {
        PushNotifications pushNotifications;
        bool TileFlag;
        bool ToastFlag;
        int[] OldResortIDs;
        Boolean SubscribingInProgress;
        Boolean LoadingInProgress;

        public Settings()
        {
            // Set before InitializeComponent and before IsChecked is restored below, so the
            // Checked event from restoring saved state does not re-register. Cleared in the Loaded
            // handler.
            LoadingInProgress = true;
            InitializeComponent();

            lstResorts.DataContext = MainPage.FilteredResortList;

            // Create push notification helper
            pushNotifications = new PushNotifications();

            // Set event handlers
            pushNotifications.PushSetupEvent += new PushNotifications.PushSetupEventHandler(pushNotifications_PushSetupEvent);
            pushNotifications.PushSetupCompleteEvent += new PushNotifications.PushSetupCompleteHandler(pushNotifications_PushSetupCompleteEvent);

            // Get current settings
            string s;
            // The toggle starts from the stored toast flag. OldResortIDs and TileFlag are kept
            // from the stored subscription.
            pushNotifications.GetCurrentSubscription(out s, out TileFlag, out ToastFlag, out OldResortIDs);
            ToggleNewsAlerts.IsChecked = ToastFlag;

            //Set up updating buttons so we know the status of the pinned tiles
            for (int i = 0; i < lstResorts.Items.Count; i++)
            {
                // Pinned state is read from the tiles actually on Start, so a tile the user
                // unpinned outside the app shows unchecked. Checkboxes are only ever set here,
                // never cleared.
                ResortDisplay sp = lstResorts.Items[i] as ResortDisplay;
                if (GetResortPinnedStatus(sp))
                {
                    sp.LiveTileChecked = true;
                }
            }
        }


        void pushNotifications_PushSetupCompleteEvent(object sender, EventArgs e)
        {
            // This is the only place the flag is cleared. Until the helper signals completion,
            // every toggle is rejected.
            SubscribingInProgress = false;
        }

        void pushNotifications_PushSetupEvent(object sender, PushSetupEventArgs e)
        {
            // Marshalled through the Dispatcher so the helper can report progress from a callback
            // that is not on the UI thread.
            this.Dispatcher.BeginInvoke(() =>
            {
                txtOutput.Text = e.Text;
            });
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }

        private void SetToast(bool enabled)
        {
            // Ignores toggle events raised while the page is still being built, or while a turned-away
            // toggle is undone.
            if (LoadingInProgress) return;

            // Only one registration runs at a time. A second toggle shows this message and is undone.
            if (SubscribingInProgress)
            {
                MessageBox.Show("Please wait for the current registration process to complete.");
                LoadingInProgress = true;
                ToggleNewsAlerts.IsChecked = !enabled;
                LoadingInProgress = false;
                return;
            }

            // Set before SetUp so that any toggle during registration is turned away.
            SubscribingInProgress = true;
            ToggleNewsAlerts.IsChecked = enabled;
            ToastFlag = enabled;
            // Registration sends the resorts selected at this moment. Their selection follows the
            // live-tile checkboxes.
            pushNotifications.SetUp(false, enabled, GetSelectedResortIDs());
        }

        /// <summary>
        /// Collects ResortIndex of each selected item. Any exception while enumerating returns the
        /// IDs gathered so far, possibly none.
        /// </summary>
        private int[] GetSelectedResortIDs()
        {
            List<int> list = new List<int>();

            try
            {
                foreach (ResortDisplay sp in lstResorts.SelectedItems)
                {
                    list.Add(sp.ResortIndex);
                }
            }
            catch
            {
            }

            return list.ToArray();
        }

        private void ToggleNewsAlerts_Checked(object sender, RoutedEventArgs e)
        {
            SetToast(true);
        }

        private void ToggleNewsAlerts_Unchecked(object sender, RoutedEventArgs e)
        {
            SetToast(false);
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadingInProgress = false;
        }

        private void chkLiveTile_Checked(object sender, RoutedEventArgs e)
        {
            //Make sure the containing listitem is checked too
            var listBoxItem = lstResorts.ItemContainerGenerator.ContainerFromItem((sender as CheckBox).DataContext) as ListBoxItem;
            // ContainerFromItem returns null for an item with no generated container. In that case
            // nothing is selected, scheduled or pinned.
            if (listBoxItem != null)
            {
                listBoxItem.IsSelected = true;
                ResortDisplay curr = ((sender as CheckBox).DataContext as ResortDisplay);

                //Make sure we periodically check for updates
                SetSchedule();

                //And set up the tile
                AddTile(curr);
            }
        }

        private void chkLiveTile_Unchecked(object sender, RoutedEventArgs e)
        {
            //Make sure the containing listitem is unchecked too
            var listBoxItem = lstResorts.ItemContainerGenerator.ContainerFromItem((sender as CheckBox).DataContext) as ListBoxItem;
            if (listBoxItem != null)
            {
                listBoxItem.IsSelected = false;
                ResortDisplay curr = ((sender as CheckBox).DataContext as ResortDisplay);

                RemoveTile(curr);
            }
        }

        /// <summary>
        /// Any task with the same name is removed first, because Add throws when an action of that
        /// name is already scheduled.
        /// </summary>
        public static void SetSchedule()
        {
            //get rid of old one (doing this regardless because someone could change date\time manually
            string periodicTaskName = "CascadeSkierAgent";
            PeriodicTask periodicTask = new PeriodicTask(periodicTaskName);

            // A PeriodicTask must have a Description or Add rejects it.
            periodicTask.Description = "Live tiles task.";

            if (ScheduledActionService.Find(periodicTask.Name) != null)
            {
                ScheduledActionService.Remove(periodicTaskName);
            }

            // Add throws when background agents are turned off in the phone's settings or the phone's
            // limit of agents is reached; the app and its tiles then go on without the agent.
            try
            {
                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException)
            {
            }
        }

        //Add a tile if it doesn't exist yet
        private void AddTile(ResortDisplay curr)
        {
            // The pinned status matches the URI exactly: "?id=1" is also contained in "?id=10".
            if (!GetResortPinnedStatus(curr))
            {
                // Create a Standard tile data instance.
                var tileData = new StandardTileData
                {
                    BackgroundImage = new Uri("icon_173.png", UriKind.Relative),
                };

                // Create a new tile for the resort.
                ShellTile.Create(ResortDisplay.MakeUri(curr), tileData);

                //and update my own info right away so I can see how it looks
                ShellTile resortTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString() == ResortDisplay.MakeUri(curr).OriginalString);
                // If the new tile is not found, it keeps the local icon_173.png background.
                if (resortTile != null)
                {
                    tileData = new StandardTileData
                    {
                        BackgroundImage = new Uri(ResortDisplay.MakeImageURL(curr), UriKind.Absolute),
                    };

                    resortTile.Update(tileData);
                }
            }
        }

        //Remove a tile
        private void RemoveTile(ResortDisplay curr)
        {
            ShellTile resortTile = ShellTile.ActiveTiles.FirstOrDefault(st => st.NavigationUri.OriginalString == ResortDisplay.MakeUri(curr).OriginalString);
            if (resortTile != null)
            {
                resortTile.Delete();
            }
        }

        public static void RemoveAllTiles()
        {
            foreach (ShellTile st in ShellTile.ActiveTiles)
            {
                // The application's own tile is always in ActiveTiles with a short URI and cannot
                // be deleted. The length test skips it.
                if (st.NavigationUri.OriginalString.Length > 3)
                {
                    st.Delete();
                }
            }
        }

        private bool GetResortPinnedStatus(ResortDisplay curr)
        {
            // Exact string comparison, so the URI must be built by MakeUri exactly as it was when
            // the tile was created.
            return ShellTile.ActiveTiles.FirstOrDefault(st => st.NavigationUri.OriginalString == ResortDisplay.MakeUri(curr).OriginalString) != null;
        }
    }
}
