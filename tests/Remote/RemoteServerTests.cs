/*
 * Runs the remote-control server end to end against the example music host over local HTTP. The
 * RemoteServer fixture starts the host and initialises the server with its pairings file kept in a
 * private folder. It then pairs a remote: a login request is sent first and waits, StartPairing
 * opens the pass code dialog on the UI thread, and the fixture types the device's pass code into
 * it. The login reply then yields the session id that later requests carry. xUnit shares one
 * fixture across all tests in RemoteServerTests, so they all act on one host and each sets up the
 * queue it checks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Melloware.DACP;
using RemoteExtensions;
using RemoteHost;
using Xunit;

namespace Tests.Remote {
    /// <summary>
    /// The server as the player runs it: Init without a licence code, the example's host answering
    /// the commands, and a stand-in remote paired through StartPairing's pass code dialog.
    /// </summary>
    public class RemoteServer : IDisposable {
        public readonly APTunesInterface Remote = new APTunesInterface();
        public readonly MusicHost Host;
        public readonly RemoteDevice Device;
        public readonly int Port;
        /// <summary>
        /// The session id taken from the login's mlid, which Get appends to every request unless
        /// session is false.
        /// </summary>
        public readonly long Session;
        /// <summary>
        /// Holds the covers, the log and the pairings file; Dispose deletes it with all its
        /// contents.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "RemoteTests-" + Guid.NewGuid().ToString("N"));

        public RemoteServer() {
            // A random value in the high bits and a fixed value in the low 16 bits form the
            // pairing guid, which the login sends as 16 hex digits.
            ulong guid = (ulong)new Random().Next() << 16 | 0x7E57;
            // A remote that already offers pairing when the server starts.
            Device = new RemoteDevice("Test phone", guid, "4321");
            // A free port is put into the static DACPServer.PORT before Init, and Port reads it
            // back only after Init has run.
            DACPServer.PORT = RemoteDevice.FreePort();
            Host = new MusicHost(Remote, Path.Combine(folder, "covers"));
            Host.Start();
            // The pairings file goes under the user's application data folder (XDG_CONFIG_HOME
            // under Mono), which Init reads once: here the test's folder, not the home folder.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try {
                Remote.Init(new IntPtr(1), Path.Combine(folder, "remote.log"), "");
            } finally {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            }
            Port = DACPServer.PORT;
            // The login waits for the pairing that follows.
            var login = Task.Run(() => Get("/login?pairing-guid=0x" + guid.ToString("X16"), false));
            // StartPairing runs on the UI thread because it shows a form; this task completes once
            // the dialog has been closed.
            var pairing = UiThread.Run(() => { Remote.StartPairing(Device.Service.Name); return true; });
            DACPPairingForm dialog = null;
            // Polls the open forms every 20 ms for up to 500 tries, about 10 seconds; if the
            // dialog never appears, dialog stays null and the Invoke below throws, failing the
            // fixture.
            for (int i = 0; i < 500 && dialog == null; i++, Thread.Sleep(20))
                dialog = Application.OpenForms.OfType<DACPPairingForm>().FirstOrDefault();
            // The pass code is typed and the dialog accepted on the dialog's own thread through
            // Invoke.
            dialog.Invoke((Action)(() => {
                dialog.Controls.OfType<TextBox>().Single().Text = Device.PassCode;
                dialog.DialogResult = DialogResult.OK;
            }));
            pairing.Wait();
            // The login reply must carry exactly one mlid; Single throws if there is none or more
            // than one.
            Session = Dmap.Numbers(login.Result.Body, "mlid").Single();
        }

        /// <summary>
        /// Returns the status and the body. Error statuses arrive as a WebException that carries a
        /// response, and they are returned with an empty body instead of being thrown; failures
        /// with no response still throw.
        /// </summary>
        public (int Status, byte[] Body) Get(string path, bool session = true) {
            // For example, /databases becomes /databases?session-id=N, while a path that already
            // has a query gets &session-id=N.
            if (session) path += (path.Contains("?") ? "&" : "?") + "session-id=" + Session;
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + path);
            request.UserAgent = "Remote/1.0";
            request.AutomaticDecompression = DecompressionMethods.GZip;
            // Lets up to 10 connections to this endpoint be open at once, so a held request such
            // as the waiting status poll does not block the next one.
            request.ServicePoint.ConnectionLimit = 10;
            try {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var body = new MemoryStream()) {
                    response.GetResponseStream().CopyTo(body);
                    return ((int)response.StatusCode, body.ToArray());
                }
            } catch (WebException e) when (e.Response is HttpWebResponse response) {
                return ((int)response.StatusCode, new byte[0]);
            }
        }

        public void Dispose() {
            Remote.Shutdown();
            Host.Stop();
            Device.Dispose();
            Directory.Delete(folder, true);
        }
    }

    public class RemoteServerTests : IClassFixture<RemoteServer> {
        readonly RemoteServer server;
        MusicHost Host => server.Host;

        public RemoteServerTests(RemoteServer server) {
            this.server = server;
        }

        /// <summary>
        /// Requests that return data must answer 200; Control expects 204, the status for commands
        /// answered with no content.
        /// </summary>
        byte[] Get(string path) {
            var reply = server.Get(path);
            Assert.Equal(200, reply.Status);
            return reply.Body;
        }

        void Control(string path) {
            Assert.Equal(204, server.Get(path).Status);
        }

        /// <summary>
        /// Clears the queue first so the album replaces it. index is the zero-based track to start
        /// at: PlayAlbum(3, 1) queues album 3's three tracks and sets Host.Index to 1.
        /// </summary>
        void PlayAlbum(int albumId, int index) {
            Control("/ctrl-int/1/cue?command=clear");
            Control($"/ctrl-int/1/cue?command=play&query='daap.songalbumid:{albumId}'&index={index}&sort=album");
        }

        [Fact]
        public void PairsLogsInAndServesTheDatabase() {
            Assert.Equal("Active", server.Remote.Status);
            Assert.Equal(server.Device.Service.Name + "=Test phone", server.Remote.PairingDeviceList);
            var database = Get("/databases");
            Assert.Equal(new[] { "ValneVel" }, Dmap.Strings(database, "minm"));
            // mctc, the container count, must equal the number of playlists the host holds.
            Assert.Equal(Host.Playlists.Count, Dmap.Numbers(database, "mctc").Single());
            Assert.Equal("127.0.0.1", server.Remote.ConnectedDeviceList);
        }

        [Fact]
        public void BrowsesArtistsGenresCollectionsAlbumsAndTracks() {
            var groups = Get("/databases/10/groups?meta=dmap.itemname&type=music&group-type=artists");
            // agac and mimc are read at the artist's minm index, which relies on every group item
            // carrying each of these tags once and in the same order.
            int lanterns = Dmap.Strings(groups, "minm").IndexOf("The Lanterns");
            Assert.Equal(2, Dmap.Numbers(groups, "agac")[lanterns]);
            Assert.Equal(6, Dmap.Numbers(groups, "mimc")[lanterns]);
            Assert.Equal(new[] { "Rock", "Electronic", "Folk", "Pop", "Metal", "Jazz", "Talk" },
                Dmap.Strings(Get("/databases/10/browse/genres"), "mlit"));
            // The host's collections stand under composers, in the composer list.
            var composers = Get("/databases/10/browse/composers");
            // Each abcp item is parsed again with abcp as its parent, so its mlit entries come
            // back as names rather than being opened as containers.
            Assert.Equal(new[] { "Favourites", "Road", "Live", "Radio" }, Dmap.Items(composers).Where(i => i.Key == "abcp")
                .SelectMany(i => Dmap.Items(i.Value, "abcp")).Select(i => System.Text.Encoding.UTF8.GetString(i.Value)));
            Assert.Equal(new[] { "Northern Wires", "Night Shift", "Iron Garden", "Glass Canyon", "River Songs" },
                Dmap.Strings(Get("/databases/10/groups?type=music&group-type=albums&query='daap.songcomposer:Road'"), "minm"));
            // Audiobooks (media kind 8) are the host's albums of type AudioBooksReplacer ("Bootleg").
            Assert.Equal(new[] { "Live at the Dock" },
                Dmap.Strings(Get("/databases/10/groups?type=music&group-type=albums&query='com.apple.itunes.mediakind:8'"), "minm"));

            Assert.Equal(new[] { "Blue Harbour", "Live at the Dock" }, Dmap.Strings(
                Get("/databases/10/groups?type=music&group-type=albums&sort=album&query='daap.songartist:The Lanterns'"), "minm"));
            // Sorted by album, album 1's tracks keep item ids 1001 to 1003 and container item ids
            // 1 to 3; sorted by name, their order becomes alphabetical.
            var tracks = Get("/databases/10/items?type=music&sort=album&query='daap.songalbumid:1'");
            Assert.Equal(new[] { "Tide", "Pier Lights", "Harbour Wall" }, Dmap.Strings(tracks, "minm"));
            Assert.Equal(new long[] { 1001, 1002, 1003 }, Dmap.Numbers(tracks, "miid"));
            Assert.Equal(new long[] { 1, 2, 3 }, Dmap.Numbers(tracks, "mcti"));
            Assert.Equal(new[] { "Harbour Wall", "Pier Lights", "Tide" },
                Dmap.Strings(Get("/databases/10/items?type=music&sort=name&query='daap.songalbumid:1'"), "minm"));
        }

        [Fact]
        public void Searches() {
            Assert.Equal(new[] { "Pier Lights (live)" },
                Dmap.Strings(Get("/databases/10/items?type=music&sort=name&query=('dmap.itemname:*pier*'+'dmap.itemname:*live*')"), "minm"));
            Assert.Equal(new[] { "Night Shift" },
                Dmap.Strings(Get("/databases/10/groups?type=music&group-type=albums&query='daap.songalbum:*night*'"), "minm"));
        }

        [Fact]
        public void QueuesAndPlaysTracksAndPlaylists() {
            PlayAlbum(3, 1);
            Assert.Equal(new[] { "Harvest", "Copper Fields", "Old Mill" }, Host.Queue.Select(t => t.Name));
            Assert.Equal(1, Host.Index);
            Assert.Equal("Playing", Host.PlayState);
            // add appends item 5002 to the end of the queue, where it shows up as the fourth Now
            // Playing entry.
            Control("/ctrl-int/1/cue?command=add&query='dmap.itemid:5002'");
            var nowPlaying = Get("/ctrl-int/1/items");
            Assert.Equal(new[] { "Harvest", "Copper Fields", "Old Mill", "Rainy Sunday" }, Dmap.Strings(nowPlaying, "minm"));
            Assert.Equal(new long[] { 1, 2, 3, 4 }, Dmap.Numbers(nowPlaying, "mcti"));
            // Now Playing (99999997), item 3.
            Control("/ctrl-int/1/playspec?database-spec='dmap.persistentid:0xa'&container-spec='dmap.persistentid:0x5f5e0fd'&container-item-spec='dmap.containeritemid:0x3'");
            // containeritemid counts from 1, so 0x3 selects the third queued track, Old Mill.
            Assert.Equal("Old Mill", Host.Queue[Host.Index].Name);
            // The playlist Road Trip (1), item 2.
            Control("/ctrl-int/1/playspec?database-spec='dmap.persistentid:0xa'&container-spec='dmap.persistentid:0x1'&container-item-spec='dmap.containeritemid:0x2'");
            // Playing from a playlist replaces the queue with that playlist's tracks, and
            // containeritemid 2 gives Host.Index 1.
            Assert.Equal(Host.Playlists[1].Tracks, Host.Queue);
            Assert.Equal(1, Host.Index);
        }

        [Fact]
        public void ControlsPlayback() {
            PlayAlbum(2, 0);
            // Album 2 was started at index 0, so nextitem moves the host to index 1.
            Control("/ctrl-int/1/nextitem");
            Assert.Equal(1, Host.Index);
        }

        [Fact]
        public async Task AWaitingStatusPollReturnsWhenPlaybackPauses() {
            PlayAlbum(5, 0);
            var status = Get("/ctrl-int/1/playstatusupdate?revision-number=1");
            // The assertions show caps as 4 while playing and 3 after a pause.
            Assert.Equal(4, Dmap.Numbers(status, "caps").Single());
            // The second poll sends the cmsr revision from the first poll, so the server holds the
            // reply until the state changes.
            var waiting = Task.Run(() => Get("/ctrl-int/1/playstatusupdate?revision-number=" + Dmap.Numbers(status, "cmsr").Single()));
            // The poll must still be pending after 500 ms, which proves it waits rather than
            // answering at once.
            Assert.NotSame(waiting, await Task.WhenAny(waiting, Task.Delay(500)));
            Control("/ctrl-int/1/pause");
            Assert.Equal(3, Dmap.Numbers(await waiting, "caps").Single());
        }

        [Fact]
        public void SetsAndReadsProperties() {
            PlayAlbum(1, 0);
            Control("/ctrl-int/1/setproperty?dmcp.volume=35.000000");
            // A message that answers no command is not taken as the next command's reply.
            server.Remote.HandleNotification("<ValneVelReply id=\"Error\" />");
            // The 35.000000 sent through setproperty reads back as the integer 35 in cmvo.
            Assert.Equal(35, Dmap.Numbers(Get("/ctrl-int/1/getproperty?properties=dmcp.volume"), "cmvo").Single());
            Control("/ctrl-int/1/setproperty?dacp.shufflestate=1");
            Control("/ctrl-int/1/setproperty?dacp.repeatstate=2");
            Control("/ctrl-int/1/setproperty?dacp.playingtime=12500");
            // playingtime is in milliseconds, so 12500 becomes a Host.Position of 12.5 seconds.
            Assert.Equal(12.5, Host.Position);
            var state = Get("/ctrl-int/1/getproperty?properties=dacp.playerstate,dacp.nowplaying");
            Assert.Equal(new long[] { 4, 1, 1 }, new[] { "caps", "cash", "carp" }.Select(tag => Dmap.Numbers(state, tag).Single()));
            Assert.Equal("Tide", Dmap.Strings(state, "cann").Single());
            // cant is the time that remains: the 180000 ms length of Tide less the 12500 ms
            // position, which is 167500.
            Assert.Equal(180000 - 12500, Dmap.Numbers(state, "cant").Single());

            Assert.Equal(0, Dmap.Numbers(Get("/databases/10/items?type=music&sort=name&query=('dmap.itemname:*tide*')"), "asur").Single());
            // 0x3e9 is item 1001, Tide. The rating 80 is stored by the host as 8 and reported as
            // 80 in asur, both from a search and from the album list.
            Control("/ctrl-int/1/setproperty?dacp.userrating=80&item-spec='dmap.itemid:0x3e9'");
            Assert.Equal(8, Host.Albums[0].Tracks[0].Rating);
            Assert.Equal(80, Dmap.Numbers(Get("/databases/10/items?type=music&sort=name&query=('dmap.itemname:*tide*')"), "asur").Single());
            Assert.Equal(80, Dmap.Numbers(Get("/databases/10/items?type=music&sort=album&query='daap.songalbumid:1'"), "asur")[0]);

            Control("/ctrl-int/1/setproperty?dacp.fullscreen=1");
            Control("/ctrl-int/1/setproperty?dacp.visualizer=1");
            Assert.Equal(("Fullscreen", "Active"), (Host.VideoState, Host.SlideShowState));
            Assert.Equal("Computer", Dmap.Strings(Get("/ctrl-int/1/getspeakers"), "minm").Single());
        }

        [Fact]
        public void EditsPlaylists() {
            var lists = Dmap.Strings(Get("/databases/10/containers?meta=dmap.itemname,dmap.itemcount,dmap.itemid,dmap.persistentid,daap.baseplaylist"), "minm");
            Assert.Equal("My Requests", lists[0]);
            Assert.Contains("Road Trip", lists);
            Assert.Contains("Now Playing", lists);

            // Creating a playlist returns its new id in miid, and that id is also its key in
            // Host.Playlists.
            int id = (int)Dmap.Numbers(Get("/databases/10/edit?action=add&edit-params='dmap.itemname:Party'"), "miid").Single();
            Assert.Equal("Party", Host.Playlists[id].Name);
            // 0x7d1 is track 2001, giving [2001]. Adding album 3 gives [2001, Harvest, Copper
            // Fields, Old Mill]. Moving entry 3 to 0 puts Old Mill first, and removing container
            // item 2 drops 2001, which leaves the asserted list.
            Get($"/databases/10/containers/{id}/edit?action=add&edit-params='dmap.itemid:0x7d1'");
            Get($"/databases/10/containers/{id}/edit?action=add&edit-params='daap.songalbumid:0x3'");
            Get($"/databases/10/containers/{id}/edit?action=move&edit-params='edit-param.move-pair:3,0'");
            Get($"/databases/10/containers/{id}/edit?action=remove&edit-params='dmap.containeritemid:2'");
            var tracks = Get($"/databases/10/containers/{id}/items?meta=dmap.itemname&type=music");
            Assert.Equal(new[] { "Old Mill", "Harvest", "Copper Fields" }, Dmap.Strings(tracks, "minm"));
            // After the edits the container item ids are numbered 1 to 3 again.
            Assert.Equal(new long[] { 1, 2, 3 }, Dmap.Numbers(tracks, "mcti"));
            Get($"/databases/10/edit?action=remove&edit-params='dmap.itemid:{id}'");
            Assert.False(Host.Playlists.ContainsKey(id));
        }

        [Fact]
        public void SendsArtwork() {
            // Artwork is scaled to the requested mw by mh, both for an album group and for a
            // single item.
            using (var cover = Image.FromStream(new MemoryStream(Get("/databases/10/groups/4/extra_data/artwork?mw=64&mh=64&group-type=albums"))))
                Assert.Equal(new Size(64, 64), cover.Size);
            using (var cover = Image.FromStream(new MemoryStream(Get("/databases/10/items/4002/extra_data/artwork?mw=32&mh=32"))))
                Assert.Equal(new Size(32, 32), cover.Size);
            PlayAlbum(6, 0);
            // Album 6 is Host.Albums[5]. The centre pixel of the scaled now-playing cover must
            // match the top-left pixel of the original cover, which holds only where the cover has
            // the same colour at both points.
            using (var expected = new Bitmap(Host.Albums[5].FrontCover))
            using (var cover = new Bitmap(new MemoryStream(Get("/ctrl-int/1/nowplayingartwork?mw=100&mh=100"))))
                Assert.Equal(expected.GetPixel(0, 0), cover.GetPixel(50, 50));
        }

        [Fact]
        public void RefusesControlWithoutPermission() {
            PlayAlbum(8, 0);
            Get("/databases");
            Get("/databases/10/containers?meta=dmap.itemname,daap.baseplaylist");
            // The remote's own request list is found by its name, which is built from the remote's
            // address, 127.0.0.1.
            int requests = Host.Playlists.Single(p => p.Value.Name == "#requestlist#.127.0.0.1").Key;
            server.Remote.SetPlayControlPermissions(Permission.One, "10.0.0.9");
            try {
                Control("/ctrl-int/1/playpause");
                Control("/ctrl-int/1/setproperty?dmcp.volume=5");
                Assert.Equal("Playing", Host.PlayState);
                Assert.NotEqual(5, Host.Volume);
                // Without play control a track goes to the remote's own request list only.
                Control("/ctrl-int/1/cue?command=add&query='dmap.itemid:1003'");
                // The queue keeps album 8's three tracks, while the added track lands at the end
                // of the request list.
                Assert.Equal(3, Host.Queue.Count);
                Assert.Equal("Harbour Wall", Host.Playlists[requests].Tracks.Last().Name);
                server.Remote.SetPlayControlPermissions(Permission.One, "127.0.0.1");
                Control("/ctrl-int/1/playpause");
                Assert.Equal("Paused", Host.PlayState);
            } finally {
                // Everyone is restored in finally because the fixture's server is shared with the
                // other tests.
                server.Remote.SetPlayControlPermissions(Permission.Everyone, "");
            }
        }

        [Fact]
        public void CapsHoldWithoutALicenceCode() {
            // 11 artists, 12 albums and 12 rock tracks: at most 10 of each.
            Assert.Equal(10, Dmap.Strings(Get("/databases/10/browse/artists?filter='daap.songartist!:'"), "mlit").Count);
            Assert.Equal(10, Dmap.Strings(Get("/databases/10/groups?type=music&group-type=albums"), "minm").Count);
            Assert.Equal(10, Dmap.Strings(Get("/databases/10/items?type=music&query='daap.songgenre:Rock'"), "minm").Count);
        }
    }
}
