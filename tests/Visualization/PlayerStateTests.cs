/*
 * Exercises the shared player state: PlayerInfo's update events and previous/next song
 * bookkeeping, ViewStateManager's view stack, sleep, overlays, selection and mode rules, the
 * AutoDj artist lists, and the artist image cache. The classes marked with the "PlayerState"
 * collection run one at a time because they read and change the same process-wide instances. Each
 * test unhooks its handlers or resets the preferences it changed in finally blocks, so later tests
 * start from values they expect. The image cache tests each use a temporary folder named with a
 * new GUID, so runs never see each other's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VisualizationExtensions;
using Xunit;

namespace Tests.Visualization {
    /// <summary>
    /// PlayerInfo and ViewStateManager are the program's singletons, so these tests run one after
    /// another. PlayerActionManager (and so the progress hook) holds WPF windows and cannot load
    /// here.
    /// </summary>
    [CollectionDefinition("PlayerState", DisableParallelization = true)]
    public class PlayerStateCollection { }

    [Collection("PlayerState")]
    public class PlayerInfoTests {
        [Fact]
        public void EachReportedChangeRaisesUpdatedWithItsReason() {
            // Reasons are collected in arrival order, so the join below checks both which reasons
            // came and their sequence.
            var reasons = new List<UpdateReason>();
            UpdateHandler handler = (s, e) => reasons.Add(e.Reason);
            // Updated is static, so the handler is removed in finally; otherwise it would stay
            // subscribed and keep adding to this list during later tests.
            PlayerInfo.Updated += handler;
            try {
                PlayerInfo info = PlayerInfo.Instance;
                info.AlbumChanged();
                info.ArtistChanged();
                info.SongChanged();
            } finally {
                PlayerInfo.Updated -= handler;
            }
            // Exactly one raise per call is expected; a second raise from any of the three calls
            // would add a word and fail the comparison.
            Assert.Equal("AlbumChanged ArtistChanged SongChanged", string.Join(" ", reasons));
        }

        [Fact]
        public void StepBackMakesThePreviousSongCurrentAgain() {
            PlayerInfo info = PlayerInfo.Instance;
            // The singleton's current song is set directly, and UpdatePreviousSongPlayed records
            // it as the previous song before the second name and track number replace it.
            info.NowPlayingSong.Name = "First";
            info.NowPlayingSong.TrackNr = 1;
            info.UpdatePreviousSongPlayed();
            info.NowPlayingSong.Name = "Second";
            info.NowPlayingSong.TrackNr = 2;

            // Stepping back must restore the recorded song ("First", track 1) as current and move
            // the song that was current ("Second") to next.
            info.StepBackSongPlayed();

            Assert.Equal("First", info.NowPlayingSong.Name);
            Assert.Equal(1, info.NowPlayingSong.TrackNr);
            Assert.Equal("Second", info.NextPlayingSong.Name);
        }
    }

    [Collection("PlayerState")]
    public class ViewStateManagerTests {
        /// <summary>
        /// Hooks a counter to ViewStateChanged only while action runs and returns how often it
        /// fired; the finally unhooks it even when action throws.
        /// </summary>
        static int CountChanges(Action action) {
            int changes = 0;
            EventHandler handler = (s, e) => changes++;
            ViewStateManager.Instance.ViewStateChanged += handler;
            try {
                action();
            } finally {
                ViewStateManager.Instance.ViewStateChanged -= handler;
            }
            return changes;
        }

        static void Click(PlayerActionType type) {
            bool cancel = false;
            // Sends the action through HandleAction as a UI click would, with null for the other
            // InteractionEvent arguments and the type's name as the action text; cancel must stay
            // false for every action these tests send.
            ViewStateManager.Instance.HandleAction(new InteractionEvent(null, new PlayerAction(type, type.ToString()), null), ref cancel);
            Assert.False(cancel);
        }

        [Fact]
        public void ViewsOpenFromTheHostAndTheActionsAndGoBackInOrder() {
            ViewStateManager views = ViewStateManager.Instance;
            // Menu then page builds the back stack for the clicks below; showing the page also
            // makes the current collection the focussed list, which Assert.Same checks by
            // reference.
            views.ShowCollectionMenu();
            views.ShowCollectionPage();
            Assert.Same(PlayerInfo.Instance.CurrentCollection, PlayerInfo.Instance.FocussedComponentList);

            // Sort-by and settings open over the collection page, and CollectionBack or a second
            // SettingsOpenClose returns to it.
            Click(PlayerActionType.CollectionSortBy);
            Assert.Equal(ViewType.SortByMenu, views.View);
            Click(PlayerActionType.CollectionBack);
            Assert.Equal(ViewType.CollectionPage, views.View);
            Click(PlayerActionType.SettingsOpenClose);
            Assert.Equal(ViewType.Settings, views.View);
            Click(PlayerActionType.SettingsOpenClose);
            Assert.Equal(ViewType.CollectionPage, views.View);

            // However many AutoDj views are opened, CloseAutoDj returns straight to the collection
            // page, and one more back reaches the menu opened first.
            Click(PlayerActionType.AutoDjOpen);
            views.ShowAutoDjSelectionsSourceView();
            views.ShowAutoDjSelectionsDestinationView();
            views.CloseAutoDj();
            Assert.Equal(ViewType.CollectionPage, views.View);
            Click(PlayerActionType.CollectionBack);
            Assert.Equal(ViewType.CollectionMenu, views.View);
        }

        [Fact]
        public void SleepShowsTheAsleepViewAndWakingRestoresViewAndMode() {
            ViewStateManager views = ViewStateManager.Instance;
            // Playlists is a Collection-mode view, which is confirmed before sleeping so the
            // restore can be checked.
            views.ShowPlaylists();
            Assert.Equal(ModeType.Collection, views.Mode);

            // GotoSleep changes both view and mode; WakeUp must bring back the exact view and mode
            // from before, not a default.
            views.GotoSleep();
            Assert.Equal(ViewType.NowPlayingAsleep, views.View);
            Assert.Equal(ModeType.NowPlaying, views.Mode);
            views.WakeUp();
            Assert.Equal(ViewType.Playlists, views.View);
            Assert.Equal(ModeType.Collection, views.Mode);
        }

        [Fact]
        public void ChangesInASequenceAreAnnouncedOnceAndOverlaysFollowTheBoxes() {
            ViewStateManager views = ViewStateManager.Instance;
            int changes = CountChanges(() => {
                // Changes made between Begin and EndViewChangeSequence raise ViewStateChanged only
                // once, at the end, as the count of 1 checks.
                views.BeginViewChangeSequence();
                views.MessageBoxVisible = true;
                views.ShowFilterView();
                views.VideoPanelVisible = true;
                views.EndViewChangeSequence();
            });
            Assert.Equal(1, changes);
            // Setting MessageBoxVisible or VideoPanelVisible to true makes the matching overlay
            // active.
            Assert.True(views.IsOverlayActive(OverlayType.MessageBox) && views.IsOverlayActive(OverlayType.VideoPanel));

            // The OK action hides the message box, and clearing VideoPanelVisible removes its
            // overlay.
            Click(PlayerActionType.MessageBoxButtonOk);
            views.VideoPanelVisible = false;
            Assert.False(views.MessageBoxVisible || views.IsOverlayActive(OverlayType.VideoPanel));
            // Setting VideoPanelVisible to the false it already holds raises no change.
            Assert.Equal(0, CountChanges(() => views.VideoPanelVisible = false));
        }

        [Fact]
        public void SelectionFollowsTheFocussedListAndModeTheLayout() {
            ViewStateManager views = ViewStateManager.Instance;
            // Selection is read from the focussed list's select count, which only changes when
            // UpdateSelectCount runs after Selected flags are set: 0 gives NothingSelected, 1
            // OneSelected, 2 MultipleSelected.
            var list = new ComponentList(ContentSourceType.CurrentCollection);
            var first = list.AddAlbum();
            var second = list.AddAlbum();
            PlayerInfo.Instance.FocussedComponentList = list;
            Assert.Equal(SelectionType.NothingSelected, views.Selection);
            first.Selected = true;
            list.UpdateSelectCount();
            Assert.Equal(SelectionType.OneSelected, views.Selection);
            second.Selected = true;
            list.UpdateSelectCount();
            Assert.Equal(SelectionType.MultipleSelected, views.Selection);

            // With NowPlaying unsupported, a request for NowPlaying leaves Mode at Collection;
            // once supported the same request is accepted, and the last line sets Collection back
            // for later tests.
            views.IsNowPlayingModeSupported = false;
            views.Mode = ModeType.NowPlaying;
            Assert.Equal(ModeType.Collection, views.Mode);
            views.IsNowPlayingModeSupported = true;
            views.Mode = ModeType.NowPlaying;
            Assert.Equal(ModeType.NowPlaying, views.Mode);
            views.Mode = ModeType.Collection;
        }
    }

    [Collection("PlayerState")]
    public class AutoDjTests {
        /// <summary>
        /// Replaces the list's items with one list item per name in the given order; a leading "The
        /// " moves to the end of SortName, so "The Velvet Static" sorts as "Velvet Static, The".
        /// </summary>
        static void Fill(ComponentList list, params string[] names) {
            list.Clear();
            foreach (string name in names) {
                var item = list.AddListItem(false, false);
                item.Name = name;
                item.SortName = name.StartsWith("The ") ? name.Substring(4) + ", The" : name;
            }
        }

        [Fact]
        public void SelectedArtistsMoveSortedWithoutDuplicatesAndArePinned() {
            ComponentList source = PlayerInfo.Instance.AutoDjSelectionsSource;
            ComponentList destination = PlayerInfo.Instance.AutoDjSelectionsDestination;
            // One source artist stays unselected; the other three are added, then one of them is
            // selected and added again to check it is not duplicated.
            Fill(source, "Queen", "ABBA", "The Beatles", "Madonna");
            destination.Clear();

            foreach (VisualComponent item in source.Components.Where(c => c.Name != "Madonna"))
                item.Selected = true;
            AutoDj.AddSelected();
            source.Components.First(c => c.Name == "Queen").Selected = true;
            AutoDj.AddSelected();

            // Each added artist appears once, in the order asserted; moved source items are
            // pinned, the unselected one is not, the first and last destination items open and
            // close a group, and AddSelected clears the source selection count.
            Assert.Equal(new[] { "ABBA", "Queen", "The Beatles" }, destination.Components.Select(c => c.Name));
            Assert.Equal(new[] { true, true, true, false }, source.Components.Select(c => ((VisualListItem)c).IsPinned));
            Assert.True(destination.Components.First().IsBeginGroup && destination.Components.Last().IsEndGroup);
            Assert.Equal(0, source.SelectCount);

            // Removing an artist from the destination unpins its source item; index 0 is that
            // artist because Fill keeps the given order.
            destination.Components.First(c => c.Name == "Queen").Selected = true;
            AutoDj.RemoveSelected();
            Assert.Equal(new[] { "ABBA", "The Beatles" }, destination.Components.Select(c => c.Name));
            Assert.False(((VisualListItem)source.Components[0]).IsPinned);
        }

        [Fact]
        public void SimilarArtistsFromLastFmAreAddedWhenTheCollectionHasThem() {
            ComponentList source = PlayerInfo.Instance.AutoDjSelectionsSource;
            ComponentList destination = PlayerInfo.Instance.AutoDjSelectionsDestination;
            // The source holds two case variants of one name; the expected result gains only the
            // first of them, and the two destination artists stay.
            Fill(source, "Glass Orchard", "MARBLE HARBOUR", "Marble Harbour", "Sonic Drift", "Ada Quill", "The Velvet Static");
            Fill(destination, "Ada Quill", "The Velvet Static");
            Preferences preferences = PlayerInfo.Instance.Preferences;
            Tests.Lookups.LookupTestSupport.EnsureLogging();
            // The local lookup server's port becomes the proxy port, so the lookups
            // AddSimilarArtists makes go through it.
            using (var server = new global::LookupServices.LookupServer()) {
                server.Start();
                preferences.ProxyIpAddress = "127.0.0.1";
                preferences.ProxyPort = server.Port;
                preferences.AutoDjMaxArtistsToFindSimilarArtists = 5;
                preferences.AutoDjMaxSimilarArtistsToLookup = 3;
                try {
                    AutoDj.AddSimilarArtists();
                } finally {
                    // Preferences is shared by every test, so the proxy settings are cleared even
                    // when the lookup throws.
                    preferences.ProxyIpAddress = null;
                    preferences.ProxyPort = 0;
                }
            }
            // Similar artists join only when present in the source, merged with the existing two
            // in the asserted order, and the busy overlay is gone by the time AddSimilarArtists
            // returns.
            Assert.Equal(new[] { "Ada Quill", "Glass Orchard", "MARBLE HARBOUR", "Sonic Drift", "The Velvet Static" },
                destination.Components.Select(c => c.Name));
            Assert.False(ViewStateManager.Instance.IsOverlayActive(OverlayType.BusyOverlay));
        }
    }

    public class ArtistImageCacheTests {
        [Fact]
        public void NewImagesAreExtractedOnceAsFourLinesEach() {
            string directory = Path.Combine(Path.GetTempPath(), "ArtistImages_" + Guid.NewGuid().ToString("N"));
            ArtistImageInfoCollection cache = ArtistImageInfoCollection.Create(directory);
            cache.Artist = "ABBA";
            cache.AddImage(new CachedImageInfo { FileName = "1.jpg", Origin = "http://images/1", Width = 1000, Height = 667, Title = "On\r\nstage" });
            cache.AddImage(new CachedImageInfo { FileName = "2.jpg", Width = 300, Height = 300 });

            // Each image not yet extracted yields four lines: artist, full path in the cache
            // folder, origin (empty when unset) and "Auto Image (WxH) " plus the title with each
            // of \r and \n turned into a space, so "On\r\nstage" becomes "On  stage"; the final
            // separator leaves an empty last element.
            string[] lines = cache.ExtractArtistImageDataAsString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Equal(new[] {
                "ABBA", Path.Combine(directory, "1.jpg"), "http://images/1", "Auto Image (1000x667) On  stage",
                "ABBA", Path.Combine(directory, "2.jpg"), "", "Auto Image (300x300) ", "" }, lines);
            // Both images were extracted by the first call, so a second call returns nothing.
            Assert.Equal("", cache.ExtractArtistImageDataAsString());
        }

        [Fact]
        public void PastTheMaximumTheOldestImagesLeaveTheCacheAndTheirFolder() {
            string directory = Path.Combine(Path.GetTempPath(), "ArtistImages_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            ArtistImageInfoCollection cache = ArtistImageInfoCollection.Create(directory);
            // With a maximum of two, adding "3.jpg" drops the oldest "1.jpg" from the list and
            // deletes its file; the limit is set back to 0 in finally.
            PlayerInfo.Instance.Preferences.MaxArtistBackgroundsInCache = 2;
            try {
                foreach (string name in new[] { "1.jpg", "2.jpg", "3.jpg" }) {
                    File.WriteAllText(Path.Combine(directory, name), "");
                    cache.AddImage(new CachedImageInfo { FileName = name });
                }
            } finally {
                PlayerInfo.Instance.Preferences.MaxArtistBackgroundsInCache = 0;
            }
            Assert.Equal(new[] { "2.jpg", "3.jpg" }, cache.ImageInfoList.Select(i => i.FileName));
            Assert.Equal(new[] { "2.jpg", "3.jpg" }, Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
