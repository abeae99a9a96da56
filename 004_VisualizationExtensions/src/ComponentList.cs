/*
 * Keeps the ordered items one content panel shows, with its title, info text, double-click
 * settings and a cached selection count. Items are made only through the Add and Insert methods,
 * which set group flags and the owner before the item enters the observable collection. Remove,
 * clear and selection methods recount the selection and raise OnSelectionChanged only when the
 * count moves. The scroll methods keep no scroll state of their own; they raise request events for
 * whichever panel listens.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// One list of items: the host fills it through IComponentList and then calls
    /// NotifyCollectionChanged once, which makes the panels that show it rebuild. Every item added
    /// gets this list as its Owner.
    /// </summary>
    [Guid("45609E61-4E32-48E7-A244-0862192CFADD")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ComponentList : IComponentList, INotifyPropertyChanged
    {
        /// <summary>
        /// Readonly and only ever emptied, never replaced, so anything bound to Components or to
        /// its change events stays attached across Clear.
        /// </summary>
        private readonly ObservableCollection<VisualComponent> components = new ObservableCollection<VisualComponent>();
        private readonly ContentSourceType componentListType;
        private string contentTitle;
        private string contentInfo;
        /// <summary>
        /// Changed only by UpdateSelectCount; setting Selected on an item directly leaves it stale
        /// until that method runs.
        /// </summary>
        private int selectCount;

        public ComponentList(ContentSourceType componentListType)
        {
            this.componentListType = componentListType;
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by NotifyCollectionChanged, after the host has finished a batch of changes.
        /// </summary>
        public event EventHandler OnCollectionChanged;

        /// <summary>
        /// Raised when the number of selected items changes.
        /// </summary>
        public event EventHandler OnSelectionChanged;

        public event ScrollRequestHandler OnScrollRequest;

        public event ScrollIntoViewHandler OnScrollIntoViewRequest;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Events

        #region Properties

        public ObservableCollection<VisualComponent> Components
        {
            get { return components; }
        }

        public ContentSourceType ComponentListType
        {
            get { return componentListType; }
        }

        /// <summary>
        /// A simple list stacks its items in one column (the info pages).
        /// </summary>
        public bool IsSimpleList { get; set; }

        public string ContentTitle
        {
            get { return contentTitle; }
            set
            {
                // An equal value raises no PropertyChanged, so assigning the same title again does
                // not disturb bound views; ContentInfo follows the same rule.
                if (contentTitle != value)
                {
                    contentTitle = value;
                    NotifyPropertyChanged("ContentTitle");
                }
            }
        }

        public string ContentInfo
        {
            get { return contentInfo; }
            set
            {
                if (contentInfo != value)
                {
                    contentInfo = value;
                    NotifyPropertyChanged("ContentInfo");
                }
            }
        }

        public bool TrackActionOnDoubleClick { get; set; }

        public bool AlbumActionOnDoubleClick { get; set; }

        public int SortingType { get; set; }

        public CollectionType CollectionType { get; set; }

        /// <summary>
        /// Count is announced only by NotifyCollectionChanged, so a binding to it lags behind the
        /// collection until that call.
        /// </summary>
        public int Count
        {
            get { return components.Count; }
        }

        public int SelectCount
        {
            get { return selectCount; }
        }

        /// <summary>
        /// The scroll offset of the panel that shows this list, kept for the host.
        /// </summary>
        public double CurrentScrollPosition { get; set; }

        #endregion Properties

        #region Adding

        /// <summary>
        /// Appending is an insert at the current end, so both paths set the group flags and Owner
        /// in exactly the same way.
        /// </summary>
        private T Add<T>(T component, bool isBeginGroup, bool isEndGroup) where T : VisualComponent
        {
            return Insert(components.Count, component, isBeginGroup, isEndGroup);
        }

        /// <summary>
        /// The flags and Owner are written before the item enters the collection, so collection
        /// change handlers already see them. An index outside 0..Count throws from the collection
        /// after the new item was already stamped.
        /// </summary>
        private T Insert<T>(int index, T component, bool isBeginGroup, bool isEndGroup) where T : VisualComponent
        {
            component.IsBeginGroup = isBeginGroup;
            component.IsEndGroup = isEndGroup;
            component.Owner = this;
            components.Insert(index, component);
            return component;
        }

        /// <summary>
        /// Texts, albums, categories and the action controls always enter outside any group; only
        /// list items and songs take group flags from the caller.
        /// </summary>
        public VisualText AddText()
        {
            return Add(new VisualText(), false, false);
        }

        public VisualAlbum AddAlbum()
        {
            return Add(new VisualAlbum(), false, false);
        }

        public VisualCategory AddCategory(bool isHeader)
        {
            return Add(new VisualCategory(isHeader), false, false);
        }

        public VisualListItem AddListItem(bool isBeginGroup, bool isEndGroup)
        {
            return Add(new VisualListItem(), isBeginGroup, isEndGroup);
        }

        public VisualListItem InsertListItem(int index, bool isBeginGroup, bool isEndGroup)
        {
            return Insert(index, new VisualListItem(), isBeginGroup, isEndGroup);
        }

        public VisualSong AddSong(bool isBeginGroup, bool isEndGroup)
        {
            return Add(new VisualSong(false), isBeginGroup, isEndGroup);
        }

        public VisualSong InsertSong(int index, bool isBeginGroup, bool isEndGroup)
        {
            return Insert(index, new VisualSong(false), isBeginGroup, isEndGroup);
        }

        public VisualCheckBox AddCheckBox(PlayerAction action)
        {
            return Add(new VisualCheckBox(action), false, false);
        }

        public VisualButton AddButton(PlayerAction action)
        {
            return Add(new VisualButton(action), false, false);
        }

        public VisualRadioButton AddRadioButton(PlayerAction action)
        {
            return Add(new VisualRadioButton(action), false, false);
        }

        #endregion Adding

        #region Reading

        public VisualComponent GetComponent(int index)
        {
            return components[index];
        }

        /// <summary>
        /// GetSong, GetAlbum, GetCategory and GetText return null when the item at the index is of
        /// another type, but throw for an index out of range.
        /// </summary>
        public VisualSong GetSong(int index)
        {
            return components[index] as VisualSong;
        }

        public VisualAlbum GetAlbum(int index)
        {
            return components[index] as VisualAlbum;
        }

        public VisualCategory GetCategory(int index)
        {
            return components[index] as VisualCategory;
        }

        public VisualText GetText(int index)
        {
            return components[index] as VisualText;
        }

        /// <summary>
        /// The first selected item of that type in list order, or null when none is; selected items
        /// of other types are ignored.
        /// </summary>
        public VisualSong GetSelectedSong()
        {
            return components.OfType<VisualSong>().FirstOrDefault(c => c.Selected);
        }

        public VisualAlbum GetSelectedAlbum()
        {
            return components.OfType<VisualAlbum>().FirstOrDefault(c => c.Selected);
        }

        public VisualCategory GetSelectedCategory()
        {
            return components.OfType<VisualCategory>().FirstOrDefault(c => c.Selected);
        }

        /// <summary>
        /// Songs and albums act on a double click when the host asks for it; a single click then
        /// only selects them.
        /// </summary>
        public bool NeedsActionOnDoubleClick(VisualComponent component)
        {
            if (component is VisualSong)
                return TrackActionOnDoubleClick;
            if (component is VisualAlbum)
                return AlbumActionOnDoubleClick;
            return false;
        }

        #endregion Reading

        #region Removing

        /// <summary>
        /// Removing an item that is not in the list changes nothing, yet the selection is still
        /// recounted.
        /// </summary>
        public void Remove(VisualComponent component)
        {
            components.Remove(component);
            UpdateSelectCount();
        }

        public void RemoveAt(int index)
        {
            components.RemoveAt(index);
            UpdateSelectCount();
        }

        public void Clear()
        {
            components.Clear();
            UpdateSelectCount();
        }

        /// <summary>
        /// Removes the items from startIndex to the end.
        /// </summary>
        public void Clear(int startIndex)
        {
            // Items go from the end one at a time, each raising its own collection change.
            // Example: 8 items and startIndex 5 removes items 7, 6 and 5 and keeps 5; a startIndex
            // at or past Count removes nothing, and a negative one empties the list.
            while (components.Count > startIndex)
                components.RemoveAt(components.Count - 1);
            UpdateSelectCount();
        }

        #endregion Removing

        #region Selection

        public void ClearSelections()
        {
            SetSelected(false);
        }

        public void SetAllSelected()
        {
            SetSelected(true);
        }

        /// <summary>
        /// Every item is flagged first and the count taken once afterwards, so OnSelectionChanged
        /// fires at most once for the whole change.
        /// </summary>
        private void SetSelected(bool selected)
        {
            foreach (VisualComponent component in components)
                component.Selected = selected;
            UpdateSelectCount();
        }

        /// <summary>
        /// Counts the selected items again; called after the selection was changed item by item.
        /// </summary>
        public void UpdateSelectCount()
        {
            // Example: 3 items were selected, the host selects one more and calls this; it counts
            // 4, stores it and raises both notifications, while a second call with no change
            // raises nothing.
            int count = components.Count(c => c.Selected);
            if (count != selectCount)
            {
                selectCount = count;
                NotifyPropertyChanged("SelectCount");
                OnSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion Selection

        #region Grouping, thumbnails, notification

        /// <summary>
        /// Makes the whole list one group: the first item begins it and the last ends it.
        /// </summary>
        public void OrganizeToOneGroup()
        {
            // Example with 3 items: item 0 gets only the begin flag, item 1 neither, item 2 only
            // the end flag; a single item gets both, and an empty list is left as is.
            for (int i = 0; i < components.Count; i++)
            {
                components[i].IsBeginGroup = i == 0;
                components[i].IsEndGroup = i == components.Count - 1;
            }
        }

        /// <summary>
        /// Drops the loaded thumbnails, so they are loaded again at the current scale.
        /// </summary>
        public void ResetThumbnails()
        {
            foreach (VisualComponent component in components)
                component.Thumbnail = null;
        }

        public void NotifyCollectionChanged()
        {
            // Count is announced before OnCollectionChanged, so bindings already show the new
            // count when listeners rebuild.
            NotifyPropertyChanged("Count");
            OnCollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Grouping, thumbnails, notification

        #region Scroll requests

        public void ScrollToPosition(double pos, bool smooth)
        {
            OnScrollRequest?.Invoke(this, new ScrollEventArgs(pos, smooth));
        }

        public void ScrollComponentIntoView(VisualComponent component, bool center)
        {
            // A null component, as when one of the searches below finds nothing, raises no
            // request.
            if (component != null)
                OnScrollIntoViewRequest?.Invoke(this, new ScrollIntoViewArgs(component, center));
        }

        /// <summary>
        /// Scrolls to the first item whose SortName begins with the typed keys, ignoring case.
        /// </summary>
        public void ScrollKeyBufIntoView(string componentSortName, bool center)
        {
            if (string.IsNullOrEmpty(componentSortName))
                return;
            // Items without a SortName are skipped, and the match follows the current culture.
            // Example: the keys "be" match a SortName "Beatles" but not "Abbey Road".
            ScrollComponentIntoView(components.FirstOrDefault(c => c.SortName != null &&
                c.SortName.StartsWith(componentSortName, StringComparison.CurrentCultureIgnoreCase)), center);
        }

        public void ScrollSelectedIntoView(bool center)
        {
            // Only the first selected item in list order is brought into view.
            ScrollComponentIntoView(components.FirstOrDefault(c => c.Selected), center);
        }

        #endregion Scroll requests
    }
}
