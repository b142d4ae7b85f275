/*
 * Help page with one link; tapping it opens a fixed web address in the phone's browser through
 * WebBrowserTask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace CascadeSkier.Views
{
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
        }

        private void lnkNWAC_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenURL("http://www.nwac.us");
        }

        /// <summary>
        /// Sets Uri before Show, since Show launches the browser with whatever address the task
        /// holds at that moment.
        /// </summary>
        private void OpenURL(string url)
        {
            WebBrowserTask webBrowserTask = new WebBrowserTask();
            webBrowserTask.Uri = new Uri(url);
            webBrowserTask.Show();
        }
    }
}
