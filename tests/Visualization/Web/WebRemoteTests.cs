/*
 * Runs the player's web remote on loopback and drives it as a browser page would. The fixture
 * starts the web server on a free port with PlayerStandIn answering the player commands; each test
 * opens its own HubClient over SignalR long polling, calls hub methods and waits for the matching
 * IValneVelHub callbacks. Plain HTTP requests check the page and its scripts, the playlists JSON
 * and the cover files. One fixture serves the whole class, so the playlist and RequestsOnly carry
 * over between tests, which is why callbacks are matched by content and RequestsOnly is reset in
 * finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using LookupExtensions;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using VisualizationExtensions.WebController;
using WebRemoteExample;
using Xunit;

namespace Tests.Visualization.Web {
    /// <summary>
    /// The web remote on loopback as the player starts it (WebInfoProvider.StartWebServer), with the
    /// example's stand-in player answering the commands from its own small collection.
    /// </summary>
    public class WebRemoteFixture : IDisposable {
        public readonly string BaseUrl;
        public readonly PlayerStandIn Player;

        public WebRemoteFixture() {
            Tests.Lookups.LookupTestSupport.EnsureLogging();
            // The one port from FreePort is passed to PlayerInfo.Init, to the web server and into
            // BaseUrl, so all three agree.
            int port = RemoteHost.RemoteDevice.FreePort();
            // The example's images (Images\Albums\<id>\) are copied beside the tests.
            VisualizationExtensions.PlayerInfo.Instance.Init(new IntPtr(1), AppDomain.CurrentDomain.BaseDirectory, "", port);
            // PlayerStandIn is attached to WebInfoProvider.Instance before the server starts
            // accepting calls.
            Player = new PlayerStandIn(WebInfoProvider.Instance);
            WebInfoProvider.Instance.StartWebServer(new IntPtr(1), port);
            BaseUrl = $"http://127.0.0.1:{port}/";
        }

        public void Dispose() {
            // The server is stopped before the player it sends commands to is disposed.
            WebInfoProvider.Instance.StopWebServer();
            Player.Dispose();
        }
    }

    /// <summary>
    /// A page's side of the hub through SignalR's .NET client (long polling): calls its methods
    /// and collects the IValneVelHub callbacks.
    /// </summary>
    class HubClient : IDisposable {
        readonly HubConnection connection;
        readonly IHubProxy proxy;
        /// <summary>
        /// Filled on SignalR's threads as callbacks arrive and drained only by WaitFor on the test
        /// thread.
        /// </summary>
        readonly BlockingCollection<Tuple<string, JArray>> received = new BlockingCollection<Tuple<string, JArray>>();
        // Callbacks taken from received that no WaitFor has claimed yet.
        readonly List<Tuple<string, JArray>> unclaimed = new List<Tuple<string, JArray>>();

        public HubClient(string baseUrl) {
            connection = new HubConnection(baseUrl);
            proxy = connection.CreateHubProxy("ValneVelHub");
            // Every IValneVelHub method name gets a subscription, so any callback reaches received
            // tagged with that name.
            foreach (var method in typeof(IValneVelHub).GetMethods().Select(m => m.Name))
                proxy.Subscribe(method).Received += args => received.Add(Tuple.Create(method, new JArray(args)));
            // Waiting here means the first Call never runs before the connection is up.
            connection.Start(new LongPollingTransport()).Wait();
        }

        public void Call(string method, params object[] args) {
            // Blocks until the invocation completes; the callbacks it causes may still come later,
            // which is what WaitFor is for.
            proxy.Invoke(method, args).Wait();
        }

        /// <summary>
        /// The arguments of the first callback named method (and matching) not taken yet.
        /// </summary>
        public JArray WaitFor(string method, Func<JArray, bool> match = null) {
            // One 30 s deadline covers the whole wait, not each message.
            var until = DateTime.UtcNow.AddSeconds(30);
            while (true) {
                // Callbacks set aside by earlier waits are searched first, so one skipped by a
                // filter can still satisfy a later WaitFor.
                var found = unclaimed.FirstOrDefault(m => m.Item1 == method && (match == null || match(m.Item2)));
                if (found != null) {
                    unclaimed.Remove(found);
                    return found.Item2;
                }
                var left = until - DateTime.UtcNow;
                Tuple<string, JArray> next = null;
                // Fails with the method's name when the deadline has passed or nothing arrives in
                // the time left; otherwise the new callback joins unclaimed and the search
                // repeats.
                Assert.True(left > TimeSpan.Zero && received.TryTake(out next, left), "No " + method + " arrived.");
                unclaimed.Add(next);
            }
        }

        public void Dispose() {
            connection.Stop();
        }
    }

    public class WebRemoteTests : IClassFixture<WebRemoteFixture>, IDisposable {
        const int Add = 0, Request = 1, Play = 2, CancelRequest = 4, NowPlayingPlay = 5, NowPlayingRemove = 7;
        readonly WebRemoteFixture remote;
        readonly HubClient client;

        public WebRemoteTests(WebRemoteFixture remote) {
            this.remote = remote;
            client = new HubClient(remote.BaseUrl);
        }

        public void Dispose() {
            client.Dispose();
        }

        /// <summary>
        /// Reads one string field from each element of a JSON array.
        /// </summary>
        static string[] Names(JToken list, string field) => list.Select(t => (string)t[field]).ToArray();

        /// <summary>
        /// The song of a SongInfo or NextSongInfo callback (null when none).
        /// </summary>
        static string Song(JArray args) => (string)(args[0] as JObject)?["Name"];

        [Fact]
        public void ThePageIsServedAndBrowsesPagesAlbumsAndTracks() {
            using (var web = new WebClient()) {
                // The page with SignalR's JavaScript client (and jQuery) beside its own script.
                var page = web.DownloadString(remote.BaseUrl);
                // Each script must be referenced by the page under /WebController/ and also
                // download, since DownloadString throws on an error status.
                foreach (var script in new[] { "Scripts/jquery.min.js", "Scripts/jquery.signalR.min.js", "remote.js" }) {
                    Assert.Contains("/WebController/" + script, page);
                    web.DownloadString(remote.BaseUrl + "WebController/" + script);
                }
            }
            client.Call("RequestPages", "Artist", 0);
            // The list of pages is the second callback argument.
            var pages = client.WaitFor("ShowPages")[1];
            Assert.Equal(new[] { "Bill Evans", "Miles Davis", "The Beatles" }, Names(pages, "PageName"));
            // References carry the page name with spaces encoded as "+".
            Assert.Equal("/Page/Artist?page=The+Beatles", (string)pages[2]["Reference"]);

            // The artist goes in percent-encoded here, unlike the "+" form the page references
            // use.
            client.Call("RequestAlbums", "Artist", "The%20Beatles", "", 0);
            Assert.Equal(new[] { "Abbey Road", "Revolver" }, Names(client.WaitFor("ShowAlbums")[1], "AlbumTitle"));

            client.Call("RequestAlbumTracks", 1, "");
            var tracks = client.WaitFor("ShowTracks");
            Assert.Equal(new[] { "Come Together", "Something", "Here Comes the Sun" }, Names(tracks[1], "Name"));
            // The third argument reports the result type, which must be Full.
            Assert.Equal((int)ListResultType.Full, (int)tracks[2]);
        }

        [Fact]
        public void SearchFindsArtistsAlbumsAndTracks() {
            client.Call("ExecuteSearch", "davis", 10);
            var result = client.WaitFor("ShowSearchResults")[0];
            Assert.Equal(new[] { "Miles Davis" }, Names(result["CategoryList"], "PageName"));
            Assert.Equal(new[] { "Kind of Blue" }, Names(result["AlbumList"], "AlbumTitle"));
            Assert.Equal(new[] { "So What", "Freddie Freeloader", "Blue in Green" }, Names(result["TrackList"], "Name"));
        }

        [Fact]
        public void ASongIsRequestedIntoTheGuestsOwnListAndCancelled() {
            // A new GUID as the request list id gives this test a list of its own.
            var id = Guid.NewGuid().ToString("N");
            client.Call("DoTrackAction", Request, 1, 2, id);
            var list = client.WaitFor("UpdateRequestList")[0];
            Assert.Equal(id, (string)list["RequestListId"]);
            Assert.Equal(new[] { "Something" }, Names(list["TrackList"], "Name"));

            client.Call("DoTrackAction", CancelRequest, 1, 2, id);
            // Cancelling sends the same list again with no tracks.
            Assert.Empty(client.WaitFor("UpdateRequestList")[0]["TrackList"]);
        }

        [Fact]
        public void AddedAndPlayedAlbumsReachEveryClient() {
            // The second client connects before the actions so it can see what is broadcast to
            // every client.
            using (var other = new HubClient(remote.BaseUrl)) {
                client.Call("DoAlbumAction", Add, 4);
                Assert.Equal("Album added.", (string)client.WaitFor("ShowFeedback")[0]);
                // Matched by content, since the shared playlist may already hold tracks from other
                // tests and earlier updates may arrive first.
                other.WaitFor("UpdatePlaylist", a => Names(a[0]["TrackList"], "Name").Contains("My Foolish Heart"));

                client.Call("DoAlbumAction", Play, 3);
                other.WaitFor("SongInfo", a => Song(a) == "Taxman");
                other.WaitFor("NextSongInfo", a => Song(a) == "Eleanor Rigby");
            }
        }

        [Fact]
        public void NowPlayingSongsArePlayedAndRemoved() {
            client.Call("DoAlbumAction", Add, 2);
            var playlist = client.WaitFor("UpdatePlaylist", a => Names(a[0]["TrackList"], "Name").Contains("Freddie Freeloader"))[0];
            var tracks = Names(playlist["TrackList"], "Name");
            // LastIndexOf takes the most recently added copy, as the same album may have been
            // added before.
            var index = Array.LastIndexOf(tracks, "Freddie Freeloader");

            client.Call("DoPlaylistTrackAction", NowPlayingPlay, index);
            client.WaitFor("SongInfo", a => Song(a) == "Freddie Freeloader");

            client.Call("DoPlaylistTrackAction", NowPlayingRemove, index);
            // The removal is seen as a playlist update whose TrackCount is one less than before.
            client.WaitFor("UpdatePlaylist", a => (int)a[0]["TrackCount"] == tracks.Length - 1);
        }

        [Fact]
        public void PlaylistsAreListedOpenedAndPlayed() {
            client.Call("RequestRequestList", Guid.NewGuid().ToString("N"));
            client.WaitFor("UpdateRequestList");
            JToken playlists;
            using (var web = new WebClient())
                playlists = JObject.Parse(web.DownloadString(remote.BaseUrl + "Playlists"))["playlists"];
            // The Playlists endpoint returns JSON with lower-case field names and an integer
            // reference.
            Assert.Equal(new[] { "Party" }, Names(playlists, "playlistName"));
            var party = (int)playlists[0]["reference"];

            // The filter "sun" matches "Here Comes the Sun", so filtering ignores case.
            client.Call("RequestPlaylistTracks", party, "sun");
            Assert.Equal(new[] { "Here Comes the Sun" }, Names(client.WaitFor("ShowTracks")[1], "Name"));
            // An unknown reference answers with generic feedback instead of tracks.
            client.Call("RequestPlaylistTracks", 99, "");
            Assert.Equal("The player could not do this.", (string)client.WaitFor("ShowFeedback")[0]);

            client.Call("DoPlaylistAction", Play, party);
            client.WaitFor("SongInfo", a => Song(a) == "So What");
        }

        [Fact]
        public void CoversAreServedFromTheImagesFolderOnly() {
            client.Call("RequestAlbums", "Genre", "Jazz", "", 0);
            var thumbnail = (string)client.WaitFor("ShowAlbums")[1][0]["ThumbnailFile"];
            // The thumbnail URL names the album id and the cover's file name, with its space
            // encoded as "+".
            Assert.Equal("/CoverThumbnail?id=2&file=Front+Cover.png", thumbnail);
            using (var web = new WebClient()) {
                // The full-size cover: thumbnails need WPF imaging.
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Albums", "2", "Front Cover.png")),
                    web.DownloadData(remote.BaseUrl + thumbnail.Replace("Thumbnail?", "?").TrimStart('/')));
                // A file name that climbs out of the album folder must be refused with 403
                // Forbidden.
                var refused = Assert.Throws<WebException>(() => web.DownloadData(remote.BaseUrl + "Cover?id=2&file=../../../Tests.dll"));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
        }

        [Fact]
        public void RequestsOnlyRefusesPlayingButTakesRequests() {
            int commandsBefore;
            // The count taken before lets the check below look only at commands sent during this
            // test.
            lock (remote.Player.Commands)
                commandsBefore = remote.Player.Commands.Count;
            WebInfoProvider.Instance.RequestsOnly = true;
            try {
                client.Call("DoAlbumAction", Play, 1);
                Assert.Equal("Only requests are possible.", (string)client.WaitFor("ShowFeedback")[0]);
                var id = Guid.NewGuid().ToString("N");
                client.Call("DoTrackAction", Request, 2, 1, id);
                Assert.Equal(new[] { "So What" }, Names(client.WaitFor("UpdateRequestList")[0]["TrackList"], "Name"));
                // No Play may reach the player while RequestsOnly is set, though the request is
                // still taken.
                lock (remote.Player.Commands)
                    Assert.DoesNotContain("Play", remote.Player.Commands.Skip(commandsBefore));
            }
            finally {
                // Reset even when an assert fails, since the fixture is shared with the other
                // tests.
                WebInfoProvider.Instance.RequestsOnly = false;
            }
        }

        [Fact]
        public void TheModelCacheKeepsAListForTenMinutes() {
            var cache = new ModelCache<string, int>();
            cache.AddModelList("Artist", new[] { 1, 2 });
            Assert.Equal(new[] { 1, 2 }, cache.GetModelList("Artist"));
            // Reflection reaches the private cache list so the entry's Age can be moved back.
            var entry = ((List<ModelCacheEntry<string, int>>)typeof(ModelCache<string, int>)
                .GetField("cache", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(cache)).Single();
            // At 9 minutes old the list is still returned; at 11 minutes GetModelList gives null.
            entry.Age = DateTime.UtcNow.AddMinutes(-9);
            Assert.NotNull(cache.GetModelList("Artist"));
            entry.Age = DateTime.UtcNow.AddMinutes(-11);
            Assert.Null(cache.GetModelList("Artist"));
        }
    }
}
