using System.Collections.Generic;
using System.IO;
using System.Linq;
using LookupExtensions;
using Xunit;

namespace Tests.Lookups {
    [Collection("Lookups")]
    public class LookupBaseTests {
        // Album images as a lookup leaves them, before LoadImages.
        class FoundAlbumLookup : AlbumLookup {
            public FoundAlbumLookup(params string[] urls) {
                _albumInfo = new AlbumInfo();
                foreach (var url in urls) _albumInfo.AddImageData(new ImageData(url, "", ""));
            }
        }

        // A service that answers image pages from a fixed list, paging as the services do.
        class ListedArtistLookup : ArtistLookup {
            public readonly List<ImageData> Images = new List<ImageData>();

            public override int GetArtistImagesList(int page, int limit, out List<ImageData> imageDataList, bool dontAddKnownPics, ref int total) {
                imageDataList = Images.Skip(page * limit).Take(limit).ToList();
                total = Images.Count;
                return imageDataList.Count;
            }

            public bool GetImagesQuietly(int maxImageCount, string imagePath) {
                _artistInfo = new ArtistInfo();
                _quietLookup = true;
                _imagePath = imagePath;
                return GetArtistImages(maxImageCount);
            }

            public bool IsMusicBrainzId(string id) => IsValidMusicBrainzId(id);
        }

        static readonly string[] names = { "ignored.jpg", "small.jpg", "portrait.jpg", "missing.jpg", "fit.jpg", "second.png" };

        static LoopbackServer Serve() {
            return new LoopbackServer(names.Where(n => n != "missing.jpg").ToDictionary(n => n, LoopbackServer.Body));
        }

        static ListedArtistLookup Lookup(LoopbackServer server) {
            var lookup = new ListedArtistLookup();
            lookup.Init("", 0, "", "");
            int[][] sizes = { new[] { 1600, 900 }, new[] { 300, 200 }, new[] { 800, 1000 }, new[] { 1200, 800 }, new[] { 1200, 800 }, new[] { 1000, 600 } };
            for (int i = 0; i < names.Length; i++)
                lookup.Images.Add(new ImageData(server.BaseUrl + names[i], "", names[i]) { OrgWidth = sizes[i][0], OrgHeight = sizes[i][1] });
            return lookup;
        }

        public LookupBaseTests() {
            LookupTestSupport.EnsureLogging();
        }

        [Fact]
        public void LoadImagesGivesEachImageExactlyItsBytes() {
            using (var server = new LoopbackServer(new Dictionary<string, byte[]> { ["a.png"] = LoopbackServer.Body("a"), ["b.jpg"] = LoopbackServer.Body("bb") })) {
                var lookup = new FoundAlbumLookup(server.BaseUrl + "a.png", server.BaseUrl + "b.jpg", server.BaseUrl + "gone.jpg");
                lookup.Init("", 0, "", "");
                lookup.LoadImages();

                IAlbumInfo album = lookup.AlbumInfo;
                Assert.Equal(3, album.ImageCount);
                Assert.Equal(LoopbackServer.Body("a"), album.GetImageData(0).Image);
                Assert.Equal(LoopbackServer.Body("bb"), album.GetImageData(1).Image);
                Assert.Null(album.GetImageData(2).ImageStream);
            }
        }

        [Fact]
        public void LookupArtistImageSavesTheFirstFittingImageNotIgnored() {
            using (var server = Serve()) {
                var lookup = Lookup(server);
                var dir = Path.Combine(LookupTestSupport.NewTempDir(), "Artist");
                lookup.ImagePath = dir;
                lookup.AddToArtistImageIgnoreList("ignored.jpg");

                // Skips the ignored, the small, the portrait and the one that fails to download.
                var image = lookup.LookupArtistImage("Artist", "", "", 400, 400, true);
                Assert.Equal(Path.Combine(dir, "fit.jpg"), image.Reference);
                Assert.Equal("fit.jpg", image.Origin);
                Assert.Equal(LoopbackServer.Body("fit.jpg"), File.ReadAllBytes(image.Reference));
                Assert.Single(Directory.GetFiles(dir));
                Assert.Same(image, lookup.ArtistInfo.GetImageData(0));

                // Without landscape the portrait fits; once the list is cleared the ignored one does.
                Assert.Equal("portrait.jpg", lookup.LookupArtistImage("Artist", "", "", 400, 400, false).Origin);
                lookup.ClearArtistImageIgnoreList();
                Assert.Equal("ignored.jpg", lookup.LookupArtistImage("Artist", "", "", 400, 400, true).Origin);
                Assert.Null(lookup.LookupArtistImage("Artist", "", "", 2000, 400, false));
            }
        }

        [Fact]
        public void QuietImageLookupSavesUpToTheMaximum() {
            using (var server = Serve()) {
                var lookup = Lookup(server);
                var dir = LookupTestSupport.NewTempDir();

                Assert.True(lookup.GetImagesQuietly(4, dir));
                // The image that fails to download is dropped from the four taken.
                Assert.Equal(new[] { "ignored.jpg", "small.jpg", "portrait.jpg" }, lookup.ArtistInfo.ImageDataList.Select(i => i.Origin));
                foreach (var image in lookup.ArtistInfo.ImageDataList) {
                    Assert.Equal(dir, Path.GetDirectoryName(image.Reference));
                    Assert.Equal(LoopbackServer.Body(image.Origin), File.ReadAllBytes(image.Reference));
                    Assert.Equal(LoopbackServer.Body(image.Origin), image.Image);
                }

                // A negative maximum takes them all.
                lookup = Lookup(server);
                Assert.True(lookup.GetImagesQuietly(-1, dir));
                Assert.Equal(5, lookup.ArtistInfo.ImageCount);
            }
        }

        [Fact]
        public void MusicBrainzIdsAreHyphenatedGuids() {
            Assert.True(new ListedArtistLookup().IsMusicBrainzId("a74b1b7f-71a5-4011-9441-d0b5e4122711"));
            Assert.False(new ListedArtistLookup().IsMusicBrainzId("a74b1b7f71a540119441d0b5e4122711"));
        }
    }
}
