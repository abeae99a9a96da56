using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LookupExample;
using LookupExtensions;
using LookupServices;
using Tests.Lookups;
using Xunit;

namespace Tests.LookupServices {
    // One replacement server for all lookup jobs, on a free loopback port; the lookups reach it
    // through their own proxy setting, https:// hosts as the example host sends them.
    public sealed class LookupServicesFixture : IDisposable {
        /// <summary>
        /// Shared by every test in the collection. Its Port is passed to each Init.
        /// </summary>
        public LookupServer Server { get; } = new LookupServer();

        public LookupServicesFixture() {
            // Logging is set up before any lookup runs and logs.
            LookupTestSupport.EnsureLogging();
            Server.Start();
            LookupExample.Program.RedirectHttps();
        }

        public void Dispose() {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Every test class in this collection shares one fixture instance, and xUnit runs the tests of
    /// a collection one at a time. Shared settings such as Trace and OfflineHosts rely on that.
    /// </summary>
    [CollectionDefinition("LookupServices")]
    public class LookupServicesCollection : ICollectionFixture<LookupServicesFixture> { }

    public abstract class LookupServicesTestBase {
        /// <summary>
        /// The test artist's MusicBrainz id in its hyphenated form. One test strips the hyphens so
        /// that it no longer counts as an id.
        /// </summary>
        protected const string HarbourMbid = "6b2f1c3a-4d5e-4f60-8a71-92b3c4d5e6f1";
        protected readonly LookupServer server;

        protected LookupServicesTestBase(LookupServicesFixture fixture) {
            server = fixture.Server;
        }

        /// <summary>
        /// Points the lookup at the server as its proxy, with empty credentials, and returns it so
        /// a call can follow at once.
        /// </summary>
        protected T Init<T>(T lookup) where T : AlbumLookup {
            lookup.Init("127.0.0.1", server.Port, "", "");
            return lookup;
        }

        protected T InitArtist<T>(T lookup) where T : ArtistLookup {
            lookup.Init("127.0.0.1", server.Port, "", "");
            return lookup;
        }

        /// <summary>
        /// This lookup also takes a key as its fifth argument.
        /// </summary>
        protected EchoNestArtistLookup EchoNest() {
            var lookup = new EchoNestArtistLookup();
            lookup.Init("127.0.0.1", server.Port, "", "", "TEST_ECHONEST_KEY");
            return lookup;
        }

        /// <summary>
        /// Builds one "title:duration" string per track, in track order, so a whole track list can
        /// be compared in one assert.
        /// </summary>
        protected static string[] Tracks(IAlbumInfo album) {
            return Enumerable.Range(0, album.TrackCount).Select(i => $"{album.GetTrackInfo(i).Title}:{album.GetTrackInfo(i).Duration}").ToArray();
        }

        /// <summary>
        /// Decoding proves the bytes are a real image and yields its pixel size.
        /// </summary>
        protected static Size Decoded(IImageData image) {
            using (var bitmap = Image.FromStream(new MemoryStream(image.Image)))
                return bitmap.Size;
        }

        /// <summary>
        /// Asserts that every image file exists on disk before returning the file names; the path
        /// is the failure message.
        /// </summary>
        protected static string[] FileNames(ArtistInfo info) {
            Assert.All(info.ImageDataList, image => Assert.True(File.Exists(image.Reference), image.Reference));
            return info.ImageDataList.Select(image => Path.GetFileName(image.Reference)).ToArray();
        }

        // The bytes the replacement services give for the url, fetched apart from the lookups.
        protected byte[] Served(string url) {
            // Uses the same proxy as the lookups but none of their code, so the result is the raw
            // served bytes.
            using (var web = new WebClient { Proxy = new WebProxy("127.0.0.1", server.Port) })
                return web.DownloadData(url);
        }
    }

    [Collection("LookupServices")]
    public class AlbumLookupServicesTests : LookupServicesTestBase {
        public AlbumLookupServicesTests(LookupServicesFixture fixture) : base(fixture) { }

        [Fact]
        public void LastFmGivesTheAlbumWithTracksTagsAndCover() {
            var lookup = Init(new LastFmLookup());
            Assert.True(lookup.AutoLookupAlbumInfo("Marble Harbour", "Low Tide Letters", "", "Melancholic, calm"));
            // Image bytes are fetched only by LoadImages, after the album lookup has succeeded.
            lookup.LoadImages();
            IAlbumInfo album = lookup.AlbumInfo;
            Assert.Equal(("Low Tide Letters", "Marble Harbour", "6 Apr 1999", "0f6e1d2c-3b4a-4958-8677-a6b5c4d3e2f1"),
                (album.Title, album.ArtistName, album.ReleaseDate, album.MusicBrainzId));
            // Tags are sorted into moods, the period and genre/tags; the artist's own name is dropped.
            Assert.Equal(("melancholic", "90's", "dream pop", "dream pop,shoegaze"), (album.Moods, album.Period, album.Genre, album.Tags));
            Assert.StartsWith("Low Tide Letters is the second album by Marble Harbour. Read more", album.Comment);
            Assert.Equal(new[] { "Breakwater:245000", "Salt in the Lamps:312000", "Low Tide Letters:274000", "Pier 9:198000" }, Tracks(album));
            Assert.Equal(1, album.ImageCount);
            Assert.Equal(new Size(600, 600), Decoded(album.GetImageData(0)));
        }

        [Fact]
        public void MusicBrainzFindsTheReleaseWithTracksAndFrontCover() {
            var lookup = Init(new MusicBrainzLookup());
            Assert.True(lookup.AutoLookupAlbumInfo("Marble Harbour", "Low Tide Letters", "-", 2, true));
            lookup.LoadImages();
            IAlbumInfo album = lookup.AlbumInfo;
            Assert.Equal(("0f6e1d2c-3b4a-4958-8677-a6b5c4d3e2f1", "Low Tide Letters", "1999-04-06", "Quayside Records", "Marble Harbour", HarbourMbid),
                (album.MusicBrainzId, album.Title, album.ReleaseDate, album.Label, album.ArtistSortName, album.ArtistMusicBrainzId));
            Assert.Equal(new[] { "Breakwater:245000", "Salt in the Lamps:312000", "Low Tide Letters:274000", "Pier 9:198000" }, Tracks(album));
            // Only the front cover, asked in its 500 pixel size; LoadImages gives it exactly its bytes.
            Assert.Equal(1, album.ImageCount);
            Assert.EndsWith("/201-500.jpg", album.GetImageData(0).Reference);
            // The kept image equals a direct fetch of its reference, byte for byte.
            Assert.Equal(Served(album.GetImageData(0).Reference), album.GetImageData(0).Image);
        }

        [Fact]
        public void DiscogsFindsTheMasterWithTracksAndImages() {
            var lookup = Init(new DiscogsLookup());
            Assert.True(lookup.AutoLookupAlbumInfo("Ada Quill", "Copper & Salt", "", 5));
            lookup.LoadImages();
            IAlbumInfo album = lookup.AlbumInfo;
            Assert.Equal(("91207", "Ada Quill", "Copper & Salt", "Folk", "2011"), (album.DiscogsId, album.ArtistName, album.Title, album.Genre, album.ReleaseDate));
            Assert.Equal(new[] { "Copper:187000", "Salt:203000", "The Ferryman's Daughter:301000" }, Tracks(album));
            Assert.Equal("copper-and-salt-front.jpg", album.GetImageData(0).Origin);
            Assert.Equal(new Size(700, 700), Decoded(album.GetImageData(0)));
        }

        [Fact]
        public void AllMusicPagesAreFetched() {
            var requests = new ConcurrentQueue<string>();
            // Every request line the server handles is queued. The assert below keeps only the
            // ones for one host, so other hosts' traffic does not matter.
            server.Trace = requests.Enqueue;
            IAmgLookup amg = new AmgLookup();
            amg.Init("127.0.0.1", server.Port, "", "");
            Assert.True(amg.AutoLookupByArtistAndTitle("Marble Harbour", "Signal Fires"));
            // The search succeeds but leaves the album with no tracks.
            Assert.Equal(0, amg.AlbumInfo.TrackCount);
            Assert.True(amg.AutoLookupByAmgId("mw0000411302"));
            // Exactly two pages are fetched, in this order: the search, then the album page by its
            // id. Both are plain http and both return 200.
            Assert.Equal(new[] { "GET http://www.allmusic.com/search/album/Signal+Fires -> 200", "GET http://www.allmusic.com/album/mw0000411302 -> 200" },
                requests.Where(r => r.Contains("allmusic")));
        }

        [Fact]
        public void AnUnknownAlbumGivesNoAlbumData() {
            // An unknown album makes this lookup return false. The other two return true with an
            // empty id and no tracks or images.
            Assert.False(Init(new LastFmLookup()).AutoLookupAlbumInfo("Marble Harbour", "No Such Album", "", ""));

            var musicBrainz = Init(new MusicBrainzLookup());
            Assert.True(musicBrainz.AutoLookupAlbumInfo("Marble Harbour", "No Such Album", "", 1, true));
            Assert.Equal(("", 0, 0), (musicBrainz.AlbumInfo.MusicBrainzId, musicBrainz.AlbumInfo.TrackCount, musicBrainz.AlbumInfo.ImageCount));

            var discogs = Init(new DiscogsLookup());
            Assert.True(discogs.AutoLookupAlbumInfo("Marble Harbour", "No Such Album", "", 1));
            Assert.Equal(("", 0, 0), (discogs.AlbumInfo.DiscogsId, discogs.AlbumInfo.TrackCount, discogs.AlbumInfo.ImageCount));
        }

        [Fact]
        public void ImageLoaderLoadsOneImageByUrl() {
            IImageLoader loader = new ImageLoader();
            loader.Init("127.0.0.1", server.Port, "", "");
            // Loads a single image by its URL alone, with no album lookup first.
            loader.LoadImage("https://api.discogs.com/images/ada-quill-live.jpg");
            var image = loader.GetImageData();
            Assert.Equal(ImageFileFormatType.Jpg, image.ImageFileFormat);
            Assert.Equal(new Size(1024, 768), Decoded(image));
        }
    }

    [Collection("LookupServices")]
    public class ArtistLookupServicesTests : LookupServicesTestBase {
        public ArtistLookupServicesTests(LookupServicesFixture fixture) : base(fixture) { }

        [Fact]
        public void SimilarArtistsOfSeveralArtistsAreJoinedSortedAndUnique() {
            var lookup = InitArtist(new LastFmArtistLookup());
            // Two artists joined by ';' give one merged list. It is sorted, has no repeats, and
            // holds four names although 3 was passed.
            Assert.Equal(LastFmArtistLookupResult.Success, lookup.LookupSimilarArtists("Ada Quill;The Velvet Static", 3));
            Assert.Equal("Glass Orchard;Marble Harbour;Sonic Drift;Tom Rowan", lookup.SimilarArtists);
        }

        [Fact]
        public void LastFmGivesTheArtistInfo() {
            var lookup = InitArtist(new LastFmArtistLookup());
            // A lowercase name still comes back in its stored spelling.
            Assert.Equal(LastFmArtistLookupResult.Success, lookup.AutoLookupArtistInfo("marble harbour", ""));
            IArtistInfo info = lookup.ArtistInfo;
            Assert.Equal(("Marble Harbour", HarbourMbid), (info.Artist, info.MusicBrainzId));
            // The biography is followed by a blank line and an "(Updated: " note.
            Assert.StartsWith("Marble Harbour was a dream pop band from Vlissingen. Their records were made in a harbour shed & a church.\r\n\r\n(Updated: ", info.Biography);
        }

        [Theory]
        [InlineData("Nobody Known", false, LastFmArtistLookupResult.ArtistNotFound, "The artist you supplied could not be found")]
        [InlineData("Ada Quill", true, LastFmArtistLookupResult.TemporarilyNotAvailable, "Service Offline")]
        public void LastFmFailuresAreReportedByKind(string artist, bool outage, LastFmArtistLookupResult expected, string failure) {
            // Marks the host as offline for this case only. The finally block removes it, so later
            // tests on the shared server see it online again.
            if (outage) server.OfflineHosts.Add("ws.audioscrobbler.com");
            try {
                var lookup = InitArtist(new LastFmArtistLookup());
                // A known artist comes first, yet one failing name fails the whole call and leaves
                // SimilarArtists empty.
                Assert.Equal(expected, lookup.LookupSimilarArtists("Marble Harbour;" + artist, 5));
                Assert.Equal("", lookup.SimilarArtists);
                Assert.StartsWith(failure, lookup.LastLookupFailure);
                Assert.Equal(expected, lookup.AutoLookupArtistInfo(artist, ""));
                Assert.StartsWith(failure, lookup.LastLookupFailure);
            } finally {
                server.OfflineHosts.Remove("ws.audioscrobbler.com");
            }
        }

        [Fact]
        public void EchoNestGivesTheProfileAndSavesImagesQuietly() {
            var folder = LookupTestSupport.NewTempDir();
            var lookup = EchoNest();
            // A MusicBrainz id finds the artist by itself, whatever the name; -1 takes all images.
            Assert.True(lookup.AutoLookupArtistInfo("Marble Harbor", HarbourMbid, true, -1, folder, true));
            IArtistInfo info = lookup.ArtistInfo;
            Assert.Equal(("Marble Harbour", HarbourMbid, "Dream pop", "Netherlands", "1994", "2009"),
                (info.Artist, info.MusicBrainzId, info.Genre, info.Country, info.Formed, info.Disbanded));
            Assert.Equal(("http://www.marbleharbour.example", "http://en.wikipedia.org/wiki/Marble_Harbour"), (info.Homepage, info.WikipediaUrl));
            // The limit is read from the service's answers. Some requests have been spent, so the
            // remaining count lies strictly between 0 and 120.
            Assert.Equal(120, lookup.RequestLimit);
            Assert.InRange(lookup.RequestLimitRemaining, 1, 119);
            // Last.fm's own picture of the artist is left out.
            Assert.Equal(new[] { "marble-harbour-stage.jpg", "marble-harbour-pier.png", "marble-harbour-small.jpg", "marble-harbour-shed.jpg" }, FileNames(lookup.ArtistInfo));
            // An id without its hyphens is no MusicBrainz id, so the name is asked; at most two images are taken.
            Assert.True(lookup.AutoLookupArtistInfo("Marble Harbour", HarbourMbid.Replace("-", ""), true, 2, LookupTestSupport.NewTempDir(), true));
            Assert.Equal(new[] { "marble-harbour-stage.jpg", "marble-harbour-pier.png" }, FileNames(lookup.ArtistInfo));
        }

        [Fact]
        public void DiscogsGivesTheArtistInfoAndImages() {
            var lookup = InitArtist(new DiscogsArtistLookup());
            Assert.True(lookup.AutoLookupArtistInfo("The Velvet Static", "-", true, 5, LookupTestSupport.NewTempDir(), true));
            IArtistInfo info = lookup.ArtistInfo;
            Assert.Equal(("450033", "The Velvet Static", ArtistGroupType.Group, "Ray Kowalski, Dee Morrow"), (info.DiscogsId, info.Artist, info.ArtistGroupType, info.GroupMembers));
            Assert.Equal(new[] { "velvet-static-club.jpg" }, FileNames(lookup.ArtistInfo));
        }

        [Fact]
        public void DiscogsSavesTheFirstFittingArtistImageNotIgnored() {
            var lookup = InitArtist(new DiscogsArtistLookup());
            lookup.ImagePath = LookupTestSupport.NewTempDir();
            // The ignore list matches on the image's file name.
            lookup.AddToArtistImageIgnoreList("marble-harbour-stage.jpg");
            // Passes the ignored, the square (not landscape) and the small image.
            var image = lookup.LookupArtistImage("Marble Harbour", "", "", 400, 400, true);
            // Only the chosen image is written to ImagePath, and its bytes equal the served file.
            Assert.Equal(new[] { "marble-harbour-shed.jpg" }, Directory.GetFiles(lookup.ImagePath).Select(Path.GetFileName));
            Assert.Equal(Served("https://api.discogs.com/images/marble-harbour-shed.jpg"), File.ReadAllBytes(image.Reference));
            // With 2000 passed in place of 400, no image fits and the result is null.
            Assert.Null(lookup.LookupArtistImage("Marble Harbour", "", "", 2000, 400, false));
        }

        [Fact]
        public void UnknownArtistsAreReported() {
            var echoNest = EchoNest();
            Assert.False(echoNest.AutoLookupArtistInfo("Nobody Known", "", true, 1, LookupTestSupport.NewTempDir(), true));
            Assert.Contains("does not exist", echoNest.LastLookupFailure);

            var discogs = InitArtist(new DiscogsArtistLookup());
            Assert.False(discogs.AutoLookupArtistInfo("Nobody Known", "", true, 1, LookupTestSupport.NewTempDir(), true));
            Assert.Equal("Artist not found: Nobody Known", discogs.LastLookupFailure);
        }

        [Fact]
        public void AServiceThatCannotBeReachedIsReportedWithItsNetworkError() {
            var discogs = new DiscogsArtistLookup();
            // FreePort gives a port with nothing listening on it, so connecting to the proxy
            // fails.
            discogs.Init("127.0.0.1", RemoteHost.RemoteDevice.FreePort(), "", "");
            Assert.False(discogs.AutoLookupArtistInfo("Ada Quill", "", true, 1, LookupTestSupport.NewTempDir(), true));
            // The failure text starts with the network error's status name.
            Assert.StartsWith("Error: ConnectFailure", discogs.LastLookupFailure);
        }

        [Fact]
        public void TheDialogKeepsTheImagesTheUserChose() {
            // The preferences are a shared instance, and these values shape the dialog the lookup
            // opens.
            var preferences = LookupPreferences.Instance;
            preferences.FormSettingFilter = 2;
            preferences.FormSettingMinImageWidth = preferences.FormSettingMinImageHeight = 400;
            preferences.FormSettingWidth = 660;
            preferences.FormSettingHeight = 480;
            // The dialog shows the three images of at least 400 x 400; the user checks the second.
            var lookup = EchoNest();
            // The dialog needs a UI thread. Result blocks the test until the lookup returns.
            Assert.True(UiThread.Run(() => {
                // The chooser is registered before the lookup opens the dialog, so it is ready
                // when the images finish loading.
                ImageSelectionUser.ChooseWhenLoaded(i => i == 1);
                return lookup.AutoLookupArtistInfo("Marble Harbour", HarbourMbid, false, 10, LookupTestSupport.NewTempDir(), false);
            }).Result);
            Assert.Equal(new[] { "marble-harbour-pier.png" }, FileNames(lookup.ArtistInfo));
            // The chosen image is kept and marked for use.
            Assert.True(lookup.ArtistInfo.GetImageData(0).Use);

            // OK with nothing checked asks to confirm; the user declines, checks an image, then
            // cancels the dialog: no image is added.
            int step = 0;
            // A WinForms timer ticks on the thread that starts it, here the UI thread inside Run.
            // Every 200 ms it looks at the open forms and moves the step on.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) => {
                var forms = Application.OpenForms.Cast<Form>().ToList();
                var dialog = forms.OfType<ImageSelectionForm>().FirstOrDefault();
                var controls = forms.SelectMany(form => ImageSelectionUser.All(form)).ToList();
                Button Button(Form form, string text) =>
                    ImageSelectionUser.All(form).OfType<Button>().First(button => button.Text == text);
                // Step 0 waits for the "images loaded" label, then presses OK with nothing
                // checked.
                if (step == 0 && controls.OfType<Label>().Any(label => label.Text.EndsWith("images loaded"))) {
                    step = 1;
                    // BeginInvoke posts the click so the tick handler returns first. Otherwise the
                    // modal confirmation it opens would block inside the handler.
                    dialog.BeginInvoke((Action)Button(dialog, "OK").PerformClick);
                } else if (step == 1 && forms.Count == 2) {
                    step = 2;
                    dialog.BeginInvoke((Action)Button(forms.First(form => form != dialog), "Cancel").PerformClick);
                } else if (step == 2 && forms.Count == 1) {
                    timer.Stop();
                    ImageSelectionUser.All(dialog).OfType<ListView>().First().Items[0].Checked = true;
                    dialog.BeginInvoke((Action)Button(dialog, "Cancel").PerformClick);
                }
            };
            lookup = EchoNest();
            Assert.True(UiThread.Run(() => {
                timer.Start();
                return lookup.AutoLookupArtistInfo("Marble Harbour", HarbourMbid, false, 10, LookupTestSupport.NewTempDir(), false);
            }).Result);
            // Cancelling the dialog drops the image that was checked, so none is added.
            Assert.Equal(0, lookup.ArtistInfo.ImageCount);
        }
    }
}
