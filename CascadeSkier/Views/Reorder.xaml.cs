/*
 * Lets the user hide resorts from the filtered list shared through MainPage. Tapping a name asks
 * for confirmation and removes the matching entry. An emptied list is reset, and the filter is
 * saved on leaving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using CascadeSkier.Services;
using System.Linq;

namespace CascadeSkier.Views
{
    public partial class Reorder : PhoneApplicationPage
    {
        public Reorder()
        {
            InitializeComponent();
            // Binds to the list object MainPage holds now; the reset handler below rebinds after a
            // reset.
            reorderListBox.DataContext = MainPage.FilteredResortList;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Saves the filter whenever navigation leaves this page, so hides made here persist.
            MainPage.SaveFilter();
        }

        //Remove a resort from the filtered list
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            String forRemoval = (e.OriginalSource as TextBlock).Text;
            MessageBoxResult mbr = MessageBox.Show(String.Format("Hide {0}? You can bring it back later with the menu at the bottom of this page.", forRemoval), "Hide", MessageBoxButton.OKCancel);
            if (mbr == MessageBoxResult.OK)
            {
                // A value of -1 means no match. Only the first entry whose FullName equals the
                // tapped text is removed, so of two same-named entries just one goes.
                int indexForRemoval = -1;
                for (int i = 0; i < MainPage.FilteredResortList.Count; i++)
                {
                    if (MainPage.FilteredResortList[i].FullName == forRemoval)
                    {
                        indexForRemoval = i;
                        break;
                    }
                }

                if (indexForRemoval >= 0)
                {
                    MainPage.FilteredResortList.RemoveAt(indexForRemoval);
                }

                //protect against hiding everything, which broke the main page screen
                if (MainPage.FilteredResortList.Count == 0)
                {
                    MessageBox.Show("You must have at least one resort selected. Resetting selections.", "Error", MessageBoxButton.OK);
                    // Reuses the reset handler, so refilling and rebinding happen in one place.
                    btnSettings_Click(sender, e);
                }
            }
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            MainPage.ResetFilteredList();
            // Rebinding picks up whatever list MainPage.FilteredResortList refers to after the
            // reset.
            reorderListBox.DataContext = MainPage.FilteredResortList;
        }


    }


}
