/*
 * Shows one PlayerInfo component list in a kinetic scroller: simple lists as a StackPanel of
 * templated ContentControls, others as a Canvas grid in which only the visible rows hold
 * ContentControls taken from per-type pools. Update at Start picks the list, BuildComponentList
 * subscribes to it and picks the flow, and RefreshComponentPositions builds the RowDef and
 * GridItem layout that scrolling, hit testing, scroll-into-view and the insert ruler all read.
 * Timers coalesce width and scaling changes (200 ms) and post-layout notifications (50 ms). Clicks
 * become selection changes and InteractionEvents according to SelectionBehaviour; during drags an
 * insert ruler is animated and hovering past an edge scrolls.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VisualizationExtensions
{
    /// <summary>
    /// The constructor adds the KineticScrollPanel and then the insert ruler as children, so the
    /// ruler draws above the list content. ComVisible(false) keeps the type out of COM interop.
    /// </summary>
    [ComVisible(false)]
    public class ComponentScrollPanel : StateGrid
    {
        #region Member variables

        /// <summary>
        /// A new GUID per panel instance, used as the owner key for ThumbnailManager's low- and
        /// high-priority queues, so clearing those queues here leaves entries queued by other
        /// panels alone.
        /// </summary>
        private string uniqueId;

        /// <summary>
        /// Assigned in Update at Start, or later by Info_PropertyChanged when an info list arrives.
        /// HandleCollectionChanged, the click handler and the layout methods return early while it
        /// is null.
        /// </summary>
        private ComponentList currentComponentList;

        /// <summary>
        /// Registered as attached, but only ComponentScrollPanel targets act on it: a new value
        /// goes straight to kineticScrollPanel.ScrollToDesiredRelativePosition. Defaults to 0;
        /// setting the same value again raises no callback, as with any dependency property.
        /// </summary>
        public static DependencyProperty DesiredRelativePositionProperty =
            DependencyProperty.RegisterAttached(
                "DesiredRelativePosition",
                typeof(double),
                typeof(ComponentScrollPanel),
                new UIPropertyMetadata((double)0, new PropertyChangedCallback(OnDesiredRelativePositionChanged)));

        /// <summary>
        /// Inherits lets a value set on an ancestor element reach this panel. The value picks the
        /// selection branch in KineticScroller_ComponentClicked, with SingleSelect as the default.
        /// </summary>
        public static readonly DependencyProperty SelectionBehaviourProperty =
            DependencyProperty.RegisterAttached(
                "SelectionBehaviour",
                typeof(SelectionBehaviourType),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(SelectionBehaviourType.SingleSelect,
                    FrameworkPropertyMetadataOptions.Inherits)
                );

        /// <summary>
        /// An output flag rather than an input: CheckRulersVisibility sets it to true when the
        /// content spans more than three pages, for bindings that show a letter bar.
        /// </summary>
        public static DependencyProperty LetterBarRequestedProperty =
            DependencyProperty.RegisterAttached(
                "LetterBarRequested",
                typeof(bool),
                typeof(ComponentScrollPanel),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Also written by CheckRulersVisibility; it turns true once the content exceeds 1.2 pages,
        /// a lower threshold than the letter bar's.
        /// </summary>
        public static DependencyProperty ScrollIndicationRequestedProperty =
            DependencyProperty.RegisterAttached(
                "ScrollIndicationRequested",
                typeof(bool),
                typeof(ComponentScrollPanel),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Read by BuildComponentList to set showAsGrid, showCovers and isInLineHeader, and by the
        /// stack layout to group narrow text sections when it equals Grid. A change runs
        /// RefreshComponentPositions, which lays out again using the flags BuildComponentList last
        /// set.
        /// </summary>
        public static DependencyProperty ListFlowProperty =
            DependencyProperty.RegisterAttached(
                "ListFlow",
                typeof(ListFlowType),
                typeof(ComponentScrollPanel),
                new UIPropertyMetadata(ListFlowType.Default, new PropertyChangedCallback(OnListFlowPropertyChanged)));

        /// <summary>
        /// Requested grid cell width in device-independent units, default 100. The grid layout fits
        /// as many whole columns as the panel width allows and then widens them to share that width
        /// equally; cover flows scale it by CoverScale first.
        /// </summary>
        public static DependencyProperty ColumnWidthProperty =
            DependencyProperty.RegisterAttached(
                "ColumnWidth",
                typeof(double),
                typeof(ComponentScrollPanel),
                new UIPropertyMetadata((double)100, new PropertyChangedCallback(OnColumnWidthPropertyChanged)));

        /// <summary>
        /// The DataTemplate properties from here on are chosen by GetTemplate from the component's
        /// runtime type. A null template leaves the ContentControl to WPF's default content
        /// presentation.
        /// </summary>
        public static readonly DependencyProperty AlbumTemplateProperty =
            DependencyProperty.RegisterAttached(
                "AlbumTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty SongTemplateProperty =
            DependencyProperty.RegisterAttached(
                "SongTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty CategoryTemplateProperty =
            DependencyProperty.RegisterAttached(
                "CategoryTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty TextTemplateProperty =
            DependencyProperty.RegisterAttached(
                "TextTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty ListItemTemplateProperty =
            DependencyProperty.RegisterAttached(
                "ListItemTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty CheckBoxTemplateProperty =
            DependencyProperty.RegisterAttached(
                "CheckBoxTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty ButtonTemplateProperty =
            DependencyProperty.RegisterAttached(
                "ButtonTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty RadioButtonTemplateProperty =
            DependencyProperty.RegisterAttached(
                "RadioButtonTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        public static readonly DependencyProperty DragTemplateProperty =
            DependencyProperty.RegisterAttached(
                "DragTemplate",
                typeof(DataTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        /// <summary>
        /// A ControlTemplate rather than a DataTemplate, because it is applied to the bare
        /// insertRuler Control during Update at Start.
        /// </summary>
        public static readonly DependencyProperty InsertRulerTemplateProperty =
            DependencyProperty.RegisterAttached(
                "InsertRulerTemplate",
                typeof(ControlTemplate),
                typeof(ComponentScrollPanel),
                new FrameworkPropertyMetadata(null)
                );

        /// <summary>
        /// Only Top and Bottom are read here. Top is where the first row starts and Bottom is extra
        /// space after the last row, in both the stack and the canvas layouts.
        /// </summary>
        public static DependencyProperty PaddingProperty =
            DependencyProperty.RegisterAttached(
                "Padding",
                typeof(Thickness),
                typeof(ComponentScrollPanel),
                new UIPropertyMetadata(new Thickness()));

        /// <summary>
        /// The constructor stores the panel itself in this property, so XAML inside the templates
        /// can reach the panel through an attached-property binding.
        /// </summary>
        public static DependencyProperty ThisProperty =
            DependencyProperty.RegisterAttached(
                "This",
                typeof(ComponentScrollPanel),
                typeof(ComponentScrollPanel),
                new UIPropertyMetadata(null));

        #endregion

        #region Properties

        /// <summary>
        /// Raised from the 50 ms position-notification timer after a relayout, once the ruler flags
        /// are updated, rather than on each change of the list.
        /// </summary>
        public event EventHandler CollectionChanged;

        /// <summary>
        /// Created in the constructor and never replaced; each BuildComponentList call gives it a
        /// new ContentPanel.
        /// </summary>
        private KineticScrollPanel kineticScrollPanel;

        /// <summary>
        /// The canvas layout's rows in top-to-bottom order, rebuilt by
        /// RefreshComponentPositionsComplexList; the stack layout does not fill it.
        /// </summary>
        public List<RowDef> Rows
        {
            get { return rows; }
        }

        public double DesiredRelativePosition
        {
            get { return (double)GetValue(DesiredRelativePositionProperty); }
            set { SetValue(DesiredRelativePositionProperty, value); }
        }

        public SelectionBehaviourType SelectionBehaviour
        {
            get { return (SelectionBehaviourType)GetValue(SelectionBehaviourProperty); }
            set { SetValue(SelectionBehaviourProperty, value); }
        }

        public bool LetterBarRequested
        {
            get { return (bool)GetValue(LetterBarRequestedProperty); }
            set { SetValue(LetterBarRequestedProperty, value); }
        }

        public bool ScrollIndicationRequested
        {
            get { return (bool)GetValue(ScrollIndicationRequestedProperty); }
            set { SetValue(ScrollIndicationRequestedProperty, value); }
        }

        public ListFlowType ListFlow
        {
            get { return (ListFlowType)GetValue(ListFlowProperty); }
            set { SetValue(ListFlowProperty, value); }
        }

        public double ColumnWidth
        {
            get { return (double)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }

        public DataTemplate AlbumTemplate
        {
            get { return (DataTemplate)GetValue(AlbumTemplateProperty); }
            set { SetValue(AlbumTemplateProperty, value); }
        }

        public DataTemplate SongTemplate
        {
            get { return (DataTemplate)GetValue(SongTemplateProperty); }
            set { SetValue(SongTemplateProperty, value); }
        }

        public DataTemplate CategoryTemplate
        {
            get { return (DataTemplate)GetValue(CategoryTemplateProperty); }
            set { SetValue(CategoryTemplateProperty, value); }
        }

        public DataTemplate TextTemplate
        {
            get { return (DataTemplate)GetValue(TextTemplateProperty); }
            set { SetValue(TextTemplateProperty, value); }
        }

        public DataTemplate ListItemTemplate
        {
            get { return (DataTemplate)GetValue(ListItemTemplateProperty); }
            set { SetValue(ListItemTemplateProperty, value); }
        }

        public DataTemplate CheckBoxTemplate
        {
            get { return (DataTemplate)GetValue(CheckBoxTemplateProperty); }
            set { SetValue(CheckBoxTemplateProperty, value); }
        }

        public DataTemplate ButtonTemplate
        {
            get { return (DataTemplate)GetValue(ButtonTemplateProperty); }
            set { SetValue(ButtonTemplateProperty, value); }
        }

        public DataTemplate RadioButtonTemplate
        {
            get { return (DataTemplate)GetValue(RadioButtonTemplateProperty); }
            set { SetValue(RadioButtonTemplateProperty, value); }
        }

        public DataTemplate DragTemplate
        {
            get { return (DataTemplate)GetValue(DragTemplateProperty); }
            set { SetValue(DragTemplateProperty, value); }
        }

        public ControlTemplate InsertRulerTemplate
        {
            get { return (ControlTemplate)GetValue(InsertRulerTemplateProperty); }
            set { SetValue(InsertRulerTemplateProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public ComponentScrollPanel This
        {
            get { return (ComponentScrollPanel)GetValue(ThisProperty); }
            set { SetValue(ThisProperty, value); }
        }

        /// <summary>
        /// The cast filters out any other element the attached property may be set on.
        /// </summary>
        private static void OnDesiredRelativePositionChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ComponentScrollPanel componentScrollPanel = target as ComponentScrollPanel;
            if (componentScrollPanel != null)
            {
                componentScrollPanel.kineticScrollPanel.ScrollToDesiredRelativePosition((double)e.NewValue);
            }
        }

        /// <summary>
        /// A new column width changes how many items fit in a row, so the whole layout is rebuilt.
        /// </summary>
        private static void OnColumnWidthPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ComponentScrollPanel componentScrollPanel = target as ComponentScrollPanel;
            if (componentScrollPanel != null)
            {
                componentScrollPanel.RefreshComponentPositions();
            }
        }

        /// <summary>
        /// Lays out again; showAsGrid and the other flow flags are computed in BuildComponentList,
        /// not here.
        /// </summary>
        private static void OnListFlowPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            ComponentScrollPanel componentScrollPanel = target as ComponentScrollPanel;
            if (componentScrollPanel != null)
            {
                componentScrollPanel.RefreshComponentPositions();
            }
        }

        public KineticScrollPanel KineticScrollPanel
        {
            get { return kineticScrollPanel; }
        }

        public ComponentList CurrentComponentList
        {
            get { return currentComponentList; }
        }

        #endregion

        /// <summary>
        /// Layout flags set by BuildComponentList from ListFlow and the list type: showAsGrid
        /// allows several columns, showCovers scales ColumnWidth by CoverScale, and isInLineHeader
        /// lets headers sit in a grid cell instead of taking a row of their own.
        /// </summary>
        private bool showAsGrid = false;
        private bool showCovers = false;
        private bool isInLineHeader = false;
        /// <summary>
        /// Results of the last canvas layout: the column width actually used and the height of the
        /// last row placed. Both hold 100 until a layout runs.
        /// </summary>
        private int actualColumnWidth = 100;
        private int actualRowHeight = 100;

        /// <summary>
        /// Set after the first subscription to the list's events, so later BuildComponentList calls
        /// do not subscribe again and the handlers do not run twice per event.
        /// </summary>
        private bool collectionAttached = false;
        /// <summary>
        /// True for album, artist and category info lists, whose items vary in height. GetTypeInfo
        /// then measures every component instead of reusing the first size measured for its type.
        /// </summary>
        private bool variableHeightList = false;

        /// <summary>
        /// Cache keyed by type id, holding the template, the measured cell size and the
        /// ContentControl pool behind GetContentControl and ReturnContentControl. It is cleared
        /// whenever sizes may have changed.
        /// </summary>
        private SortedList<string, VisualTypeInfo> typeInfoList = new SortedList<string, VisualTypeInfo>();

        /// <summary>
        /// notifyCollectionChangedTimer delays HandleCollectionChanged after width or scaling
        /// changes; notifyComponentPositionsChangedTimer delays the post-layout notifications. Each
        /// stops itself in its tick, so each start fires once.
        /// </summary>
        private DispatcherTimer notifyCollectionChangedTimer;
        private DispatcherTimer notifyComponentPositionsChangedTimer;

        /// <summary>
        /// One laid-out cell of the canvas layout. Position is in ContentPanel coordinates,
        /// Padding.Top included, and is fixed at creation; ContentControl is non-null only while
        /// the cell's row is realized.
        /// </summary>
        public class GridItem
        {
            public Point Position { get; private set; }
            public VisualComponent VisualComponent { get; private set; }
            public ContentControl ContentControl { get; set; }

            public GridItem(Point position, VisualComponent visualComponent)
            {
                Position = position;
                VisualComponent = visualComponent;
            }
        }

        /// <summary>
        /// One canvas row. RowHeight starts at the first item's height and grows to the tallest
        /// item added; VisibleRow tells UpdateVisibleComponents whether the row's controls are
        /// already realized.
        /// </summary>
        public class RowDef
        {
            public bool VisibleRow { get; set; }
            public int RowHeight { get; set; }
            public List<GridItem> Columns { get; private set; }

            public RowDef(int rowHeight)
            {
                VisibleRow = false;
                RowHeight = rowHeight;
                Columns = new List<GridItem>();
            }
        }

        private List<RowDef> rows = new List<RowDef>();

        /// <summary>
        /// Builds the child tree and the timers. The timers are created stopped, and only the
        /// events that need them start them.
        /// </summary>
        public ComponentScrollPanel()
        {
            uniqueId = Guid.NewGuid().ToString();

            kineticScrollPanel = new KineticScrollPanel();
            Children.Add(kineticScrollPanel);
            kineticScrollPanel.ComponentClicked += KineticScroller_ComponentClicked;
            // Each scroll realizes newly visible rows and releases hidden ones through
            // UpdateVisibleComponents.
            kineticScrollPanel.scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;

            // A selected item is scrolled into view 500 ms after the click; the tick skips the
            // scroll if the user is scrolling by then.
            scrollSelectedIntoViewTimer = new DispatcherTimer();
            scrollSelectedIntoViewTimer.Tick += ScrollSelectedIntoViewTimer_Tick;
            scrollSelectedIntoViewTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            scrollSelectedIntoViewTimer.Stop();

            // While a drag hovers, polls the mouse every 200 ms and scrolls when the pointer is
            // beyond the top or bottom edge.
            scrollDragOverTimer = new DispatcherTimer();
            scrollDragOverTimer.Tick += ScrollDragOverTimer_Tick;
            scrollDragOverTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            scrollDragOverTimer.Stop();

            notifyCollectionChangedTimer = new DispatcherTimer();
            notifyCollectionChangedTimer.Tick += NotifyCollectionChangedTimer_Tick;
            notifyCollectionChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            notifyCollectionChangedTimer.Stop();

            notifyComponentPositionsChangedTimer = new DispatcherTimer();
            notifyComponentPositionsChangedTimer.Tick += NotifyComponentPositionsChangedTimer_Tick;
            notifyComponentPositionsChangedTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            notifyComponentPositionsChangedTimer.Stop();

            // The ruler starts fully transparent and never takes hit tests, so it cannot catch
            // drops or clicks meant for the items under it. Top alignment makes its
            // TranslateTransform Y the distance from the panel's top.
            insertRuler = new Control();
            insertRuler.Opacity = 0;
            insertRulerVisible = false;
            insertRuler.IsHitTestVisible = false;
            insertRuler.VerticalAlignment = VerticalAlignment.Top;
            insertRulerTranslateTransform = new TranslateTransform();
            insertRuler.RenderTransform = insertRulerTranslateTransform;
            Children.Add(insertRuler);

            This = this;
        }

        /// <summary>
        /// CoverScale and scaled templates change cell sizes, so scaling changes trigger a
        /// remeasure through PresentationWindow_ScalingChanged.
        /// </summary>
        public override void Init(PresentationWindow presentationWindow)
        {
            base.Init(presentationWindow);
            presentationWindow.ScalingChanged += PresentationWindow_ScalingChanged;
        }

        /// <summary>
        /// Each flag is set only when it differs, so bindings see no redundant changes. Example:
        /// 2.5 pages give LetterBarRequested false and ScrollIndicationRequested true; 4 pages give
        /// both true.
        /// </summary>
        private void CheckRulersVisibility()
        {
            double pageCount = kineticScrollPanel.GetPageCount();
            bool isAbove = pageCount > 3;
            if (LetterBarRequested != isAbove) LetterBarRequested = isAbove;
            isAbove = pageCount > 1.2;
            if (ScrollIndicationRequested != isAbove) ScrollIndicationRequested = isAbove;
        }

        /// <summary>
        /// The body runs only at Start and only while no list is attached, so later updates leave
        /// the attached list in place.
        /// </summary>
        public override void Update(UpdateReason updateReason)
        {
            if (updateReason == UpdateReason.Start && currentComponentList == null)
            {
                switch (ContentSource)
                {
                    case ContentSourceType.CurrentCollection: currentComponentList = PlayerInfo.Instance.CurrentCollection; break;
                    case ContentSourceType.CurrentArtistCollection: currentComponentList = PlayerInfo.Instance.CurrentArtistCollection; break;
                    case ContentSourceType.CurrentOverview: currentComponentList = PlayerInfo.Instance.CurrentOverview; break;
                    case ContentSourceType.CollectionMenu: currentComponentList = PlayerInfo.Instance.CollectionMenu; break;
                    case ContentSourceType.ArtistAlphabetMenu: currentComponentList = PlayerInfo.Instance.ArtistAlphabetMenu; break;
                    case ContentSourceType.SortByMenu: currentComponentList = PlayerInfo.Instance.SortByMenu; break;
                    case ContentSourceType.NowPlayingPlaylist: currentComponentList = PlayerInfo.Instance.NowPlayingPlaylist; break;
                    case ContentSourceType.NowPlayingPlaylistInfo: currentComponentList = PlayerInfo.Instance.NowPlayingPlaylistInfo; break;
                    case ContentSourceType.ResultsTrackList: currentComponentList = PlayerInfo.Instance.ResultsTrackList; break;
                    case ContentSourceType.ResultsCollection: currentComponentList = PlayerInfo.Instance.ResultsCollection; break;
                    case ContentSourceType.ResultsInfo: currentComponentList = PlayerInfo.Instance.ResultsInfo; break;
                    case ContentSourceType.PlaylistMenu: currentComponentList = PlayerInfo.Instance.PlaylistMenu; break;
                    case ContentSourceType.PlaylistTrackList: currentComponentList = PlayerInfo.Instance.PlaylistTrackList; break;
                    case ContentSourceType.PlaylistInfo: currentComponentList = PlayerInfo.Instance.PlaylistInfo; break;
                    case ContentSourceType.AutoDjMenu: currentComponentList = PlayerInfo.Instance.AutoDjMenu; break;
                    case ContentSourceType.AutoDjPresets: currentComponentList = PlayerInfo.Instance.AutoDjPresets; break;
                    case ContentSourceType.AutoDjSelectionsSource: currentComponentList = PlayerInfo.Instance.AutoDjSelectionsSource; break;
                    case ContentSourceType.AutoDjSelectionsDestination: currentComponentList = PlayerInfo.Instance.AutoDjSelectionsDestination; break;
                    case ContentSourceType.AutoDjFilterInfo: currentComponentList = PlayerInfo.Instance.AutoDjFilterInfo; break;
                    // An info list may not exist yet at Start. The panel then waits for the info
                    // object's InfoComponentList change, and because the list stays null
                    // meanwhile, BuildComponentList below returns early.
                    case ContentSourceType.AlbumInfo:
                        variableHeightList = true;
                        if (PlayerInfo.Instance.AlbumInfo.InfoComponentList != null)
                        {
                            currentComponentList = PlayerInfo.Instance.AlbumInfo.InfoComponentList;
                        }
                        else
                        {
                            PlayerInfo.Instance.AlbumInfo.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Info_PropertyChanged);
                        }
                        break;
                    case ContentSourceType.AlbumInfoTrackList: currentComponentList = PlayerInfo.Instance.AlbumInfoTrackList; break;
                    case ContentSourceType.ArtistInfo:
                        variableHeightList = true;
                        if (PlayerInfo.Instance.ArtistInfo.InfoComponentList != null)
                        {
                            currentComponentList = PlayerInfo.Instance.ArtistInfo.InfoComponentList;
                        }
                        else
                        {
                            PlayerInfo.Instance.ArtistInfo.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Info_PropertyChanged);
                        }
                        break;
                    case ContentSourceType.CategoryInfo:
                        variableHeightList = true;
                        if (PlayerInfo.Instance.CategoryInfo.InfoComponentList != null)
                        {
                            currentComponentList = PlayerInfo.Instance.CategoryInfo.InfoComponentList;
                        }
                        else
                        {
                            PlayerInfo.Instance.CategoryInfo.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Info_PropertyChanged);
                        }
                        break;
                    case ContentSourceType.SettingsMenu: currentComponentList = PlayerInfo.Instance.SettingsMenu; break;
                    case ContentSourceType.SettingsDetailsMenu: currentComponentList = PlayerInfo.Instance.SettingsDetailsMenu; break;
                    case ContentSourceType.PlaylistOptionsMenu: currentComponentList = PlayerInfo.Instance.PlaylistOptionsMenu; break;
                    case ContentSourceType.PlaylistOptionsDetailsMenu: currentComponentList = PlayerInfo.Instance.PlaylistOptionsDetailsMenu; break;
                    case ContentSourceType.SoundMenu: currentComponentList = PlayerInfo.Instance.SoundMenu; break;
                    case ContentSourceType.SoundEqPresetsMenu: currentComponentList = PlayerInfo.Instance.SoundEqPresetsMenu; break;
                }

                // Also returns early when ContentSource matched no case, since the list stays
                // null.
                BuildComponentList();

                // Applied once, together with the first list lookup, even when the list is still
                // pending.
                insertRuler.Template = InsertRulerTemplate;
            }
        }

        /// <summary>
        /// Fires for the AlbumInfo, ArtistInfo or CategoryInfo object subscribed in Update. The
        /// sender is cast to VisualComponent to read its new InfoComponentList, and the whole panel
        /// is rebuilt from it.
        /// </summary>
        private void Info_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "InfoComponentList")
            {
                VisualComponent component = (VisualComponent)sender;
                currentComponentList = component.InfoComponentList;
                BuildComponentList();
            }
        }

        /// <summary>
        /// Lets the list model request scrolling. The component is looked up in the current layout,
        /// so the request works only after a layout that contains it.
        /// </summary>
        private void CurrentComponentList_OnScrollIntoViewRequest(object sender, ScrollIntoViewArgs scrollIntoViewArgs)
        {
            ScrollIntoView(scrollIntoViewArgs.Component, scrollIntoViewArgs.Center);
        }

        /// <summary>
        /// An absolute position from the model, passed to the scroller with or without smoothing.
        /// </summary>
        private void CurrentComponentList_OnScrollRequest(object sender, ScrollEventArgs scrollEventArgs)
        {
            ScrollTo(scrollEventArgs.Position, scrollEventArgs.Smooth);
        }

        private void CurrentComponentList_CollectionChanged(object sender, EventArgs eventArgs)
        {
            HandleCollectionChanged();
        }

        /// <summary>
        /// Resets the flow flags, subscribes to the list once, chooses grid flow and the panel
        /// type, then rebuilds the layout. A new ContentPanel is created and handed to the scroller
        /// on every call.
        /// </summary>
        private void BuildComponentList()
        {
            showAsGrid = false;
            isInLineHeader = false;

            if (currentComponentList == null || currentComponentList.Components == null)
                return;

            if (!collectionAttached)
            {
                currentComponentList.OnCollectionChanged += new EventHandler(CurrentComponentList_CollectionChanged);
                currentComponentList.OnScrollRequest += new ScrollRequestHandler(CurrentComponentList_OnScrollRequest);
                currentComponentList.OnScrollIntoViewRequest += new ScrollIntoViewHandler(CurrentComponentList_OnScrollIntoViewRequest);
                collectionAttached = true;
            }

            typeInfoList.Clear();

            // With the Default flow, only collection-style lists (the current, temporary and
            // artist collections, the alphabet menu and the collection menu) are shown as a grid;
            // all other lists stack in one column.
            if (ListFlow == ListFlowType.Default)
            {
                if (currentComponentList.ComponentListType == ContentSourceType.CurrentCollection ||
                    currentComponentList.ComponentListType == ContentSourceType.CurrentTempCollection ||
                    currentComponentList.ComponentListType == ContentSourceType.CurrentArtistCollection ||
                    currentComponentList.ComponentListType == ContentSourceType.ArtistAlphabetMenu ||
                    currentComponentList.ComponentListType == ContentSourceType.CollectionMenu)
                {
                    showAsGrid = true;
                }
            }
            else if (ListFlow == ListFlowType.Grid)
            {
                showAsGrid = true;
            }
            else if (ListFlow == ListFlowType.GridCovers)
            {
                showAsGrid = true;
                showCovers = true;
            }
            else if (ListFlow == ListFlowType.GridCoversInLineHeader)
            {
                showAsGrid = true;
                showCovers = true;
                isInLineHeader = true;
            }

            // Simple lists use a vertical StackPanel that lays out every item itself. Other lists
            // use a Canvas on which this class positions and virtualizes the rows.
            if (currentComponentList.IsSimpleList)
            {
                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Vertical;
                kineticScrollPanel.ContentPanel = stackPanel;
            }
            else
            {
                kineticScrollPanel.ContentPanel = new Canvas();
            }
            // The handler on the new panel turns width changes into a delayed relayout.
            kineticScrollPanel.ContentPanel.SizeChanged += new SizeChangedEventHandler(ContentPanel_SizeChanged);

            HandleCollectionChanged();
        }

        /// <summary>
        /// Any size change stops a pending relayout, and only a width change restarts the 200 ms
        /// wait, so a resize that fires many width changes ends in one relayout 200 ms after the
        /// last. The layout itself sets ContentPanel.Height, which raises height-only changes.
        /// </summary>
        private void ContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (currentComponentList == null || currentComponentList.IsSimpleList)
                return;
            notifyCollectionChangedTimer.Stop();
            if (e.WidthChanged)
            {
                notifyCollectionChangedTimer.Start();
            }
        }

        /// <summary>
        /// Cached cell sizes were measured at the old scale, so the cache is dropped before the
        /// delayed relayout. Stopping and then starting the timer restarts the 200 ms wait.
        /// </summary>
        private void PresentationWindow_ScalingChanged(object sender, EventArgs e)
        {
            if (currentComponentList == null || currentComponentList.IsSimpleList)
                return;
            typeInfoList.Clear();
            notifyCollectionChangedTimer.Stop();
            notifyCollectionChangedTimer.Start();
        }

        /// <summary>
        /// Stops after one run, because a DispatcherTimer otherwise keeps ticking at its interval.
        /// </summary>
        private void NotifyCollectionChangedTimer_Tick(object sender, EventArgs e)
        {
            HandleCollectionChanged();
            notifyCollectionChangedTimer.Stop();
        }

        /// <summary>
        /// Stops first, so one start yields one notification. It then updates the ruler flags from
        /// the new page count, tells listeners, and runs the scroller's bounce-back check last,
        /// after the new content size is in place.
        /// </summary>
        private void NotifyComponentPositionsChangedTimer_Tick(object sender, EventArgs e)
        {
            notifyComponentPositionsChangedTimer.Stop();
            CheckRulersVisibility();
            if (CollectionChanged != null) CollectionChanged(this, EventArgs.Empty);
            kineticScrollPanel.CheckBounceBack();
        }

        /// <summary>
        /// Queues thumbnails for this panel again: it clears the panel's low-priority queue and
        /// adds the first 50 components. In the canvas layout, components further down reach the
        /// high-priority queue through UpdateVisibleComponents when their rows are realized.
        /// </summary>
        private void HandleCollectionChanged()
        {
            if (currentComponentList == null)
                return;

            ThumbnailManager.Instance.ClearLowPrioQueue(uniqueId);

            foreach (VisualComponent visualComponent in currentComponentList.Components.Take(50))
            {
                ThumbnailManager.Instance.AddLowPrioComponent(uniqueId, visualComponent);
                // The handler is removed before it is attached, so a component seen in several
                // rebuilds holds it only once.
                visualComponent.PropertyChanged -= Component_PropertyChanged;
                visualComponent.PropertyChanged += Component_PropertyChanged;
            }

            RefreshComponentPositions();
        }

        /// <summary>
        /// A changed thumbnail file name puts the component back in this panel's low-priority
        /// queue. Only the components hooked in HandleCollectionChanged raise this.
        /// </summary>
        private void Component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ThumbnailFileName")
            {
                VisualComponent component = (VisualComponent)sender;
                ThumbnailManager.Instance.AddLowPrioComponent(uniqueId, component);
            }
        }

        /// <summary>
        /// Records the new offset in the list model, then realizes or releases rows for the moved
        /// viewport; that second step applies to the canvas layout only.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (currentComponentList != null)
            {
                currentComponentList.CurrentScrollPosition = kineticScrollPanel.ScrollViewerActualOffset;
            }

            UpdateVisibleComponents();
        }

        /// <summary>
        /// Linear scan of the ContentPanel's direct children. In the canvas layout only realized
        /// rows have controls, and in the stack layout narrow sections inside a horizontal group
        /// panel are not direct children; both cases return null.
        /// </summary>
        public ContentControl FindContentControlByComponent(VisualComponent component)
        {
            Panel panel = kineticScrollPanel.ContentPanel;
            if (panel != null)
            {
                foreach (ContentControl control in panel.Children.OfType<ContentControl>())
                {
                    if (control.Content == component)
                        return control;
                }
            }
            return null;
        }

        /// <summary>
        /// Locates the component, in the stack layout by translating its control into panel
        /// coordinates and in the canvas layout from its GridItem and row height. It then scrolls
        /// smoothly, either only as far as needed or so that the item is centered.
        /// </summary>
        private void ScrollIntoView(VisualComponent component, bool center)
        {
            int offset = (int)kineticScrollPanel.ScrollViewerActualOffset;
            int viewSize = (int)kineticScrollPanel.ScrollViewerActualSize;

            int pos = -1;
            int size = -1;
            bool foundControl = false;
            bool alreadyVisible = false;

            if (currentComponentList != null && currentComponentList.IsSimpleList)
            {
                foreach (ContentControl contentControl in kineticScrollPanel.ContentPanel.Children.OfType<ContentControl>())
                {
                    if (contentControl.Content == component)
                    {
                        pos = (int)contentControl.TranslatePoint(new Point(0, 0), kineticScrollPanel.ContentPanel).Y;
                        size = (int)contentControl.ActualHeight;
                        foundControl = true;
                        break;
                    }
                }
            }
            else
            {
                // Rows are scanned top to bottom; the inner break leaves the row loop through the
                // pos check below.
                foreach (RowDef rowDef in rows)
                {
                    foreach (GridItem gridItem in rowDef.Columns)
                    {
                        if (gridItem.VisualComponent == component)
                        {
                            pos = (int)gridItem.Position.Y;
                            size = rowDef.RowHeight;
                            foundControl = true;
                            break;
                        }
                    }

                    if (pos != -1)
                        break;
                }
            }

            // Visible means both the top and the bottom edge lie inside offset to offset plus
            // viewSize, so a partly visible item is still scrolled. Example: offset 1000, viewSize
            // 600, item at 1550 with height 100: the top is inside but the bottom at 1650 is not,
            // so it scrolls.
            if (foundControl)
            {
                bool firstEndVisible = pos >= offset && pos <= offset + viewSize;
                bool lastEndVisible = pos + size >= offset && pos + size <= offset + viewSize;
                if (firstEndVisible || lastEndVisible)
                {
                    if (firstEndVisible && lastEndVisible)
                        alreadyVisible = true;
                }
            }

            // Centering scrolls even when the item is already visible. Example: pos 1700, size
            // 100, scroller height 600: the center is 1750 and the target 1750 - 300 = 1450,
            // clamped to between 0 and the scrollable size.
            if (center)
            {
                int centerPos = pos + (size / 2);
                int scrollOffset = (int)(centerPos - kineticScrollPanel.ActualHeight / 2);
                if (scrollOffset < 0)
                    scrollOffset = 0;
                else if (scrollOffset > (int)kineticScrollPanel.ScrollViewerScrollableSize)
                    scrollOffset = (int)kineticScrollPanel.ScrollViewerScrollableSize;
                kineticScrollPanel.ScrollSmoothToPos(scrollOffset, 50);
            }
            else if (!alreadyVisible)
            {
                if (pos < offset)
                {
                    kineticScrollPanel.ScrollSmoothToPos(pos, 50);
                }
                else
                {
                    kineticScrollPanel.ScrollSmoothToPos(pos + size - kineticScrollPanel.ScrollViewerActualSize + 1, 50);
                }
            }
        }

        private void ScrollTo(double absPos, bool smooth)
        {
            kineticScrollPanel.ScrollTo(absPos, smooth);
        }

        /// <summary>
        /// Works in the scroller's coordinates, so the result reflects the current offset: both the
        /// top and the bottom must lie between 0 and the scroller height.
        /// </summary>
        private bool IsControlFullyVisible(ContentControl control)
        {
            Point pt = control.TranslatePoint(new Point(0, 0), kineticScrollPanel);
            double yOff1 = pt.Y;
            double yOff2 = pt.Y + control.ActualHeight;
            if (yOff1 >= 0 && yOff1 <= kineticScrollPanel.ActualHeight && yOff2 >= 0 && yOff2 <= kineticScrollPanel.ActualHeight)
                return true;
            else
                return false;
        }

        /// <summary>
        /// The delayed target for scrollSelectedIntoViewTimer. Clicks clear it and set it anew, so
        /// only the latest request is acted on.
        /// </summary>
        private DispatcherTimer scrollSelectedIntoViewTimer;
        private VisualComponent scrollIntoViewComponent;

        /// <summary>
        /// Skips the scroll while the scroller is moving or the scroll viewer holds the mouse
        /// capture, so a fling or a press-drag is not interrupted.
        /// </summary>
        private void ScrollSelectedIntoViewTimer_Tick(object sender, EventArgs e)
        {
            scrollSelectedIntoViewTimer.Stop();
            if (!kineticScrollPanel.IsScrolling && !kineticScrollPanel.scrollViewer.IsMouseCaptured && scrollIntoViewComponent != null)
            {
                ScrollIntoView(scrollIntoViewComponent, false);
            }
        }

        /// <summary>
        /// The anchor for Shift and Ctrl+Shift ranges in MultiSelect. Plain and Ctrl clicks set it,
        /// Shift clicks leave it as is, and it is never cleared here.
        /// </summary>
        private VisualComponent lastSelectedComponent;

        /// <summary>
        /// Reads the live keyboard state at the time of the click rather than from the event.
        /// </summary>
        private static bool KeyCtrlDown()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        private static bool KeyShiftDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        /// <summary>
        /// Handles each click from the scroller in a fixed order: cancel a pending
        /// scroll-into-view, run the action of a button-like component, work out the range a header
        /// click covers, take one of the right-click, cover, double-click or selection branches,
        /// and finally refresh the owner's selected count.
        /// </summary>
        private void KineticScroller_ComponentClicked(object sender, ComponentActionEventArgs e)
        {
            if (currentComponentList == null)
                return;

            // Cancel any pending requests to scroll selected into view
            scrollIntoViewComponent = null;
            scrollSelectedIntoViewTimer.Stop();

            // Allow to press button/checkbox/radiobutton component even if it not selected yet
            if (e.VisualComponent is VisualCheckBox)
            {
                VisualCheckBox visualCheckBox = (VisualCheckBox)e.VisualComponent;
                // The action receives this panel and the component's Tag; selection handling still
                // follows below.
                visualCheckBox.Action.Execute(this, visualCheckBox.Tag);
            }
            else if (e.VisualComponent is VisualButton)
            {
                VisualButton visualButton = (VisualButton)e.VisualComponent;
                visualButton.Action.Execute(this, visualButton.Tag);
            }
            else if (e.VisualComponent is VisualRadioButton)
            {
                VisualRadioButton visualRadioButton = (VisualRadioButton)e.VisualComponent;
                visualRadioButton.Action.Execute(this, visualRadioButton.Tag);
            }

            // Selecting tracks using the header of an album:
            // identify range of selected components and check whether their full range is already selected
            // if true, selected headered components will be deselected by click, in othe case clicked and components below will be selected
            List<VisualComponent> selectedRange = new List<VisualComponent>();
            // rangeIsSelected turns true when any item of the range is selected;
            // rangeIsAlreadySelected stays true only when all of them are. Example: a header and
            // three songs with one song selected give true and false.
            bool rangeIsSelected = false;
            bool rangeIsAlreadySelected = true;

            // Attention: Hit is on a header, no matter wheter the option is set
            if (e.HeaderAreaHit)
            {
                // The range starts at the clicked header and runs through the first component
                // marked IsEndGroup, that one included; without such a marker it runs to the end
                // of the list.
                bool beginFound = false;
                foreach (VisualComponent visualComponent in currentComponentList.Components)
                {
                    if (visualComponent == e.VisualComponent)
                        beginFound = true;
                    if (beginFound)
                    {
                        selectedRange.Add(visualComponent);
                        if (visualComponent.Selected)
                            rangeIsSelected = true;
                        else
                            rangeIsAlreadySelected = false;

                        if (visualComponent.IsEndGroup)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // For a plain item hit the range is the item alone, and both flags equal its own
                // selection state.
                selectedRange.Add(e.VisualComponent);
                rangeIsSelected = e.VisualComponent.Selected;
                rangeIsAlreadySelected = e.VisualComponent.Selected;
            }


            // A right-click on an unselected item first makes it the only selection. It then sends
            // an InteractionEvent with the click point in presentation-window coordinates, flagged
            // when a header or cover area was hit.
            if (e.RightClick)
            {
                if (!e.VisualComponent.Selected)
                {
                    e.VisualComponent.Selected = true;
                    foreach (VisualComponent visualComponent in currentComponentList.Components)
                    {
                        if (visualComponent != e.VisualComponent)
                            visualComponent.Selected = false;
                    }
                    scrollIntoViewComponent = e.VisualComponent;
                    scrollSelectedIntoViewTimer.Start();
                }

                Point pt = this.TranslatePoint(new Point(e.PosX, e.PosY), presentationWindow);
                InteractionEvent interactionEvent = new InteractionEvent(e.VisualComponent, (int)pt.X, (int)pt.Y, (e.HeaderAreaHit || e.CoverAreaHit));
                PlayerActionManager.SendEvent(interactionEvent);
            }
            else if (!e.DragProposed && e.CoverAreaHit && e.VisualComponent is VisualSong)
            {
                InteractionEvent interactionEvent = new InteractionEvent((VisualSong)e.VisualComponent, true);
                PlayerActionManager.SendEvent(interactionEvent);
            }
            else if (!e.DragProposed && e.DoubleClick && currentComponentList.NeedsActionOnDoubleClick(e.VisualComponent))
            {
                InteractionEvent interactionEvent = new InteractionEvent(e.VisualComponent);
                PlayerActionManager.SendEvent(interactionEvent);
            }
            else
            {
                switch (SelectionBehaviour)
                {
                    // Selects the clicked item alone and schedules it to scroll into view. Lists
                    // that act on double-click wait for it; the others get the event at once
                    // unless a drag is starting.
                    case SelectionBehaviourType.SingleSelect:
                        e.VisualComponent.Selected = true;
                        foreach (VisualComponent visualComponent in currentComponentList.Components)
                        {
                            if (visualComponent != e.VisualComponent)
                                visualComponent.Selected = false;
                        }

                        if (!e.DragProposed && !currentComponentList.NeedsActionOnDoubleClick(e.VisualComponent))
                        {
                            InteractionEvent interactionEvent = new InteractionEvent(e.VisualComponent);
                            PlayerActionManager.SendEvent(interactionEvent);
                        }

                        scrollIntoViewComponent = e.VisualComponent;
                        scrollSelectedIntoViewTimer.Start();
                        break;

                    // Toggles only the clicked item; the header range is not used here.
                    case SelectionBehaviourType.IncrementalSelect:
                        e.VisualComponent.Selected = !e.VisualComponent.Selected;
                        break;

                    // The modifier keys pick the branch. Because && binds tighter than ||, a
                    // modifier click made before any anchor exists falls into the plain-click
                    // branch.
                    case SelectionBehaviourType.MultiSelect:
                        if (e.DragProposed && e.VisualComponent.Selected)
                        {
                            // Don't change anything if we are about to drag a selected item
                        }
                        else if (!KeyCtrlDown() && !KeyShiftDown() || lastSelectedComponent == null)
                        {
                            // Update selection from clicked item
                            if(!PlayerInfo.Instance.Preferences.JoinSelections)
                            {
                                // The whole range is selected, so a header click selects its
                                // entire group.
                                selectedRange.ForEach(component => component.Selected = true);
                                
                                // Deselect rest of all components
                                foreach (VisualComponent visualComponent in currentComponentList.Components)
                                {
                                    if (!selectedRange.Contains(visualComponent))
                                        visualComponent.Selected = false;
                                }
                            }
                            else
                            {
                                // Reverse selection state of the whole range if JoinSelections is enabled
                                // i.e if some selected in range:   unselect all
                                //     if not, i.e all are unselected:   select all
                                bool newState = !rangeIsSelected;
                                selectedRange.ForEach(component => component.Selected = newState);

                            }

                            // The clicked item becomes the anchor for later Shift clicks, even
                            // when JoinSelections has just unselected it.
                            lastSelectedComponent = e.VisualComponent;

                            if (!e.DragProposed && !currentComponentList.NeedsActionOnDoubleClick(e.VisualComponent))
                            {
                                InteractionEvent interactionEvent = new InteractionEvent(e.VisualComponent);
                                PlayerActionManager.SendEvent(interactionEvent);
                            }
                        }
                        else if (KeyCtrlDown() && !KeyShiftDown())
                        {
                            // Add/remove from selection
                            if (rangeIsAlreadySelected)
                                selectedRange.ForEach(clicked => clicked.Selected = false);
                            else
                                selectedRange.ForEach(clicked => clicked.Selected = true);
                            // Ctrl toggles the range as a whole: a fully selected range is
                            // cleared, any other is completely selected, and the clicked item
                            // becomes the new anchor.
                            lastSelectedComponent = e.VisualComponent;
                        }
                        else if (!KeyCtrlDown() && KeyShiftDown())
                        {
                            // Extend selection / swap on first or last item
                            bool swap = false;
                            bool lastSelected = false;
                            // Walks the whole list once. swap flips at the anchor and again at the
                            // far end of the range, so the items between are selected and all
                            // others cleared. Example: A B C D E with anchor B and a click on D
                            // give B, C, D; with anchor D and a click on B, the range's first item
                            // flips swap on and the anchor flips it off, again giving B to D.
                            foreach (VisualComponent visualComponent in currentComponentList.Components)
                            {
                                if (visualComponent == lastSelectedComponent || 
                                    (visualComponent == selectedRange.Last() && lastSelected) ||    // swap components if
                                    (visualComponent == selectedRange.First() && !lastSelected))    // interval is long enough (more than one)
                                {
                                    if (visualComponent == lastSelectedComponent)
                                        lastSelected = true;
                                    swap = !swap;
                                    visualComponent.Selected = true;
                                }
                                else
                                {
                                    visualComponent.Selected = swap;
                                }
                            }
                        }
                        else if (KeyCtrlDown() && KeyShiftDown())
                        {
                            // Discontinous select (not an accurate "paint shop" equivalent)
                            bool pattern = false;
                            bool lastSelected = false;
                            // The same walk as with Shift, but items outside the span keep their
                            // state, so the span is added to the existing selection.
                            foreach (VisualComponent visualComponent in currentComponentList.Components)
                            {
                                if (visualComponent == lastSelectedComponent || 
                                    (visualComponent == selectedRange.Last() && lastSelected) ||    // swap components if
                                    (visualComponent == selectedRange.First() && !lastSelected))    // interval is long enough (more than one)
                                {
                                    if (visualComponent == lastSelectedComponent)
                                        lastSelected = true;
                                    pattern = !pattern;
                                    visualComponent.Selected = true;
                                }
                                else if (pattern)
                                {
                                    visualComponent.Selected = true;
                                }
                            }
                        }

                        // After any MultiSelect branch, a clicked item that ended up selected is
                        // scrolled into view after the delay.
                        if (e.VisualComponent.Selected)
                        {
                            scrollIntoViewComponent = e.VisualComponent;
                            scrollSelectedIntoViewTimer.Start();
                        }
                        break;
                }
            }

            // Runs after every branch, including right-clicks and cover clicks, on the clicked
            // component's owner.
            e.VisualComponent.Owner.UpdateSelectCount();
        }

        /// <summary>
        /// Only albums and songs may be dropped, and only on a panel showing the now-playing
        /// playlist.
        /// </summary>
        public override bool AcceptsDropComponent(VisualComponent component)
        {
            if ((component is VisualAlbum || component is VisualSong) && currentComponentList.ComponentListType == ContentSourceType.NowPlayingPlaylist)
                return true;
            else
                return false;
        }

        private Control insertRuler;
        private TranslateTransform insertRulerTranslateTransform;
        /// <summary>
        /// The Y offset the ruler last moved to, in panel coordinates; a repeat call with the same
        /// value starts no new animation.
        /// </summary>
        private double insertRulerTargetPos;
        private bool insertRulerVisible;
        /// <summary>
        /// The row index a drop would insert before, or -1 for the end of the list; set by
        /// SetInsertRuler.
        /// </summary>
        private int currentInsertIndex;

        public int CurrentInsertIndex
        {
            get { return currentInsertIndex; }
        }

        private DispatcherTimer scrollDragOverTimer;

        /// <summary>
        /// Moves the ruler to the top or bottom edge of the hovered row and records the matching
        /// insert index. Only non-grid flows are handled, and positions are read from Rows.
        /// </summary>
        public void SetInsertRuler(VisualComponent component, HitSection hitSection)
        {
            if (hitSection == HitSection.Unknown)
                return;

            if (kineticScrollPanel.ContentPanel != null && !showAsGrid)
            {
                double pos = -1;
                int offset = (int)kineticScrollPanel.ScrollViewerActualOffset;

                // The index counts the rows above the hovered one, and a bottom hit adds one.
                // Example: a bottom hit on row 3 gives index 4 and a Y of that row's top plus its
                // height.
                currentInsertIndex = 0;
                foreach (RowDef rowDef in Rows)
                {
                    foreach (GridItem gridItem in rowDef.Columns)
                    {
                        if (gridItem.VisualComponent == component)
                        {
                            pos = (int)gridItem.Position.Y;
                            if (hitSection == HitSection.ComponentBottom)
                            {
                                pos += rowDef.RowHeight;
                                currentInsertIndex++;
                            }
                            break;
                        }
                    }

                    if (pos != -1)
                        break;
                    currentInsertIndex++;
                }

                // A component that is not found, or a bottom hit on the last row, leaves the index
                // at Rows.Count. That becomes -1, and the ruler goes to the end of the content.
                if (currentInsertIndex >= Rows.Count)
                {
                    currentInsertIndex = -1;    // End
                    pos = kineticScrollPanel.ContentPanel.Height;
                }

                // Example: row top 1200, height 60, bottom hit, offset 1000, ruler height 10 give
                // 1260 - 1000 - 5 = 255. The result is then clamped so the whole ruler stays
                // inside the panel.
                pos -= offset;      // Absolute to relative coord
                pos -= insertRuler.ActualHeight / 2;    // Coord refers to ruler center

                if (pos < 0)
                    pos = 0;
                if (pos > this.ActualHeight - insertRuler.ActualHeight)
                    pos = this.ActualHeight - insertRuler.ActualHeight;

                // On first show, the running Y animation is removed so the plain value takes
                // effect; the ruler jumps there and fades in over 100 ms. Later moves glide over
                // 150 ms with a sine ease, starting from wherever the ruler currently is.
                if(!insertRulerVisible)
                {
                    insertRulerVisible = true;
                    insertRulerTranslateTransform.BeginAnimation(TranslateTransform.YProperty, null);
                    insertRulerTranslateTransform.Y = pos;
                    var animVar = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(100)));
                    insertRuler.BeginAnimation(Control.OpacityProperty, animVar);
                }
                else if (pos != insertRulerTargetPos)
                {
                    DoubleAnimation doubleAnimation = new DoubleAnimation(pos, new Duration(TimeSpan.FromMilliseconds(150)));
                    doubleAnimation.EasingFunction = new SineEase();
                    insertRulerTranslateTransform.BeginAnimation(TranslateTransform.YProperty, doubleAnimation);
                }

                insertRulerTargetPos = pos;

                // A hovered item that is not fully visible is scrolled into view after the 500 ms
                // delay.
                if (component != null)
                {
                    ContentControl contentControl = FindContentControlByComponent(component);
                    if (contentControl != null)
                    {
                        if (!IsControlFullyVisible(contentControl))
                        {
                            scrollIntoViewComponent = component;
                            scrollSelectedIntoViewTimer.Start();
                        }
                    }
                }

                // Starts edge polling; the timer stops itself once the left button is released.
                scrollDragOverTimer.Start();
            }
        }

        /// <summary>
        /// Fades the ruler out over 100 ms. Its Y stays where it is until the next first show
        /// resets it, and CurrentInsertIndex keeps its last value.
        /// </summary>
        public void HideInsertRuler()
        {
            if (insertRulerVisible)
            {
                insertRulerVisible = false;
                DoubleAnimation doubleAnimation = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(100)));
                insertRuler.BeginAnimation(Control.OpacityProperty, doubleAnimation);
            }
        }

        /// <summary>
        /// Runs every 200 ms during a drag. With the left button up it stops. With the pointer
        /// horizontally inside the panel and within 180 units above or below it, it picks a row
        /// outside the viewport and scrolls that row into view.
        /// </summary>
        private void ScrollDragOverTimer_Tick(object sender, EventArgs e)
        {
            Point point = Mouse.GetPosition(this);
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                scrollDragOverTimer.Stop();
            }
            else if (point.X >= 0 && point.X < ActualWidth)
            {
                int offset = (int)kineticScrollPanel.ScrollViewerActualOffset;
                // yMargin splits the zone into two bands. Example: a Y of -40 is in the inner
                // band, -120 is in the outer band, and -200 is beyond the zone, where nothing
                // scrolls.
                int scrollZone = 180;
                int yMargin = scrollZone / 2;
                VisualComponent component = null;

                if (point.Y < 0)
                {
                    if (point.Y > -scrollZone)
                    {
                        int closestRowId = int.MinValue;

                        // Walks rows from the top until the first row whose top reaches the
                        // offset. In the inner band every row is picked, ending with the row just
                        // above the viewport. In the outer band the picks advance by six from row
                        // 0, so the target ends up one to six rows above that first row.
                        for (int rowIndex = 0; rowIndex < Rows.Count; rowIndex++)
                        {
                            RowDef rowDef = Rows[rowIndex];
                            if (rowDef.Columns.Count > 0)
                            {
                                GridItem gridItem = rowDef.Columns[0];
                                int pos = (int)gridItem.Position.Y;
                                if (pos >= offset) break;
                                if ((point.Y >= -yMargin && closestRowId < rowIndex) ||
                                    (point.Y < -yMargin && closestRowId < rowIndex - 5))
                                {
                                    component = gridItem.VisualComponent;
                                    closestRowId = rowIndex;
                                }
                            }
                        }
                    }
                }
                else if (point.Y > ActualHeight)
                {
                    if (point.Y < ActualHeight + scrollZone)
                    {
                        int closestRowId = int.MaxValue;

                        // The same search from the bottom up, stopping at the first row that ends
                        // within the offset plus the panel height. In the outer band it picks
                        // every sixth row, counting back from the last one.
                        for (int rowIndex = Rows.Count - 1; rowIndex >= 0; rowIndex--)
                        {
                            RowDef rowDef = Rows[rowIndex];
                            if (rowDef.Columns.Count > 0)
                            {
                                GridItem gridItem = rowDef.Columns[0];
                                int pos = (int)gridItem.Position.Y;
                                if (pos + rowDef.RowHeight <= offset + ActualHeight) break;
                                if ((point.Y < ActualHeight + yMargin && closestRowId > rowIndex) ||
                                    (point.Y >= ActualHeight + yMargin && closestRowId > rowIndex + 5))
                                {
                                    component = gridItem.VisualComponent;
                                    closestRowId = rowIndex;
                                }
                            }
                        }
                    }
                }

                // ScrollIntoView without centering moves the picked row's top to the viewport top,
                // or its bottom to the viewport bottom.
                if (component != null)
                    ScrollIntoView(component, false);
            }
        }

        public void ScrollUpDown(int delta)
        {
            kineticScrollPanel.ScrollUpDown(delta);
        }

        /// <summary>
        /// Types are checked in this fixed order and the first match wins; any other component type
        /// gets null.
        /// </summary>
        private DataTemplate GetTemplate(VisualComponent component)
        {
            DataTemplate template = null;

            if (component is VisualAlbum) 
                template = AlbumTemplate;
            else if (component is VisualSong) 
                template = SongTemplate;
            else if (component is VisualCategory) 
                template = CategoryTemplate;
            else if (component is VisualText) 
                template = TextTemplate;
            else if (component is VisualListItem)
                template = ListItemTemplate;
            else if (component is VisualCheckBox)
                template = CheckBoxTemplate;
            else if (component is VisualButton)
                template = ButtonTemplate;
            else if (component is VisualRadioButton)
                template = RadioButtonTemplate;

            return template;
        }

        /// <summary>
        /// Measures by rendering: a temporary control is added to the live ContentPanel,
        /// UpdateLayout forces a synchronous layout pass, and the control is removed once its
        /// actual size is read. Left and Top alignment make it take its content size. ContentPanel
        /// must already be set.
        /// </summary>
        private Size MeasureComponent(VisualComponent component)
        {
            ContentControl templateControl = new ContentControl();
            templateControl.Content = component;
            templateControl.ContentTemplate = GetTemplate(component);
            kineticScrollPanel.ContentPanel.Children.Add(templateControl);
            templateControl.HorizontalAlignment = HorizontalAlignment.Left;
            templateControl.VerticalAlignment = VerticalAlignment.Top;
            templateControl.UpdateLayout();
            Size componentSize = new Size(templateControl.ActualWidth, templateControl.ActualHeight);
            kineticScrollPanel.ContentPanel.Children.Remove(templateControl);
            return componentSize;
        }

        /// <summary>
        /// The first component of each type id is measured, and its size is cached with the
        /// template; later components of that id reuse it, so 500 songs of one type cost one
        /// measurement. In variable-height lists every call measures again, while the cached entry
        /// still supplies the pool.
        /// </summary>
        private VisualTypeInfo GetTypeInfo(VisualComponent component, out Size componentSize)
        {
            VisualTypeInfo typeInfo = null;

            if (!typeInfoList.ContainsKey(component.GetTypeId()))
            {
                componentSize = MeasureComponent(component);
                typeInfo = new VisualTypeInfo(GetTemplate(component));
                typeInfo.CellWidth = componentSize.Width;
                typeInfo.CellHeight = componentSize.Height;
                typeInfoList.Add(component.GetTypeId(), typeInfo);
            }
            else
            {
                typeInfo = typeInfoList[component.GetTypeId()];
                if (variableHeightList)
                    componentSize = MeasureComponent(component);
                else
                    componentSize = new Size(typeInfo.CellWidth, typeInfo.CellHeight);
            }

            return typeInfo;
        }

        /// <summary>
        /// The size is discarded, but the first use of a type id still measures.
        /// </summary>
        private VisualTypeInfo GetTypeInfo(VisualComponent component)
        {
            Size dummy;
            return GetTypeInfo(component, out dummy);
        }

        /// <summary>
        /// Publicly settable, but overwritten by the next canvas layout.
        /// </summary>
        public int ActualColumnWidth
        {
            get { return actualColumnWidth; }
            set { actualColumnWidth = value; }
        }

        public int ActualRowHeight
        {
            get { return actualRowHeight; }
            set { actualRowHeight = value; }
        }

        /// <summary>
        /// Chooses the layout by list kind and starts the 50 ms timer that reports the new size to
        /// the rulers, the listeners and the scroller.
        /// </summary>
        private void RefreshComponentPositions()
        {
            if (currentComponentList == null)
                return;

            if (currentComponentList.IsSimpleList)
                RefreshComponentPositionsSimpleList();
            else
                RefreshComponentPositionsComplexList();

            notifyComponentPositionsChangedTimer.Start();
        }

        /// <summary>
        /// Rebuilds all children on every call, with no virtualization: an empty ContentControl of
        /// Padding.Top height, one templated control per component, and a Padding.Bottom spacer.
        /// </summary>
        private void RefreshComponentPositionsSimpleList()
        {
            kineticScrollPanel.ContentPanel.Children.Clear();
            kineticScrollPanel.ContentPanel.Children.Add(new ContentControl { Height = Padding.Top });

            StackPanel groupStackPanel = null;
            foreach (VisualComponent visualComponent in currentComponentList.Components)
            {
                DataTemplate template = GetTemplate(visualComponent);
                //Grouping is used when the scroller is in Grid mode, all other modes use a single column stack panel
                ContentControl contentControl = new ContentControl();
                contentControl.ContentTemplate = template;
                contentControl.Content = visualComponent;

                // In Grid flow, consecutive narrow text sections share one horizontal StackPanel,
                // and any other component ends the group. Example: narrow, narrow, song, narrow
                // gives a group of two, the song, and a group of one.
                if (ListFlow == ListFlowType.Grid && visualComponent is VisualText &&((VisualText)visualComponent).ParagraphStyle == ParagraphStyleType.NarrowSection)
                {
                    if (groupStackPanel == null)
                    {
                        groupStackPanel = new StackPanel();
                        groupStackPanel.Orientation = Orientation.Horizontal;
                        kineticScrollPanel.ContentPanel.Children.Add(groupStackPanel);
                    }
                    groupStackPanel.Children.Add(contentControl);
                }
                else
                {
                    groupStackPanel = null;
                    kineticScrollPanel.ContentPanel.Children.Add(contentControl);
                }
            }

            kineticScrollPanel.ContentPanel.Children.Add(new ContentControl { Height = Padding.Bottom });
        }

        /// <summary>
        /// Returns every realized control to its pool while the pools still exist, then clears the
        /// rows and the cached sizes so each type is measured again before items are placed.
        /// </summary>
        private void RefreshComponentPositionsComplexList()
        {
            foreach (RowDef rowDef in rows)
            {
                foreach (GridItem gridItem in rowDef.Columns)
                {
                    if (gridItem.ContentControl != null)
                    {
                        VisualTypeInfo typeInfo = GetTypeInfo(gridItem.VisualComponent);
                        typeInfo.ReturnContentControl(gridItem.ContentControl);
                        gridItem.ContentControl = null;
                    }
                }
            }

            rows.Clear();
            typeInfoList.Clear();

            // Example: a panel width of 1000 and a ColumnWidth of 180 at CoverScale 1 give 5
            // columns (5.55 truncated) and an actual column width of 200. Outside grid flow there
            // is one full-width column.
            double panelWidth = kineticScrollPanel.ActualWidth;
            double columnWidth = panelWidth;
            int columns = 1;

            actualColumnWidth = (int)panelWidth;
            if (showAsGrid)
            {
                if (showCovers)
                    columnWidth = ColumnWidth * presentationWindow.CoverScale;
                else
                    columnWidth = ColumnWidth;
                columns = (int)(panelWidth / columnWidth);
                // A column width wider than the panel still yields one column.
                if (columns < 1)
                    columns = 1;
                actualColumnWidth = (int)(panelWidth / columns);
            }

            int currentColumn = 0;
            RowDef currentRowDef = null;
            Point point = new Point();

            actualRowHeight = 0;
            point.Y = Padding.Top;
            foreach (VisualComponent visualComponent in currentComponentList.Components)
            {
                Size componentSize;
                VisualTypeInfo typeInfo = GetTypeInfo(visualComponent, out componentSize);

                // A new row starts when the current one is full, at a component that begins a
                // group, and at a header unless headers are inline; otherwise the item goes into
                // the next column.
                if ((!visualComponent.IsHeader || isInLineHeader) &&
                    !visualComponent.IsBeginGroup &&
                    currentColumn < columns)
                {
                    // Do nothing
                }
                else
                {
                    currentColumn = 0;
                }

                if (currentColumn == 0)
                {
                    // The next row starts below the previous row's final height. For the first row
                    // that height is still 0, so the row starts at Padding.Top.
                    point.Y += actualRowHeight;
                    point.X = 0;
                    currentRowDef = new RowDef((int)componentSize.Height);
                    rows.Add(currentRowDef);
                }

                currentRowDef.Columns.Add(new GridItem(new Point(point.X, point.Y), visualComponent));
                if (componentSize.Height > currentRowDef.RowHeight)
                    currentRowDef.RowHeight = (int)componentSize.Height;
                actualRowHeight = currentRowDef.RowHeight;

                // Headers that are not inline do not count as a column, so the next item starts a
                // new row and the header keeps its row to itself.
                if (!visualComponent.IsHeader || isInLineHeader)
                {
                    if (showAsGrid)
                        point.X += actualColumnWidth;
                    currentColumn++;
                }
            }

            // The content height is the last row's bottom plus Padding.Bottom; with no components
            // it is Padding.Top plus Padding.Bottom.
            kineticScrollPanel.ContentPanel.Height = point.Y + actualRowHeight + Padding.Bottom;
            // Rows start unrealized after a rebuild, so the rows in the viewport are filled in
            // right away.
            UpdateVisibleComponents();
        }

        /// <summary>
        /// The three phases of the row scan in UpdateVisibleComponents, passed through in order and
        /// never reversed.
        /// </summary>
        private enum ScanState
        {
            PreHiddenRows,
            VisibleRows,
            PostHiddenRows
        }

        /// <summary>
        /// Keeps controls only on rows that touch the viewport. One pass over the rows finds the
        /// first and last visible index and releases the controls of rows outside that span; a
        /// second pass over the span realizes rows that were hidden. The items of realized rows in
        /// the span are queued for high-priority thumbnails, after that queue was cleared.
        /// </summary>
        private void UpdateVisibleComponents()
        {
            if (currentComponentList == null || currentComponentList.IsSimpleList)
                return;

            ThumbnailManager.Instance.ClearHighPrioQueue(uniqueId);

            int scrollViewerPos = (int)kineticScrollPanel.ScrollViewerActualOffset;
            int scrollViewerSize = (int)kineticScrollPanel.ScrollViewerActualSize;
            double panelWidth = kineticScrollPanel.ActualWidth;

            ScanState scanState = ScanState.PreHiddenRows;
            int pos = (int)Padding.Top;
            int rowIndex = 0;
            int firstVisibleRowIndex = -1;
            int lastVisibleRowIndex = -1;
            int firstVisibleRowPos = 0;

            // Row tops are summed from RowHeight starting at Padding.Top, as the rows are placed.
            foreach (RowDef rowDef in rows)
            {
                if (scanState == ScanState.PreHiddenRows)
                {
                    // A row becomes the first visible one when its bottom passes the offset, and
                    // it is tested against the viewport bottom in the same pass. Example:
                    // Padding.Top 10, rows of 100, offset 250, viewport 300: row 2 at 210 is
                    // first, rows up to row 5 at 510 stay visible, and row 6 at 610 ends the span.
                    if (pos + rowDef.RowHeight > scrollViewerPos)
                    {
                        scanState = ScanState.VisibleRows;
                        firstVisibleRowIndex = rowIndex;
                        lastVisibleRowIndex = rowIndex;
                        firstVisibleRowPos = pos;
                    }
                }

                if (scanState == ScanState.VisibleRows)
                {
                    if (pos > scrollViewerPos + scrollViewerSize)
                    {
                        scanState = ScanState.PostHiddenRows;
                    }
                    else
                    {
                        lastVisibleRowIndex = rowIndex;
                    }
                }

                // Rows that leave the span give their controls back to their type's pool.
                if (rowDef.VisibleRow && scanState != ScanState.VisibleRows)
                {
                    rowDef.VisibleRow = false;
                    foreach (GridItem gridItem in rowDef.Columns)
                    {
                        if (gridItem.ContentControl != null)
                        {
                            VisualTypeInfo typeInfo = GetTypeInfo(gridItem.VisualComponent);
                            typeInfo.ReturnContentControl(gridItem.ContentControl);
                            gridItem.ContentControl = null;
                        }
                    }
                }

                pos += rowDef.RowHeight;
                rowIndex++;
            }

            if (firstVisibleRowIndex >= 0)
            {
                for (int visibleRowIndex = firstVisibleRowIndex; visibleRowIndex <= lastVisibleRowIndex; visibleRowIndex++)
                {
                    RowDef rowDef = rows[visibleRowIndex];
                    if (!rowDef.VisibleRow)
                    {
                        rowDef.VisibleRow = true;
                        foreach (GridItem gridItem in rowDef.Columns)
                        {
                            if (gridItem.ContentControl == null)
                            {
                                VisualTypeInfo typeInfo = GetTypeInfo(gridItem.VisualComponent);
                                gridItem.ContentControl = typeInfo.GetContentControl();
                                // Pooled controls stay children of the canvas, so only a control
                                // without a parent is added.
                                if (gridItem.ContentControl.Parent == null)
                                {
                                    kineticScrollPanel.ContentPanel.Children.Add(gridItem.ContentControl);
                                }
                                gridItem.ContentControl.Content = gridItem.VisualComponent;
                                // In grid flow every non-header cell takes the computed column
                                // width; headers, and every item outside grid flow, span the panel
                                // width.
                                if (showAsGrid && !gridItem.VisualComponent.IsHeader)
                                    gridItem.ContentControl.Width = actualColumnWidth;
                                else
                                    gridItem.ContentControl.Width = panelWidth;
                            }
                            // The position is set on each realize, because a control from the pool
                            // may still sit where its previous item was.
                            Canvas.SetLeft(gridItem.ContentControl, gridItem.Position.X);
                            Canvas.SetTop(gridItem.ContentControl, gridItem.Position.Y);
                            gridItem.ContentControl.Visibility = Visibility.Visible;
                            ThumbnailManager.Instance.AddHighPrioComponent(uniqueId, gridItem.VisualComponent);
                        }
                    }
                    else
                    {
                        foreach (GridItem gridItem in rowDef.Columns)
                        {
                            if (gridItem.ContentControl != null)
                            {
                                ThumbnailManager.Instance.AddHighPrioComponent(uniqueId, gridItem.VisualComponent);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a point in panel coordinates to the component under it. Rows are counted from
        /// Padding.Top, where the first row is placed. The upper half of a row means ComponentTop,
        /// and the lower half means ComponentBottom.
        /// </summary>
        public VisualComponent ComponentAtCursor(Point point, out HitSection hitSection)
        {
            // X is compared as it is, while Y is shifted by the scroll offset into content
            // coordinates.
            int offset = (int)kineticScrollPanel.ScrollViewerActualOffset;
            int posY = (int)point.Y + offset;
            int rowY = (int)Padding.Top;
            hitSection = HitSection.Unknown;
            foreach (RowDef rowDef in Rows)
            {
                if (posY >= rowY && posY < rowY + rowDef.RowHeight)
                {
                    if (posY < rowY + rowDef.RowHeight / 2)
                        hitSection = HitSection.ComponentTop;
                    else
                        hitSection = HitSection.ComponentBottom;
                    // If no cell spans X, as to the right of the last cell of a short row, the
                    // method returns null with hitSection already set. Example: Padding.Top 10,
                    // rows of 80, point Y 50 at offset 200: content Y 250 falls in the row from
                    // 250 to 330, in its upper half, so ComponentTop.
                    foreach (GridItem gridItem in rowDef.Columns)
                    {
                        if (point.X >= gridItem.Position.X && point.X < gridItem.Position.X + actualColumnWidth)
                        {
                            return gridItem.VisualComponent;
                        }
                    }
                }
                rowY += rowDef.RowHeight;
            }
            return null;
        }
    }
}
