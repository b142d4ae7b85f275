/*
 * Background agent that, on each scheduled run, points every pinned tile whose navigation URI
 * passes a length check at a web-handler image keyed by the text after the URI's last '=',
 * clearing its count and title. After the tiles, it shows a toast if the task expires within a
 * day, then calls NotifyComplete. The constructor hooks a debugger break onto unhandled exceptions
 * once per process.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Resources;
using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using System.Diagnostics;
using System.Net.NetworkInformation;

namespace LiveTileAgent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent constructor, initializes the UnhandledException handler
        /// </remarks>
        public ScheduledAgent()
        {
            // The static flag limits the subscription to the first agent instance; the handler is
            // attached through the dispatcher.
            if (!_classInitialized)
            {
                _classInitialized = true;
                // Subscribe to the managed exception handler
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// Code to execute on Unhandled Exceptions
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        /// <summary>
        /// Agent that runs a scheduled task
        /// </summary>
        /// <param name="task">
        /// The invoked task
        /// </param>
        /// <remarks>
        /// This method is called when a periodic or resource intensive task is invoked
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {
            foreach (ShellTile tile in ShellTile.ActiveTiles)
            {
                if (tile != null && tile.NavigationUri.OriginalString.Length > 5)
                {
                    try
                    {
                        StandardTileData stDataOne = new StandardTileData
                        {
                            BackgroundImage = new Uri(MakeImageURL(tile), UriKind.Absolute),
                            Count = 0,
                            Title = ""
                        };

                        // A null URL from MakeImageURL makes the Uri constructor throw, so the
                        // catch leaves that tile unchanged and the loop goes on.
                        tile.Update(stDataOne);
                    }
                    catch
                    {
                    }
                }
            }

            // Example: with expiration 20 hours away, now plus 24 hours is later, so the toast
            // asks the user to open the app.
            if (DateTime.Now.AddDays(1) > task.ExpirationTime)
            {
                SendToast("CASCADESKIER", "Open to refresh the live tile");
            }
            // Reached after the tile loop even if single tiles failed.
            NotifyComplete();
        }

        private void SendToast(string title, string txt)
        {
            ShellToast shellToast = new ShellToast();
            shellToast.Title = title;
            shellToast.Content = txt;
            shellToast.Show();
        }

        private string MakeImageURL(ShellTile tile)
        {
            // For "/Page.xaml?id=42" the split gives two parts and the id becomes "42"; a URI with
            // no '=' yields one part and null.
            string[] split = tile.NavigationUri.OriginalString.Split('=');

            if (split.Count() > 1)
            {
                return "http://tiles.example/gadget/icon/handler.ashx?id=" + split.Last();
            }
            return null;
        }
    }
}
