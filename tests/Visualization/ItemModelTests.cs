/*
 * Exercises the item model that the lists show. ComponentList holds components, counts selections
 * and raises events for selection, scrolling and collection changes. VisualAlbum cycles through
 * its images, and VisualCategory keeps a list of info texts. Handlers are attached after setup, so
 * the counts reflect only the steps under test.
 */
using System.Collections.Generic;
using System.Linq;
using VisualizationExtensions;
using Xunit;

namespace Tests.Visualization {
    /// <summary>
    /// The item model the host fills and the lists show; these classes load without WPF.
    /// </summary>
    public class ComponentListTests {
        [Fact]
        public void OrganizeToOneGroupMarksOnlyTheFirstBeginAndTheLastEnd() {
            var list = new ComponentList(ContentSourceType.NowPlayingPlaylist);
            list.AddListItem(false, false);
            list.AddSong(true, false);
            list.AddSong(false, false);
            list.AddSong(false, true);

            // After organising, only the first component begins a group and only the last one ends
            // it, whatever flags the items were added with.
            list.OrganizeToOneGroup();
            Assert.Equal(new[] { true, false, false, false }, list.Components.Select(c => c.IsBeginGroup));
            Assert.Equal(new[] { false, false, false, true }, list.Components.Select(c => c.IsEndGroup));
        }

        [Fact]
        public void SelectionIsCountedAndEachNewCountAnnounced() {
            var list = new ComponentList(ContentSourceType.AutoDjSelectionsSource);
            var items = Enumerable.Range(0, 3).Select(i => list.AddListItem(false, false)).ToList();
            int changes = 0;
            list.OnSelectionChanged += (s, e) => changes++;

            list.SetAllSelected();
            Assert.Equal(3, list.SelectCount);
            items[1].Selected = false;
            list.UpdateSelectCount();
            // SetAllSelected and the change from 3 to 2 each raise one event. The second
            // UpdateSelectCount finds no change and raises none, and removing the selected item
            // raises the third event.
            list.UpdateSelectCount();
            Assert.Equal(2, list.SelectCount);
            list.Remove(items[0]);
            Assert.Equal(1, list.SelectCount);
            Assert.Equal(3, changes);

            // ClearSelections unselects every item and raises the fourth event as the count falls
            // to 0.
            list.ClearSelections();
            Assert.Equal(0, list.SelectCount);
            Assert.All(list.Components, c => Assert.False(c.Selected));
            Assert.Equal(4, changes);
        }

        [Fact]
        public void ScrollRequestsRaiseTheirEvents() {
            var list = new ComponentList(ContentSourceType.CurrentCollection);
            var abba = list.AddCategory(false);
            abba.SortName = "ABBA";
            var beatles = list.AddCategory(false);
            beatles.SortName = "Beatles, The";
            var positions = new List<ScrollEventArgs>();
            var targets = new List<ScrollIntoViewArgs>();
            list.OnScrollRequest += (s, e) => positions.Add(e);
            list.OnScrollIntoViewRequest += (s, e) => targets.Add(e);

            list.ScrollToPosition(120.5, true);
            // The key buffer be matches the sort name Beatles, The and is centred as asked; zz
            // matches no sort name and raises no request.
            list.ScrollKeyBufIntoView("be", true);
            list.ScrollKeyBufIntoView("zz", true);
            abba.Selected = true;
            // The selected ABBA item is scrolled into view with Center false, as passed.
            list.ScrollSelectedIntoView(false);

            Assert.Equal(120.5, Assert.Single(positions).Position);
            Assert.True(positions[0].Smooth);
            Assert.Equal(2, targets.Count);
            Assert.Same(beatles, targets[0].Component);
            Assert.True(targets[0].Center);
            Assert.Same(abba, targets[1].Component);
            Assert.False(targets[1].Center);
        }

        [Fact]
        public void ClearEmptiesTheListOrItsTailAndNotifyRaisesCollectionChangedOnce() {
            var list = new ComponentList(ContentSourceType.PlaylistTrackList);
            for (int i = 0; i < 5; i++)
                list.AddSong(false, false).Selected = true;
            list.UpdateSelectCount();
            int changed = 0;
            list.OnCollectionChanged += (s, e) => changed++;

            // Clear(2) cuts the list to two items and recounts the selection, but raises no event;
            // only NotifyCollectionChanged raises OnCollectionChanged.
            list.Clear(2);
            Assert.Equal(2, list.Count);
            Assert.Equal(2, list.SelectCount);
            Assert.Equal(0, changed);
            list.NotifyCollectionChanged();
            Assert.Equal(1, changed);

            // Clear with no argument empties the list and resets the selection count to 0.
            list.Clear();
            Assert.Equal(0, list.Count);
            Assert.Equal(0, list.SelectCount);
        }
    }

    public class VisualComponentTests {
        /// <summary>
        /// Records property names only from this call on, so changes made before it are not
        /// counted.
        /// </summary>
        static List<string> Changes(VisualComponent component) {
            var names = new List<string>();
            component.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void ImagesAreDeliveredInTurnAndAgainFromTheFirst() {
            var album = new VisualAlbum();
            ImageStorageType storage;
            // With no images, the method returns null and ImageStorageType.None.
            Assert.Null(album.GetNextImageFile(out storage));
            Assert.Equal(ImageStorageType.None, storage);

            album.AddImageInfo("a.jpg", "origin a", "A", ImageStorageType.DatabaseMain);
            album.AddImageInfo("b.jpg", "origin b", "B", ImageStorageType.Reference);
            var changes = Changes(album);

            Assert.Equal("a.jpg", album.GetNextImageFile(out storage));
            Assert.Equal(ImageStorageType.DatabaseMain, storage);
            Assert.Equal("b.jpg", album.GetNextImageFile(out storage));
            Assert.Equal("B", album.ActivePictureInfo.Title);
            // After the last image the cycle wraps back to the first, and InitImageList restarts
            // it at the first.
            Assert.Equal("a.jpg", album.GetNextImageFile(out storage));
            album.GetNextImageFile(out storage);
            album.InitImageList();
            Assert.Equal("a.jpg", album.GetNextImageFile(out storage));
            // Five GetNextImageFile calls follow the subscription, and each one announces
            // ActivePictureInfo once.
            Assert.Equal(5, changes.Count(n => n == "ActivePictureInfo"));

            album.ClearImageInfoList();
            Assert.Equal(0, album.ImageCount);
            Assert.Null(album.GetNextImageFile(out storage));
        }

        [Fact]
        public void InfoTextsAreAnnouncedOnceForTheNewListAndOncePerBatch() {
            var artist = new VisualCategory(false);
            var changes = Changes(artist);

            artist.AddInfoComponent("Biography", "Formed in 1960", ParagraphStyleType.NarrowSection, true);
            artist.AddInfoComponent("Members", "Four", ParagraphStyleType.Title, false);
            ComponentList info = artist.InfoComponentList;
            int batches = 0;
            info.OnCollectionChanged += (s, e) => batches++;
            // The first AddInfoComponent creates the list and announces InfoComponentList once;
            // the batch notify then raises one OnCollectionChanged on that list.
            artist.NotifyInfoComponentListChanged();

            Assert.Equal(1, changes.Count(n => n == "InfoComponentList"));
            Assert.Equal(1, batches);
            Assert.True(info.IsSimpleList);
            var texts = info.Components.Cast<VisualText>().ToList();
            Assert.Equal(new[] { "Formed in 1960", "Four" }, texts.Select(t => t.Text));
            // The text added with true begins a group; the Title paragraph is a header and the
            // NarrowSection one is not.
            Assert.True(texts[0].IsBeginGroup && !texts[0].IsHeader && texts[1].IsHeader);

            artist.ClearInfoComponentList();
            artist.AddInfoComponent("Biography", "New", ParagraphStyleType.WideSection, false);
            // Clearing and adding again reuses the same list object, so no second
            // InfoComponentList change is raised.
            Assert.Same(info, artist.InfoComponentList);
            Assert.Single(info.Components);
            Assert.Equal(1, changes.Count(n => n == "InfoComponentList"));
        }
    }
}
