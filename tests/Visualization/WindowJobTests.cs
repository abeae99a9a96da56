/*
 * Covers three helpers: BackgroundManager choosing folder images by the now-playing album's genre
 * or moods, the song announcement overlay timed by preferences, and SpeedFactorContainer cycling a
 * list of factors. The first two read PlayerInfo's shared state, so they join the "PlayerState"
 * collection and clear the album info or reset the preferences in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using VisualizationExtensions;
using Xunit;

namespace Tests.Visualization {
    [Collection("PlayerState")]
    public class BackgroundManagerTests {
        [Fact]
        public void TaggedFolderImagesFollowTheNowPlayingGenreOrMoodsElseAllAreShown() {
            Tests.Lookups.LookupTestSupport.EnsureLogging();
            string folder = Path.Combine(Path.GetTempPath(), "Backgrounds_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // notes.txt is not an image and never appears among the backgrounds.
            foreach (string name in new[] { "Jazz.jpg", "Rock 1.jpg", "Rock 2.png", "Rockabilly.jpg", "sunny beach.jpg", "notes.txt" })
                File.WriteAllText(Path.Combine(folder, name), "");
            VisualAlbum album = PlayerInfo.Instance.NowPlayingAlbum;
            album.AddInfoComponent("Genre", "Rock", ParagraphStyleType.NarrowSection, true);
            album.AddInfoComponent("Moods", "Calm; Sunny", ParagraphStyleType.NarrowSection, false);
            var manager = new BackgroundManager { FolderImagesEnabled = true, FolderImagesAreTagged = true, UseGenreForTag = true, ImagePath = folder };
            Func<int, string> next = count => string.Join(",", Enumerable.Range(0, count).Select(i => Path.GetFileName(manager.GetNextBackground())));
            try {
                manager.UpdateFolderImages();
                // Genre "Rock" selects "Rock 1" and "Rock 2" but not "Rockabilly", and repeated
                // calls cycle through the matches.
                Assert.Equal("Rock 1.jpg,Rock 2.png,Rock 1.jpg", next(3));
                manager.UseGenreForTag = false;
                manager.UseMoodsForTag = true;
                // Moods "Calm; Sunny" select "sunny beach", so a tag matches regardless of case.
                Assert.Equal("sunny beach.jpg", next(1));
                album.ClearInfoComponentList();
                // With no genre or moods left, every image in the folder is returned in the
                // asserted order.
                Assert.Equal("Rock 1.jpg,Rock 2.png,Rockabilly.jpg,sunny beach.jpg,Jazz.jpg", next(5));
            } finally {
                album.ClearInfoComponentList();
            }
        }
    }

    [Collection("PlayerState")]
    public class SongAnnouncementTests {
        [Fact]
        public void ANewSongIsAnnouncedAfterTheMarginForTheDuration() {
            ViewStateManager views = ViewStateManager.Instance;
            Preferences preferences = PlayerInfo.Instance.Preferences;
            // Read as seconds: shown from 0.3 s after the change until 0.6 s, so the checks at
            // about 0, 400 and 800 ms see hidden, shown, hidden.
            preferences.SongAnnouncementMargin = 0.3;
            preferences.SongAnnouncementDuration = 0.3;
            try {
                PlayerInfo.Instance.SongChanged();
                // The overlay is only updated when CheckUIActivity runs, so it is called after
                // each wait.
                views.CheckUIActivity();
                Assert.False(views.IsOverlayActive(OverlayType.SongAnnouncement));
                Thread.Sleep(400);
                views.CheckUIActivity();
                Assert.True(views.IsOverlayActive(OverlayType.SongAnnouncement));
                Thread.Sleep(400);
                views.CheckUIActivity();
                Assert.False(views.IsOverlayActive(OverlayType.SongAnnouncement));
            } finally {
                preferences.SongAnnouncementMargin = 0;
                preferences.SongAnnouncementDuration = 0;
            }
        }
    }

    public class SpeedFactorContainerTests {
        [Fact]
        public void ANewListIsCycledFromItsFirstFactor() {
            var speeds = new SpeedFactorContainer { SpeedFactorList = new[] { 0.5, 1.0, 2.0 } };
            speeds.GetNextSpeedFactor();
            speeds.GetNextSpeedFactor();
            // Assigning a new list starts again from its first factor, whatever position the old
            // list had reached.
            speeds.SpeedFactorList = new[] { 0.8, 1.2 };
            Assert.Equal(new[] { 0.8, 1.2, 0.8 }, new[] { speeds.GetNextSpeedFactor(), speeds.GetNextSpeedFactor(), speeds.GetNextSpeedFactor() });
        }
    }
}
