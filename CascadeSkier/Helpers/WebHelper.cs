using System;
using System.Net;

namespace CascadeSkier.Helpers
{
    public class WebHelper
    {
        /// <summary>
        /// Fetches the URL as text. WebClient raises its completion on the thread that started it,
        /// so result or error runs on the UI thread.
        /// </summary>
        public static void GetURL(string url, Action<string> result, Action<Exception> error, object state)
        {
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                if (e.Error != null)
                    error(e.Error);
                else
                    result(e.Result);
            };
            client.DownloadStringAsync(new Uri(url), state);
        }
    }
}
