/*
 * Shows resorts in a pivot bound to MainPage.FilteredResortList and keeps the pivot selection in
 * step with the chosen resort. On arrival, if the static list is already loaded, the page selects
 * Global_CurrentResort through the CurrentResort dependency property. Otherwise it reloads the
 * list and the selected index from StateManager, and applies the index once the pivot has loaded.
 * On leaving, it saves the filtered list, the master list and the selected index. Tapping a
 * related link opens its URL in the web browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using CascadeSkier.Helpers;
using CascadeSkier.Services;

namespace CascadeSkier.Views
{
    public partial class ResortPage : PhoneApplicationPage
    {
        /// <summary>
        /// Any change to CurrentResort runs OnCurrentResortChanged, which selects that resort in
        /// the pivot.
        /// </summary>
        public static readonly DependencyProperty CurrentResortProperty = DependencyProperty.Register("CurrentResort", typeof(ResortDisplay), typeof(ResortPage), new PropertyMetadata(null, new PropertyChangedCallback(OnCurrentResortChanged)));
        /// <summary>
        /// Set only when state is restored, and applied in PivotControl_Loaded; null when the live
        /// list was used.
        /// </summary>
        private IndexWrapper savedIndex;

        /// <summary>
        /// Read in OnNavigatedTo to choose which resort the pivot opens on.
        /// </summary>
        public static ResortDisplay Global_CurrentResort;
        private ResortDisplay currData;

        public ResortPage()
        {
            InitializeComponent();
        }

        public ResortDisplay CurrentResort
        {
            get { return (ResortDisplay)GetValue(CurrentResortProperty); }
            set { SetValue(CurrentResortProperty, value); }
        }

        private static void OnCurrentResortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResortPage control = (ResortPage)d;
            ResortDisplay oldValue = (ResortDisplay)e.OldValue;
            ResortDisplay newValue = control.CurrentResort;
            control.OnCurrentResortChanged(oldValue, newValue);
        }

        protected virtual void OnCurrentResortChanged(ResortDisplay oldCurrentResort, ResortDisplay newCurrentResort)
        {
            if (newCurrentResort != oldCurrentResort)
            {
                // Deferred through the dispatcher because OnNavigatedTo sets CurrentResort before
                // it sets the pivot's DataContext, so selecting the item at once would come too
                // early.
                Dispatcher.BeginInvoke(() =>
                {
                    PivotControl.SelectedItem = newCurrentResort;
                });
            }
        }

        private void PivotControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If selected index is -1 (no selection) do nothing
            if (e.AddedItems.Count == 0)
                return;

            ResortDisplay data = e.AddedItems[0] as ResortDisplay;
            currData = data;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            StateManager.SaveState(this, MainPage.ResortsKey, MainPage.FilteredResortList);
            StateManager.SaveState(this, MainPage.MasterResortsKey, MainPage.MasterResortList);
            // The selected index is wrapped in IndexWrapper and read back as that type in
            // OnNavigatedTo.
            StateManager.SaveState(this, MainPage.CurrentIndexKey, new IndexWrapper(PivotControl.SelectedIndex));
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (MainPage.FilteredResortList != null)
            {
                CurrentResort = Global_CurrentResort;
            }
            else
            {
                // Only the filtered list and the index are reloaded here; the master list saved in
                // OnNavigatedFrom is not read back.
                MainPage.FilteredResortList = StateManager.LoadState<System.Collections.ObjectModel.ObservableCollection<Services.ResortDisplay>>(this, MainPage.ResortsKey);
                savedIndex = StateManager.LoadState<IndexWrapper>(this, MainPage.CurrentIndexKey);
            }

            PivotControl.DataContext = MainPage.FilteredResortList;
        }

        private void PivotControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Applied here rather than in OnNavigatedTo because the pivot's items must be bound
            // before an index can select one.
            if (savedIndex != null)
                PivotControl.SelectedIndex = savedIndex.Index;
        }

        private void lstRelatedLinks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            RelatedLink link = (RelatedLink)lb.SelectedItem;

            // Links with a null or empty URL do nothing; a URL that is not a valid absolute URI
            // makes the Uri constructor throw.
            if (!string.IsNullOrEmpty(link.URL))
            {
                WebBrowserTask task = new WebBrowserTask();
                task.Uri = new Uri(link.URL);
                task.Show();
            }
        }
    }
}
