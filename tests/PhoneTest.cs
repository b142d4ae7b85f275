using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CascadeSkier.Helpers;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CascadeSkier.Tests
{
    /// <summary>
    /// A new phone, the app's storage empty, the app's server a FeedServer of the test's own serving
    /// the sample feed. What the app prints (messages, browser, toasts) is kept for Printed.
    /// </summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// Read once for all tests from feed.txt beside the test assembly.
        /// </summary>
        protected static readonly string SampleFeed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "feed.txt"));
        protected readonly Phone Phone = new Phone();
        protected readonly FeedServer Server = new FeedServer(SampleFeed);
        private readonly StringWriter output = new StringWriter();

        protected PhoneTest()
        {
            // Deletes files left by earlier tests, such as VersionInfo.txt or LoadCount.txt, so
            // each launch starts as a first run.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames())
                    store.DeleteFile(file);
            }
            // These static lists outlive a test. Nulling them makes the next launch rebuild them
            // from the feed.
            MainPage.FilteredResortList = null;
            MainPage.MasterResortList = null;
            CurrentData.ConfigURL = Server.Url + "gadget/data/datahandler.ashx";
            PushNotifications.RegisterURL = Server.Url + "gadget/data/register.ashx";
            Console.SetOut(output);
            // Starts with no queued answers.
            Answers();
        }

        protected void Launch()
        {
            Phone.Launch(typeof(App));
        }

        /// <summary>The answers to the next message boxes.</summary>
        protected static void Answers(params string[] answers)
        {
            // One answer per line, in order. For example ("cancel", "ok") becomes "cancel\nok",
            // and each message box takes the next line.
            Console.SetIn(new StringReader(string.Join("\n", answers)));
        }

        protected string Printed()
        {
            string printed = output.ToString();
            // Clearing makes each call return only what was printed since the previous call.
            output.GetStringBuilder().Clear();
            return printed;
        }

        protected static void WriteStoreFile(string path, string line)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(path, FileMode.Create, store)))
                writer.WriteLine(line);
        }

        public void Dispose()
        {
            Server.Dispose();
            // Gives the real standard output back, with AutoFlush so nothing stays buffered.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }
    }

    /// <summary>
    /// Answers each request with Feed, or 404 while Feed is null; keeps each request's path and query.
    /// </summary>
    public sealed class FeedServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly List<string> Requests = new List<string>();
        public string Feed;

        public FeedServer(string feed)
        {
            Feed = feed;
            // Binding to port 0 lets the system pick a free port. The probe is then stopped so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            // Requests are served on a background thread, so it won't keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Throws once Dispose has closed the listener, which ends this loop and the
                    // thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Locked because requests are added on this thread while the tests read the list.
                lock (Requests)
                    Requests.Add(context.Request.Url.PathAndQuery);
                // Feed is read for each request, so a change a test makes applies from the next
                // request on.
                if (Feed == null)
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    byte[] body = Encoding.UTF8.GetBytes(Feed);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
