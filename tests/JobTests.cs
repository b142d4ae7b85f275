/*
 * xUnit tests that drive the whole app on a simulated phone, one job each, through the PhoneTest
 * base. Each test changes the feed or stored files if it needs to, then launches the app and taps,
 * swipes, goes back and queues message-box answers. It then checks four things: the text dump of
 * the screen, what was printed (messages, browser, marketplace, toasts), the tiles, and the
 * requests the FeedServer received. Setting Server.Feed changes only what the next request gets
 * back, so a test sets it before Launch or before tapping refresh.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CascadeSkier.Helpers;
using CascadeSkier.Views;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace CascadeSkier.Tests
{
    /// <summary>Each job of the app, from the launch, as a person drives it.</summary>
    public class JobTests : PhoneTest
    {
        /// <summary>
        /// The main page shows this text when the feed request fails or the reply doesn't parse;
        /// three tests look for it.
        /// </summary>
        private const string ErrorText = "The snow report could not be loaded. Tap refresh to try again.";

        /// <summary>
        /// The screen dump starts each list item with "* ", so a line like "* Alpental | 27F | 4\"
        /// | 88\"" counts as one. The sample feed gives 11 of these.
        /// </summary>
        private static int ListItems(string screen)
        {
            return screen.Split('\n').Count(line => line.StartsWith("* "));
        }

        [Fact]
        public void EveryView_LoadsThroughLoadComponent()
        {
            Launch();
            Assembly app = typeof(App).Assembly;
            // Takes every embedded .xaml resource except App.xaml. Adding or removing a page
            // changes the expected count of 7.
            string[] views = app.GetManifestResourceNames().Where(name => name.EndsWith(".xaml") && name != "App.xaml").ToArray();
            Assert.Equal(7, views.Length);
            foreach (string view in views)
            {
                // Reads the x:Class of each view and builds that class on the phone's thread, so
                // its constructor loads its XAML. A view whose markup cannot be mapped throws
                // here.
                XAttribute className = XDocument.Load(app.GetManifestResourceStream(view)).Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
                Phone.Run(() => Activator.CreateInstance(app.GetType(className.Value)));
            }
        }

        [Fact]
        public void Launch_ShowsLoadingScreenThenListAndSchedulesTheAgent()
        {
            string loading = null;
            // Set before Launch so the screen is captured while the launch is still waiting,
            // before the resort list arrives.
            Phone.WhileWaiting = () => loading = Phone.Screen();
            Launch();
            Assert.Contains("background resources/LoadingPage.png", loading);
            Assert.Contains(((MainPage)Phone.Page).LoadingMessage, loading);
            Assert.Contains("background resources/Homepage.png", Phone.Screen());
            // The launch must have registered the background agent under this exact name; the
            // agent test below looks it up by it.
            Assert.NotNull(ScheduledActionService.Find("CascadeSkierAgent"));
        }

        [Fact]
        public void Conditions_ListTheFeedAndRefreshShowsEditsAndParseErrors()
        {
            Launch();
            string screen = Phone.Screen();
            Assert.Contains("Winter storm warning for the passes this weekend", screen);
            Assert.Contains("* Alpental | 27F | 4\" | 88\"", screen);
            Assert.Equal(11, ListItems(screen));
            Assert.DoesNotContain(ErrorText, screen);

            // Only Alpental's temperature changes in the new feed, so the refresh must have
            // fetched again for 12F to show.
            Server.Feed = SampleFeed.Replace("27F", "12F");
            Phone.Tap("refresh");
            Assert.Contains("* Alpental | 12F", Phone.Screen());

            // A reply that is not a feed shows the same error text as a failed request.
            Server.Feed = "not a feed";
            Phone.Tap("refresh");
            Assert.Contains(ErrorText, Phone.Screen());
        }

        [Fact]
        public void Conditions_FailedRequestShowsError()
        {
            // A null feed makes the server answer 404.
            Server.Feed = null;
            Launch();
            Assert.Contains(ErrorText, Phone.Screen());
        }

        [Fact]
        public void NewsLink_OpensInBrowser()
        {
            // With no feed loaded, tapping the news area opens nothing. After a refresh loads the
            // feed, tapping the headline opens its link.
            Server.Feed = null;
            Launch();
            Phone.Tap("spNews");
            // Printed clears what it returns, so the later check sees only output from after this
            // point.
            Assert.DoesNotContain("browser:", Printed());

            Server.Feed = SampleFeed;
            Phone.Tap("refresh");
            Phone.Tap("Winter storm warning for the passes this weekend");
            Assert.Contains("browser: http://news.skidata.example/storm", Printed());
        }

        [Fact]
        public void ResortPage_ShowsTheTappedResortOpensLinksAndKeepsItsIndex()
        {
            // The PartlyCloudy icon checked below comes from this swapped icon path.
            Server.Feed = SampleFeed.Replace("/images/bkn.png", "/images/pcloudy.png");
            Launch();
            Phone.Tap("Summit East");
            string screen = Phone.Screen();
            Assert.StartsWith("== ResortPage", screen);
            foreach (string line in new[] { "SUMMIT EAST", "26F", "Friday - 19|29", "image /CascadeSkier;component/Resources/icons/Snow.png", "60%",
                "Saturday - 19|29", "image /CascadeSkier;component/Resources/icons/PartlyCloudy.png", "image http://cams.skidata.example/summiteast.jpg", "* Lift status" })
                Assert.Contains(line, screen);
            // Only the tapped resort is on the page.
            Assert.DoesNotContain("SUMMIT WEST", screen);

            Phone.Tap("Lift status");
            Assert.Contains("browser: http://summiteast.example/lifts", Printed());

            // One swipe moves to the next resort, Crystal Mountain. The page is kept before Back
            // so its saved state can be read afterwards, and the test expects index 4 there.
            Phone.Swipe();
            Assert.Contains("CRYSTAL MOUNTAIN", Phone.Screen());
            ResortPage page = (ResortPage)Phone.Page;
            Phone.Back();
            Assert.Equal(4, page.LoadState<IndexWrapper>(MainPage.CurrentIndexKey).Index);
        }

        [Fact]
        public void ResortPage_HidesInactiveWebcamsAndSaysWhenThereAreNone()
        {
            Launch();
            // The test expects Mission to show neither mission.jpg nor the "No webcams" note. The
            // resort one swipe later shows the note.
            Phone.Tap("Mission");
            Assert.DoesNotContain("mission.jpg", Phone.Screen());
            Assert.DoesNotContain("No webcams", Phone.Screen());
            Phone.Swipe();
            Assert.Contains("No webcams", Phone.Screen());
        }

        [Fact]
        public void Filter_HidesAResortFromTheListAndLaterRefreshes()
        {
            Launch();
            // Filter mode asks before hiding a resort. Here the first answer is cancel, so the
            // resort stays and the question is printed as "Hide: " followed by its text.
            Phone.Tap("filter");
            Answers("cancel");
            Phone.Tap("Crystal Mountain");
            Assert.Contains("Hide: Hide Crystal Mountain?", Printed());
            Assert.Contains("Crystal Mountain", Phone.Screen());

            // With ok, the resort is hidden. It stays hidden after leaving filter mode and after a
            // refresh, leaving 10 of the 11 items.
            Answers("ok");
            Phone.Tap("Crystal Mountain");
            Phone.Back();
            Assert.DoesNotContain("* Crystal", Phone.Screen());
            Phone.Tap("refresh");
            Assert.DoesNotContain("* Crystal", Phone.Screen());
            Assert.Equal(10, ListItems(Phone.Screen()));
        }

        [Fact]
        public void Filter_HidingTheLastResortResetsTheList()
        {
            Launch();
            Phone.Tap("filter");
            // One ok is queued for each resort and every resort is tapped in turn. Hiding the last
            // one prints the warning and brings all 11 back.
            string[] names = MainPage.FilteredResortList.Select(resort => resort.FullName).ToArray();
            Answers(names.Select(name => "ok").ToArray());
            Phone.Tap(names);
            Assert.Contains("You must have at least one resort selected", Printed());
            Assert.Equal(11, ListItems(Phone.Screen()));
        }

        [Fact]
        public void LiveTiles_CheckingPinsTheResortAndUncheckingRemovesIt()
        {
            Launch();
            // In live-tile mode, checking a resort pins a tile whose link and image both carry its
            // id. Baker is 7 and Alpental is 1.
            Phone.Tap("live tile");
            Phone.Tap("Baker");
            Assert.Contains("tile /MainPage.xaml?id=7 image http://tiles.example/gadget/icon/handler.ashx?id=7", Phone.Tiles());
            Phone.Tap("Hurricane", "Alpental");
            Assert.Contains("tile /MainPage.xaml?id=1 image http://tiles.example/gadget/icon/handler.ashx?id=1", Phone.Tiles());

            // On reopening, Baker shows as checked, and unchecking it removes its tile.
            Phone.Back();
            Phone.Tap("live tile");
            Assert.Contains("* [x] Baker", Phone.Screen());
            Phone.Tap("Baker");
            Assert.DoesNotContain("id=7", Phone.Tiles());

            // Pinning still works with background agents switched off on the phone.
            Phone.BackgroundAgentsOn = false;
            Phone.Back();
            Phone.Tap("live tile");
            Phone.Tap("Baker");
            Assert.Contains("tile /MainPage.xaml?id=7", Phone.Tiles());
        }

        [Fact]
        public void NewsAlerts_RegisterTheCheckedResortsOnceAndAreRemembered()
        {
            Launch();
            Phone.Tap("live tile");
            Phone.Tap("Baker");
            // The second tap arrives while the first registration is still in flight. It only
            // prints the wait message, and Single checks that one register request reached the
            // server.
            Phone.Tap("News alerts", "News alerts");
            Assert.Contains("Please wait for the current registration process to complete.", Printed());
            string registration = Server.Requests.Single(request => request.Contains("register"));
            Assert.Contains("toast=True", registration);
            Assert.Contains("resorts=7", registration);
            Assert.Contains("News alerts are on.", Phone.Screen());

            Phone.Back();
            Phone.Tap("live tile");
            Assert.Contains("[x] News alerts", Phone.Screen());
        }

        [Fact]
        public void Agent_UpdatesPinnedTilesAndWarnsBeforeTheTaskExpires()
        {
            Launch();
            // A resort tile is created directly, as if pinned earlier. One agent run must set its
            // image from the tile handler, with no toast.
            ShellTile.Create(new Uri("/MainPage.xaml?id=5", UriKind.Relative), new StandardTileData());
            Phone.RunAgent();
            Assert.Contains("tile /MainPage.xaml?id=5 image http://tiles.example/gadget/icon/handler.ashx?id=5", Phone.Tiles());
            Assert.DoesNotContain("toast:", Printed());

            // Moving the agent's expiration to 12 hours away makes the next run toast the warning.
            ScheduledActionService.Find("CascadeSkierAgent").ExpirationTime = DateTime.Now.AddHours(12);
            Phone.RunAgent();
            Assert.Contains("toast: CASCADESKIER: Open to refresh the live tile", Printed());
        }

        [Fact]
        public void Help_LinkOpensInBrowser()
        {
            Launch();
            Phone.Tap("help");
            Phone.Tap("www.nwac.us");
            Assert.Contains("browser: http://www.nwac.us/", Printed());
        }

        [Fact]
        public void About_ShowsTheManifestVersionAndOpensLinksAndReview()
        {
            Launch();
            Phone.Tap("about");
            // The about page shows the version taken from the manifest.
            Assert.Contains("version 1.0.0.0", Phone.Screen());
            Phone.Tap("blog.seattlepi.com/ski", "review");
            string printed = Printed();
            Assert.Contains("browser: http://blog.seattlepi.com/ski", printed);
            Assert.Contains("marketplace: review this app", printed);
        }

        [Fact]
        public void NewVersion_RemovesPinnedResortTilesAndSaysWhy()
        {
            // A stored older version makes the launch remove the pinned resort tile and say why.
            // One tile is expected to remain.
            WriteStoreFile("VersionInfo.txt", "0.9.0.0");
            ShellTile.Create(new Uri("/MainPage.xaml?id=3", UriKind.Relative), new StandardTileData());
            Launch();
            Assert.Contains("A bug in the last version", Printed());
            Assert.Single(ShellTile.ActiveTiles);
        }

        [Fact]
        public void FiftiethLoad_OffersAReview()
        {
            // A stored load count of 50 makes this launch offer a review, and the queued ok
            // accepts it.
            WriteStoreFile("LoadCount.txt", "50");
            Answers("ok");
            Launch();
            Assert.Contains("marketplace: review this app", Printed());
        }
    }
}
