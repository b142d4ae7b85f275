using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Notification;

namespace CascadeSkier.Helpers
{
    /// <summary>
    /// Registers the phone's push channel for news alerts with the app's server and keeps the last
    /// subscription in isolated storage. Progress is reported through PushSetupEvent; the end,
    /// successful or not, through PushSetupCompleteEvent.
    /// </summary>
    public class PushNotifications
    {
        public static string RegisterURL = "http://skidata.example/gadget/data/register.ashx";
        private static string ChannelName = "CascadeSkierChannel";
        private static string SubscriptionFilename = "Subscription.txt";

        public delegate void PushSetupEventHandler(object sender, PushSetupEventArgs e);
        public delegate void PushSetupCompleteHandler(object sender, EventArgs e);

        public event PushSetupEventHandler PushSetupEvent;
        public event PushSetupCompleteHandler PushSetupCompleteEvent;

        bool Tile;
        bool Toast;
        int[] ResortIDs;

        /// <summary>
        /// The subscription last stored: channel URI, tile and toast flags, resort IDs. Empty, false
        /// and none where nothing is stored.
        /// </summary>
        public void GetCurrentSubscription(out string channelUri, out bool tile, out bool toast, out int[] resortIDs)
        {
            channelUri = "";
            tile = false;
            toast = false;
            resortIDs = new int[0];

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(SubscriptionFilename))
                    return;

                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(SubscriptionFilename, FileMode.Open, store))
                {
                    using (StreamReader reader = new StreamReader(isfs))
                    {
                        channelUri = reader.ReadLine();
                        tile = bool.Parse(reader.ReadLine());
                        toast = bool.Parse(reader.ReadLine());
                        resortIDs = reader.ReadLine().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Finds or opens the channel, binds it to tile and toast as the flags say, and once it has
        /// its URI registers that URI, the flags and the resorts with the server.
        /// </summary>
        public void SetUp(bool tile, bool toast, int[] resortIDs)
        {
            Tile = tile;
            Toast = toast;
            ResortIDs = resortIDs;

            Report("Opening the notification channel...");
            HttpNotificationChannel channel = HttpNotificationChannel.Find(ChannelName);
            if (channel == null)
            {
                channel = new HttpNotificationChannel(ChannelName);
                channel.ChannelUriUpdated += (sender, e) => Register(e.ChannelUri);
                channel.ErrorOccurred += (sender, e) => Complete("News alert setup failed: " + e.Message);
                channel.Open();
            }

            if (toast && !channel.IsShellToastBound)
                channel.BindToShellToast();
            else if (!toast && channel.IsShellToastBound)
                channel.UnbindToShellToast();

            if (tile && !channel.IsShellTileBound)
                channel.BindToShellTile();
            else if (!tile && channel.IsShellTileBound)
                channel.UnbindToShellTile();

            // A channel opened before already has its URI; a new one gets it in ChannelUriUpdated.
            if (channel.ChannelUri != null)
                Register(channel.ChannelUri);
        }

        private void Register(Uri channelUri)
        {
            Report("Registering with the server...");
            string url = RegisterURL + "?uri=" + Uri.EscapeDataString(channelUri.ToString()) + "&tile=" + Tile + "&toast=" + Toast
                + "&resorts=" + string.Join(",", ResortIDs);

            WebHelper.GetURL(url,
                result =>
                {
                    Save(channelUri.ToString());
                    Complete(Toast ? "News alerts are on." : "News alerts are off.");
                },
                exception => Complete("News alert setup failed: " + exception.Message),
                null);
        }

        private void Save(string channelUri)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (IsolatedStorageFileStream isfs = new IsolatedStorageFileStream(SubscriptionFilename, FileMode.Create, store))
                {
                    using (StreamWriter writer = new StreamWriter(isfs))
                    {
                        writer.WriteLine(channelUri);
                        writer.WriteLine(Tile);
                        writer.WriteLine(Toast);
                        writer.WriteLine(string.Join(",", ResortIDs));
                    }
                }
            }
        }

        private void Report(string text)
        {
            if (PushSetupEvent != null)
                PushSetupEvent(this, new PushSetupEventArgs(text));
        }

        private void Complete(string text)
        {
            Report(text);
            if (PushSetupCompleteEvent != null)
                PushSetupCompleteEvent(this, EventArgs.Empty);
        }
    }
}
