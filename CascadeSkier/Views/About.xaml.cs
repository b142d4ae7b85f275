/*
 * Page that shows the app version and, on a tap, opens fixed web addresses or the marketplace
 * review page. Each link handler passes its address to OpenURL, which hands it to WebBrowserTask
 * so the phone's browser opens the page outside the app.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Input;

namespace CascadeSkier.Views
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
            // Uses the same Utility.GetCurrentVersion value that MainPage compares against
            // VersionInfo.txt.
            txtVersion.Text = "version " + CascadeSkier.Helpers.Utility.GetCurrentVersion();
        }

        private void lnkBralenixBlog_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenURL("http://www.author-site.example/");
        }

        private void lnkGadgetZenraren_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenURL("http://gadget.author-studio.example");
        }

        private void lnkSkiBlog_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenURL("http://ski.author-studio.example");
        }

        private void lnkSeattlePI_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenURL("http://blog.seattlepi.com/ski");
        }

        private void lnkGeneralBlog_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenURL("http://www.author-studio.example");
        }

        /// <summary>
        /// The string must be an absolute address; new Uri throws on a relative one.
        /// </summary>
        private void OpenURL(string url)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask() { Uri = new System.Uri(url) };
            webBrowserTask.Show();
        }

        private void btnReview_Click(object sender, RoutedEventArgs e)
        {
            // Opens the marketplace review page for this app, the same task MainPage offers after
            // its load-count prompt.
            var task = new MarketplaceReviewTask();
            task.Show();
        }
    }
}
