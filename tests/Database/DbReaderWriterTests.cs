/*
 * Runs DbReaderWriter against a fresh database per test. The static constructor runs once: it sets
 * up logging and builds one template under a run-wide temporary root. Each test instance then gets
 * its own folder, and its constructor copies the template there through Setup. Tests write DTOs,
 * call ReadAll to load the stored rows back into the reader, then check the counts and the Get
 * methods. Nothing written is visible through those until ReadAll runs. Dispose calls CleanAll, so
 * read data does not carry into the next test, and then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using LookupExtensions;
using LookupExtensions.DbAccess;
using Xunit;

namespace Tests.Database {
    /// <summary>
    /// The music database as the host uses it: DbReaderWriter over the SQLite stand-in for Jet, each
    /// test on a new database copied from a template made from 001's schema. DbReaderWriter keeps
    /// its state in static fields, so all its tests stay in this one class (never run in parallel).
    /// </summary>
    public class DbReaderWriterTests : IDisposable {
        /// <summary>
        /// A GUID in the name keeps two test runs on one machine from sharing files. The log, the
        /// template and every per-test folder sit under this root.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "DbReaderWriterTests_" + Guid.NewGuid().ToString("N"));
        static readonly string Template;

        /// <summary>
        /// Runs once, before the first instance is built, so Template is ready when the instance
        /// constructor passes it to Setup.
        /// </summary>
        static DbReaderWriterTests() {
            // Log must be set up before the code logs.
            Log.Instance.SetupLogging(Path.Combine(Root, "log"), "DatabaseTests");
            // The returned path is the source that every Setup copies from.
            Template = DatabaseExample.Program.MakeTemplate(Path.Combine(Root, "template"));
        }

        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own GUID folder
        /// and its own database copy.
        /// </summary>
        readonly string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        readonly DbReaderWriter db = new DbReaderWriter();

        /// <summary>
        /// A failed copy fails the test here, before any test body runs.
        /// </summary>
        public DbReaderWriterTests() {
            Assert.True(db.Setup(folder, Template));
        }

        /// <summary>
        /// CleanAll comes first: the read data lives in static fields and would otherwise be seen
        /// by the next test.
        /// </summary>
        public void Dispose() {
            db.CleanAll();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Description repeats FileRef, so each image row differs only by its file name.
        /// </summary>
        static ImageDto Image(string fileRef) => new ImageDto { FileRef = fileRef, Origin = "test", Description = fileRef };

        [Fact]
        public void SetupCopiesTheTemplateOnceAndNeedsImportingUntilFinished() {
            // Setup leaves the database in the given folder under this fixed file name.
            Assert.True(File.Exists(Path.Combine(folder, "ValneVelDb.mdb")));
            // A freshly copied database reports NeedsImporting until ImportingFinished is called.
            Assert.True(db.NeedsImporting);
            db.ImportingFinished();
            Assert.False(db.NeedsImporting);

            // A second Setup on the same folder succeeds, and the finished state survives it, so
            // the copy is not redone over the existing file.
            Assert.True(db.Setup(folder, Template));
            Assert.False(db.NeedsImporting);

            // A template path that does not exist makes Setup return false rather than throw.
            Assert.False(db.Setup(Path.Combine(Root, "other"), Path.Combine(Root, "no-template")));
        }

        [Fact]
        public void WritesAnAlbumWithTracksAndImagesAndReadsItBack() {
            var album = new AlbumDto {
                Title = "Blue Train", Artist = "John Coltrane", IsRadio = true, DateAdded = new DateTime(2024, 5, 6, 7, 8, 9),
                ReleaseDate = new DateTime(1958, 1, 1), MediaType = 2, Rating = 4, ReplayGain = -3.25, PeakValue = 0.5
            };
            // The tracks are added out of order. They read back sorted by CdNr, then TrackIndex:
            // 1-1, 1-2, 2-1, then 3-1, which is written separately below.
            album.AddTrack(new TrackDto { CdNr = 2, TrackIndex = 1, Title = "2-1", Length = 100 });
            album.AddTrack(new TrackDto { CdNr = 1, TrackIndex = 2, Title = "1-2" });
            album.AddTrack(new TrackDto { CdNr = 1, TrackIndex = 1, Title = "1-1", DatePlayed = new DateTime(2025, 1, 2) });
            album.AddImage(Image("front.jpg"));

            // A successful write gives the album a new positive AlbumId, which the track written
            // next refers to.
            Assert.True(db.WriteAlbum(album, true, true));
            Assert.True(album.AlbumId > 0);
            // A track written on its own, carrying only the AlbumId, joins the album's track list
            // when the data is read back.
            Assert.True(db.WriteTrack(new TrackDto { AlbumId = album.AlbumId, CdNr = 3, TrackIndex = 1, Title = "3-1" }));
            db.ReadAll();

            Assert.Equal(1, db.AlbumCount);
            IAlbumDto read = db.GetAlbum(0);
            Assert.Equal(album.AlbumId, read.AlbumId);
            Assert.Equal("Blue Train", read.Title);
            Assert.True(read.IsRadio);
            // CachingEnabled was never set, so it reads back false.
            Assert.False(read.CachingEnabled);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), read.DateAdded);
            Assert.Equal(new DateTime(1958, 1, 1), read.ReleaseDate);
            Assert.Equal(2, read.MediaType);
            Assert.Equal(4, read.Rating);
            Assert.Equal(-3.25, read.ReplayGain);
            Assert.Equal(0.5, read.PeakValue);
            Assert.Equal(new[] { "1-1", "1-2", "2-1", "3-1" }, read.Tracks.Select(x => x.Title));
            Assert.All(read.Tracks, x => Assert.Equal(album.AlbumId, x.AlbumId));
            // Four distinct ids show that each track got a row and an id of its own.
            Assert.Equal(4, read.Tracks.Select(x => x.TrackId).Distinct().Count());
            Assert.Equal(new DateTime(2025, 1, 2), read.GetTrack(0).DatePlayed);
            // After sorting, index 2 is track 2-1, the only track with a Length.
            Assert.Equal(100, read.GetTrack(2).Length);
            ImageDto image = Assert.Single(read.Images);
            // An album image is stored with ItemType 0 and the album's id as ItemId.
            Assert.Equal(("front.jpg", 0, album.AlbumId), (image.FileRef, image.ItemType, image.ItemId));
        }

        [Fact]
        public void WritesArtistsAndCategoriesWithTheirImages() {
            var artist = new ArtistDto { Name = "Miles Davis", SortName = "Davis, Miles", ArtistGroupType = 1, BornFormed = new DateTime(1926, 5, 26) };
            artist.AddImage(Image("miles.jpg"));
            var category = new CategoryDto { CategoryType = 3, Name = "Jazz", Order = 7 };
            category.AddImage(Image("jazz.jpg"));

            Assert.True(db.WriteArtist(artist, true));
            Assert.True(db.WriteCategory(category, true));
            db.ReadAll();

            IArtistDto readArtist = db.GetArtist(0);
            // One tuple compares the count and every artist field in a single assert.
            Assert.Equal((1, artist.ArtistId, "Miles Davis", "Davis, Miles", 1), (db.ArtistCount, readArtist.ArtistId, readArtist.Name, readArtist.SortName, readArtist.ArtistGroupType));
            Assert.Equal(new DateTime(1926, 5, 26), readArtist.BornFormed);
            Assert.Equal("miles.jpg", Assert.Single(readArtist.Images).FileRef);
            ICategoryDto readCategory = db.GetCategory(0);
            Assert.Equal((1, category.CategoryId, 3, "Jazz", 7), (db.CategoryCount, readCategory.CategoryId, readCategory.CategoryType, readCategory.Name, readCategory.Order));
            Assert.Equal("jazz.jpg", Assert.Single(readCategory.Images).FileRef);

            // An image row that cannot be inserted (its id is the artist's) fails the write.
            var blues = new CategoryDto { CategoryType = 3, Name = "Blues", Order = 8 };
            // Taking the artist image's ImageId makes the insert collide with an existing row.
            // WriteCategory then returns false instead of throwing.
            blues.AddImage(new ImageDto { ImageId = artist.Images[0].ImageId, FileRef = "blues.jpg", Origin = "test", Description = "blues.jpg" });
            Assert.False(db.WriteCategory(blues, true));
        }

        /// <summary>
        /// Jet hands MAX of a Long column back as Int32; only then do new ids follow the highest
        /// stored one. No other test gives out playlist ids, so MAX is read here, not the cache.
        /// </summary>
        [Fact]
        public void WritesCollectionsAndPlaylistsNewIdsFollowMaxAndUpdatesKeepOneRow() {
            // No CollectionId is set, so the write has to assign one.
            var collection = new CollectionDto { ItemType = 1, Name = "Favourites", Collection = "1;2" };
            Assert.True(db.WriteCollection(collection));
            // This explicit id makes 41 the highest stored playlist id.
            Assert.True(db.WritePlaylist(new PlaylistDto { PlaylistId = 41, Name = "Old", Tracks = "" }));
            var playlist = new PlaylistDto { PlaylistType = 2, Name = "Evening", Tracks = "3;4" };
            Assert.True(db.WritePlaylist(playlist));
            // The next id is MAX + 1: 41 + 1 = 42.
            Assert.Equal(42, playlist.PlaylistId);

            playlist.Tracks = "4;3;5";
            collection.Name = "Best";
            // The same id written again updates the row. PlaylistCount below is 2, not 3.
            Assert.True(db.WritePlaylist(playlist));
            Assert.True(db.WriteCollection(collection));
            db.ReadAll();

            ICollectionDto readCollection = db.GetCollection(0);
            Assert.Equal((1, collection.CollectionId, 1, "Best", "1;2"), (db.CollectionCount, readCollection.CollectionId, readCollection.ItemType, readCollection.Name, readCollection.Collection));
            Assert.Equal(2, db.PlaylistCount);
            // The order of the playlists is not assumed, so the one with id 42 is picked out by
            // its id.
            IPlaylistDto readPlaylist = Enumerable.Range(0, 2).Select(db.GetPlaylist).Single(x => x.PlaylistId == 42);
            Assert.Equal((2, "Evening", "4;3;5"), (readPlaylist.PlaylistType, readPlaylist.Name, readPlaylist.Tracks));
        }

        /// <summary>
        /// UpdateAlbum mixes ? with @ReplayGain/@PeakValue: the values must land by position. The
        /// stored tracks and images are synced with the album's lists by id; on an update, new
        /// children carry the album's id themselves, as the host sets it.
        /// </summary>
        [Fact]
        public void UpdatesAnExistingAlbumBindingMixedMarkersByPosition() {
            // ReplayGain and PeakValue start at 1, so the update must overwrite both with new,
            // different values.
            var album = new AlbumDto { Title = "Draft", ReplayGain = 1, PeakValue = 1 };
            album.AddTrack(new TrackDto { TrackIndex = 1, Title = "Dropped" });
            album.AddTrack(new TrackDto { TrackIndex = 2, Title = "Kept" });
            album.AddImage(Image("old.jpg"));
            Assert.True(db.WriteAlbum(album, true, true));
            db.ReadAll();

            IAlbumDto stored = db.GetAlbum(0);
            stored.Title = "Final";
            stored.ReplayGain = -7.5;
            stored.PeakValue = 0.25;
            stored.CddbIDs = "cddb";
            // The kept track's id is taken before RemoveAt shifts the list.
            int keptId = stored.Tracks[1].TrackId;
            // Dropping the track from the list is enough for the update to delete its stored row.
            stored.Tracks.RemoveAt(0);
            stored.Tracks[0].Title = "Kept, renamed";
            stored.AddTrack(new TrackDto { AlbumId = stored.AlbumId, TrackIndex = 3, Title = "Added" });
            // Clearing the list removes old.jpg from the database on the update.
            stored.Images.Clear();
            ImageDto added = Image("new.jpg");
            added.ItemId = stored.AlbumId;
            stored.AddImage(added);
            Assert.True(db.WriteAlbum(stored, true, true));
            db.ReadAll();

            Assert.Equal(1, db.AlbumCount);
            IAlbumDto read = db.GetAlbum(0);
            // -7.5 and 0.25 are distinct values, so a value bound to the wrong marker would show
            // up in the wrong column.
            Assert.Equal(("Final", -7.5, 0.25, "cddb"), (read.Title, read.ReplayGain, read.PeakValue, read.CddbIDs));
            Assert.Equal(new[] { "Kept, renamed", "Added" }, read.Tracks.Select(x => x.Title));
            // The surviving track keeps its id, so it was updated in place, not deleted and
            // inserted again.
            Assert.Equal(keptId, read.Tracks[0].TrackId);
            Assert.Equal("new.jpg", Assert.Single(read.Images).FileRef);
        }

        /// <summary>
        /// Album, artist and category 5 each own an image with ItemId 5: a delete takes only its own.
        /// </summary>
        [Fact]
        public void DeletesRemoveTheRowWithItsTracksAndImagesOnly() {
            // Using the same id 5 everywhere makes all three images carry ItemId 5.
            var album = new AlbumDto { AlbumId = 5, Title = "Gone" };
            album.AddTrack(new TrackDto { Title = "Gone too" });
            album.AddImage(Image("album.jpg"));
            var artist = new ArtistDto { ArtistId = 5, Name = "Gone" };
            artist.AddImage(Image("artist.jpg"));
            var category = new CategoryDto { CategoryId = 5, Name = "Stays" };
            category.AddImage(Image("category.jpg"));
            Assert.True(db.WriteAlbum(album, true, true));
            Assert.True(db.WriteArtist(artist, true));
            Assert.True(db.WriteCategory(category, true));
            Assert.True(db.WriteCollection(new CollectionDto { CollectionId = 5, Name = "Gone" }));
            Assert.True(db.WritePlaylist(new PlaylistDto { PlaylistId = 5, Name = "Gone" }));

            Assert.True(db.DeleteAlbum(5));
            Assert.True(db.DeleteArtist(5));
            Assert.True(db.DeleteCollection(5));
            Assert.True(db.DeletePlaylist(5));
            db.ReadAll();
            // Only the category is left, since it has not been deleted yet: counts are 0, 0, 1, 0,
            // 0.
            Assert.Equal((0, 0, 1, 0, 0), (db.AlbumCount, db.ArtistCount, db.CategoryCount, db.CollectionCount, db.PlaylistCount));
            // The category's image survives the album and artist deletes, although it has the same
            // ItemId.
            Assert.Equal("category.jpg", Assert.Single(db.GetCategory(0).Images).FileRef);

            // Nothing of album 5 is left to come back with a new album of that id.
            Assert.True(db.WriteAlbum(new AlbumDto { AlbumId = 5, Title = "New" }, false, false));
            Assert.True(db.DeleteCategory(5));
            db.ReadAll();
            // TrackCount and ImageCount of 0 show the old children of album 5 were removed. The
            // category delete empties the categories.
            Assert.Equal((0, 0, 0), (db.GetAlbum(0).TrackCount, db.GetAlbum(0).ImageCount, db.CategoryCount));
        }

        [Fact]
        public void CleanAllDropsWhatWasReadButNotTheDatabase() {
            Assert.True(db.WriteCategory(new CategoryDto { CategoryId = 3, Name = "Rock" }, false));
            db.ReadAll();
            Assert.Equal(1, db.CategoryCount);

            // CleanAll empties every count but leaves the file alone.
            db.CleanAll();
            Assert.Equal((0, 0, 0, 0, 0), (db.AlbumCount, db.ArtistCount, db.CategoryCount, db.CollectionCount, db.PlaylistCount));
            // ReadAll brings the category back from the file, which shows it was never deleted.
            db.ReadAll();
            Assert.Equal("Rock", db.GetCategory(0).Name);
        }
    }
}
