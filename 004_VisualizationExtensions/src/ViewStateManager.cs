/*
 * Holds the one view state the layouts read: the shown view, the set of open overlays, the mode
 * and how many items the focussed list has selected. Views change through SetView, which pushes
 * the view left onto a history stack that GoBack and CloseAutoDj pop, while overlays are added to
 * or removed from a set by SetOverlay. Every change ends in NotifyChanged, which raises
 * ViewStateChanged at once or, inside Begin/EndViewChangeSequence, once when the outermost End
 * runs. CheckUIActivity, run on a timer tick, compares DateTime.Now with stored timestamps to
 * close timed overlays, tell the host of idleness and request sleep. GotoSleep and WakeUp save and
 * restore view and mode around the sleep view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using LookupExtensions;

namespace VisualizationExtensions
{
    /// <summary>
    /// The state the layouts' panels show or hide by: the current view, the open overlays, the
    /// mode and the selection of the focussed list. The host moves it through
    /// PlayerActionManager's *Ready/Show/Close calls, the user through the navigation actions in
    /// HandleAction. Every change raises ViewStateChanged.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ViewStateManager
    {
        /// <summary>
        /// Created on first access to Instance; every caller then shares this object and all the
        /// state below.
        /// </summary>
        private static ViewStateManager instance;

        public static ViewStateManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new ViewStateManager();
                return instance;
            }
        }

        /// <summary>
        /// None means no view has been shown yet; SetView never pushes None onto the history, so
        /// GoBack cannot return to it.
        /// </summary>
        private ViewType view = ViewType.None;
        private ModeType mode = ModeType.Collection;
        private SelectionType selection = SelectionType.NothingSelected;
        /// <summary>
        /// A set, so opening an open overlay or closing a closed one changes nothing and raises no
        /// event.
        /// </summary>
        private readonly HashSet<OverlayType> overlays = new HashSet<OverlayType>();
        /// <summary>
        /// Views left by SetView, most recent on top. GoBack pops one, and CloseAutoDj discards the
        /// Auto DJ entries; nothing here trims the stack otherwise.
        /// </summary>
        private readonly Stack<ViewType> viewHistory = new Stack<ViewType>();

        /// <summary>
        /// The view Auto DJ was entered from, used by CloseAutoDj when the history holds no view
        /// outside Auto DJ.
        /// </summary>
        private ViewType viewBeforeAutoDj = ViewType.None;
        /// <summary>
        /// Saved by GotoSleep and put back by WakeUp, together with modeBeforeSleep.
        /// </summary>
        private ViewType viewBeforeSleep = ViewType.None;
        private ModeType modeBeforeSleep = ModeType.Collection;
        /// <summary>
        /// Guards GotoSleep and WakeUp against running twice; a second GotoSleep would otherwise
        /// save the sleep view as the view to return to.
        /// </summary>
        private bool isAsleep;
        private bool sleepEnabled = true;
        /// <summary>
        /// Counts nested StartBusyView calls. The busy overlay closes only when the matching
        /// EndBusyView calls bring it back to 0: Start, Start, End leaves 1 and the overlay open.
        /// </summary>
        private int busyCount;

        /// <summary>
        /// Depth of nested BeginViewChangeSequence calls; while it is above 0, NotifyChanged only
        /// sets changedDuringSequence.
        /// </summary>
        private int viewChangeSequenceDepth;
        private bool changedDuringSequence;

        /// <summary>
        /// Idle time is measured from this value, so it counts from construction until the first
        /// activity.
        /// </summary>
        private DateTime lastUIActivity = DateTime.Now;
        private DateTime nowPlayingRatingShown = DateTime.MinValue;
        /// <summary>
        /// For a pending announcement this is when it is due to appear; once shown, it is the
        /// moment it appeared. CheckUIActivity uses it for both cases.
        /// </summary>
        private DateTime songAnnouncementShown = DateTime.MinValue;
        private bool songAnnouncementPending;
        /// <summary>
        /// Makes BackToDefaultView go out once per idle period; RegisterUIActivity clears it.
        /// </summary>
        private bool backToDefaultViewSent;
        /// <summary>
        /// NaN until the first mouse event, which only records the position.
        /// </summary>
        private double lastMouseX = double.NaN;
        private double lastMouseY = double.NaN;

        /// <summary>
        /// The list whose OnSelectionChanged this object is subscribed to; its SelectCount gives
        /// Selection.
        /// </summary>
        private ComponentList focussedComponentList;

        #region State

        public ViewType View
        {
            get { return view; }
        }

        public ModeType Mode
        {
            get { return mode; }
            set
            {
                // A layout without a now playing part stays in collection mode.
                ModeType newMode = (value == ModeType.NowPlaying && !IsNowPlayingModeSupported) ? ModeType.Collection : value;
                // Example: with IsNowPlayingModeSupported false, setting NowPlaying while in
                // Collection yields Collection again, so no event is raised.
                if (mode != newMode)
                {
                    mode = newMode;
                    NotifyChanged();
                }
            }
        }

        public SelectionType Selection
        {
            get { return selection; }
        }

        /// <summary>
        /// Raised on each change of view, overlays, mode or selection; the layouts then update
        /// their panels' visibility.
        /// </summary>
        public event EventHandler ViewStateChanged;

        /// <summary>
        /// Read by the Mode setter only when a value is assigned; clearing it does not move a mode
        /// that is already NowPlaying.
        /// </summary>
        public bool IsNowPlayingModeSupported { get; set; } = true;

        public bool IsOverlayActive(OverlayType overlay)
        {
            return overlays.Contains(overlay);
        }

        public bool MessageBoxVisible
        {
            get { return IsOverlayActive(OverlayType.MessageBox); }
            set { SetOverlay(OverlayType.MessageBox, value); }
        }

        public bool InputBoxVisible
        {
            get { return IsOverlayActive(OverlayType.InputBox); }
            set { SetOverlay(OverlayType.InputBox, value); }
        }

        public bool NowPlayingCoverAreaVisible
        {
            get { return IsOverlayActive(OverlayType.NowPlayingCoverPanel); }
            set { SetOverlay(OverlayType.NowPlayingCoverPanel, value); }
        }

        public bool VideoPanelVisible
        {
            get { return IsOverlayActive(OverlayType.VideoPanel); }
            set { SetOverlay(OverlayType.VideoPanel, value); }
        }

        public void SetOverlay(OverlayType overlay, bool active)
        {
            // HashSet.Add and Remove return whether the set changed, so the timestamp and the
            // event follow only real changes.
            bool changed = active ? overlays.Add(overlay) : overlays.Remove(overlay);
            if (changed)
            {
                // Opening the rating overlay starts its timeout, which CheckUIActivity checks.
                if (active && overlay == OverlayType.NowPlayingRating)
                    nowPlayingRatingShown = DateTime.Now;
                NotifyChanged();
            }
        }

        private void ToggleOverlay(OverlayType overlay)
        {
            SetOverlay(overlay, !IsOverlayActive(overlay));
        }

        #endregion State

        #region Views

        /// <summary>
        /// Shows a collection-mode view; the view left is kept for Back.
        /// </summary>
        private void SetView(ViewType newView)
        {
            // Showing the current view again pushes nothing, but the mode, focus and event steps
            // below still run.
            if (view != newView)
            {
                if (view != ViewType.None)
                    viewHistory.Push(view);
                view = newView;
            }
            // Every view shown through SetView is a collection view, so now playing mode is left.
            // The Mode setter raises its own event, and the NotifyChanged below raises a second
            // one unless a sequence is open.
            Mode = ModeType.Collection;
            // Runs after the mode change, because UpdateFocussedComponentList picks the now
            // playing list while the mode is NowPlaying.
            UpdateFocussedComponentList();
            NotifyChanged();
        }

        private void ToggleView(ViewType toggledView)
        {
            // A second press of the same toggle leaves the view through the history rather than to
            // a fixed view.
            if (view == toggledView)
                GoBack();
            else
                SetView(toggledView);
        }

        /// <summary>
        /// Returns to the view shown before the current one.
        /// </summary>
        public void GoBack()
        {
            // With an empty history nothing changes and no event is raised.
            if (viewHistory.Count == 0)
                return;
            // Mode is left as it is, unlike in SetView.
            view = viewHistory.Pop();
            UpdateFocussedComponentList();
            NotifyChanged();
        }

        public void ShowCollectionMenu() { SetView(ViewType.CollectionMenu); }
        public void ShowCollectionOverview() { SetView(ViewType.CollectionOverview); }
        public void ShowCollectionArtistOverview() { SetView(ViewType.CollectionArtistOverview); }
        public void ShowCollectionPicturedOverview() { SetView(ViewType.CollectionPicturedOverview); }
        public void ShowCollectionAlphabetOverview() { SetView(ViewType.CollectionAlphabetOverview); }
        public void ShowArtistAlphabetMenu() { SetView(ViewType.ArtistAlphabetMenu); }
        public void ShowCollectionPage() { SetView(ViewType.CollectionPage); }
        public void ShowCollectionArtistPage() { SetView(ViewType.CollectionArtistPage); }
        public void ShowAlbumInfoView() { SetView(ViewType.AlbumInfo); }
        public void ShowPlaylists() { SetView(ViewType.Playlists); }
        public void ShowPlaylistDetailsView() { SetView(ViewType.PlaylistDetails); }
        public void ShowAutoDjSelectionsSourceView() { SetView(ViewType.AutoDjSelectionsSource); }
        public void ShowAutoDjSelectionsDestinationView() { SetView(ViewType.AutoDjSelectionsDestination); }
        public void ShowAutoDjConfirmationView() { SetView(ViewType.AutoDjConfirmation); }
        public void ShowAutoDjPresetView() { SetView(ViewType.AutoDjPresets); }

        /// <summary>
        /// The filter results show as collections or as tracks, as the host's filter type says.
        /// </summary>
        public void ShowFilterView()
        {
            SetView(PlayerInfo.Instance.FilterType == FilterType.Collection ? ViewType.FilterCollections : ViewType.FilterTracks);
        }

        private static bool IsAutoDjView(ViewType viewType)
        {
            // Depends on the enum order: every ViewType declared between AutoDjMain and
            // AutoDjConfirmation counts as an Auto DJ view.
            return viewType >= ViewType.AutoDjMain && viewType <= ViewType.AutoDjConfirmation;
        }

        private void OpenAutoDj()
        {
            // Only entry from outside records the origin, so moving between Auto DJ views keeps
            // the view they were first opened from.
            if (!IsAutoDjView(view))
                viewBeforeAutoDj = view;
            SetView(ViewType.AutoDjMain);
        }

        /// <summary>
        /// Leaves the Auto DJ views for the view they were opened from.
        /// </summary>
        public void CloseAutoDj()
        {
            if (!IsAutoDjView(view))
                return;
            // Drops the Auto DJ views on top so that GoBack lands outside Auto DJ. Example: view
            // AutoDjPresets with history [Playlists, AutoDjMain] pops AutoDjMain, and GoBack then
            // shows Playlists.
            while (viewHistory.Count > 0 && IsAutoDjView(viewHistory.Peek()))
                viewHistory.Pop();
            if (viewHistory.Count > 0)
                GoBack();
            else
                SetView(viewBeforeAutoDj);
        }

        /// <summary>
        /// The now playing playlist, in now playing mode.
        /// </summary>
        public void GotoPlaylistView()
        {
            // The mode change and the overlay opening reach the layouts as one event.
            BeginViewChangeSequence();
            Mode = ModeType.NowPlaying;
            SetOverlay(OverlayType.NowPlayingPlaylist, true);
            EndViewChangeSequence();
        }

        /// <summary>
        /// Changes between Begin and End raise one update at End.
        /// </summary>
        public void BeginViewChangeSequence()
        {
            viewChangeSequenceDepth++;
        }

        public void EndViewChangeSequence()
        {
            // An End without a matching Begin leaves the depth at 0 instead of going negative.
            if (viewChangeSequenceDepth > 0)
                viewChangeSequenceDepth--;
            // Only the outermost End raises the event, and only if something changed. Example:
            // Begin, Begin, change, End (depth 1, silent), End (depth 0, one event).
            if (viewChangeSequenceDepth == 0 && changedDuringSequence)
            {
                changedDuringSequence = false;
                NotifyChanged();
            }
        }

        private void NotifyChanged()
        {
            if (viewChangeSequenceDepth > 0)
            {
                changedDuringSequence = true;
                return;
            }
            ViewStateChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion Views

        #region Sleep, busy view, activity

        public void GotoSleep()
        {
            if (isAsleep)
                return;
            isAsleep = true;
            // The fields are set directly, bypassing SetView and the Mode setter, so the sleep
            // view is never pushed onto the history and NowPlaying is set even when the layout
            // does not support it.
            viewBeforeSleep = view;
            modeBeforeSleep = mode;
            view = ViewType.NowPlayingAsleep;
            mode = ModeType.NowPlaying;
            NotifyChanged();
        }

        public void WakeUp()
        {
            if (!isAsleep)
                return;
            isAsleep = false;
            // The idle clock restarts, so the next CheckUIActivity tick does not request sleep
            // again at once.
            lastUIActivity = DateTime.Now;
            view = viewBeforeSleep;
            mode = modeBeforeSleep;
            // The restored view and mode may call for a different focussed list.
            UpdateFocussedComponentList();
            NotifyChanged();
        }

        /// <summary>
        /// Idle mode off: the visualization does not fall asleep by itself.
        /// </summary>
        public void DisableSleep()
        {
            // Blocks only the automatic sleep in CheckUIActivity; GotoSleep still works when
            // called directly.
            sleepEnabled = false;
        }

        public void EnableSleep()
        {
            sleepEnabled = true;
            // Restarting the idle clock stops a long idle period from triggering sleep on the next
            // tick.
            lastUIActivity = DateTime.Now;
        }

        public void StartBusyView()
        {
            busyCount++;
            SetOverlay(OverlayType.BusyOverlay, true);
        }

        public void EndBusyView()
        {
            // Extra EndBusyView calls leave the count at 0 instead of going negative.
            if (busyCount > 0)
                busyCount--;
            if (busyCount == 0)
                SetOverlay(OverlayType.BusyOverlay, false);
        }

        /// <summary>
        /// A click or touch: the idle time starts again, and a sleeping visualization wakes up
        /// (through the wake-up action, so the host hears of it too).
        /// </summary>
        public void RegisterUIActivity()
        {
            lastUIActivity = DateTime.Now;
            // Re-arms BackToDefaultView for the next idle period.
            backToDefaultViewSent = false;
            if (isAsleep)
                PlayerActionManager.Instance.GetAction(PlayerActionType.PlayerWakeUp)?.Execute(this);
        }

        /// <summary>
        /// Mouse events also come without movement; only a moved pointer counts as activity.
        /// </summary>
        public void RegisterMouseActivity(Point position)
        {
            // The first event always passes, because NaN compares unequal to every number.
            if (position.X != lastMouseX || position.Y != lastMouseY)
            {
                // The first reported position is only recorded, so a pointer that has not moved
                // yet does not count as activity.
                bool first = double.IsNaN(lastMouseX);
                lastMouseX = position.X;
                lastMouseY = position.Y;
                if (!first)
                    RegisterUIActivity();
            }
        }

        /// <summary>
        /// Called on the main window's 100 ms tick. After BackToDefaultViewTimeout seconds without
        /// activity the host is told once (BackToDefaultView); after SleepTimeout seconds the
        /// visualization falls asleep, if idle mode is on. Timed overlays close here too. A
        /// timeout of 0 is off.
        /// </summary>
        public void CheckUIActivity()
        {
            Preferences preferences = PlayerInfo.Instance.Preferences;
            DateTime now = DateTime.Now;
            double idleSeconds = (now - lastUIActivity).TotalSeconds;

            // Example: with a timeout of 30 and the overlay shown or reset at time t, it closes on
            // the first tick after t + 30 s. With a timeout of 0 it stays open until it is closed
            // by other means.
            if (IsOverlayActive(OverlayType.NowPlayingRating) && preferences.BackToDefaultViewTimeout > 0 &&
                (now - nowPlayingRatingShown).TotalSeconds > preferences.BackToDefaultViewTimeout)
                SetOverlay(OverlayType.NowPlayingRating, false);

            // A delayed announcement opens on the first tick at or after its due time.
            if (songAnnouncementPending && now >= songAnnouncementShown)
            {
                songAnnouncementPending = false;
                SetOverlay(OverlayType.SongAnnouncement, true);
            }

            // Example: margin 5 and duration 10, started at t. The overlay opens on the first tick
            // at or after t + 5 and closes on the first tick after t + 15.
            if (IsOverlayActive(OverlayType.SongAnnouncement) &&
                (now - songAnnouncementShown).TotalSeconds > preferences.SongAnnouncementDuration)
                SetOverlay(OverlayType.SongAnnouncement, false);

            // Timed overlays keep running while asleep, but the idle checks below do not.
            if (isAsleep)
                return;

            if (!backToDefaultViewSent && preferences.BackToDefaultViewTimeout > 0 && idleSeconds > preferences.BackToDefaultViewTimeout)
                SendBackToDefaultView();

            // sleepEnabled gates only this automatic path.
            if (sleepEnabled && preferences.SleepTimeout > 0 && idleSeconds > preferences.SleepTimeout)
                ExecuteSleepAction();
        }

        /// <summary>
        /// The calls to PlayerActionManager (which holds WPF windows) are kept out of
        /// CheckUIActivity, so the tick's timing also runs where WPF does not (the tests).
        /// </summary>
        private void SendBackToDefaultView()
        {
            backToDefaultViewSent = true;
            PlayerActionManager.SendEvent(new InteractionEvent(InteractionEventType.BackToDefaultView));
        }

        private void ExecuteSleepAction()
        {
            PlayerActionManager.Instance.GetAction(PlayerActionType.PlayerSleep)?.Execute(this);
        }

        /// <summary>
        /// The rating overlay stays open for another timeout after each rating change.
        /// </summary>
        public void ResetNowPlayingRatingVisibility()
        {
            // Restarts the timeout only; a closed rating overlay stays closed.
            nowPlayingRatingShown = DateTime.Now;
        }

        /// <summary>
        /// A new song is announced SongAnnouncementMargin seconds after it starts (CheckUIActivity
        /// shows it then), for SongAnnouncementDuration seconds.
        /// </summary>
        public void ShowSongAnnouncement()
        {
            Preferences preferences = PlayerInfo.Instance.Preferences;
            // A duration of 0 or less turns announcements off and leaves any shown announcement as
            // it is.
            if (preferences.SongAnnouncementDuration <= 0)
                return;
            // A negative margin counts as 0.
            songAnnouncementShown = DateTime.Now.AddSeconds(Math.Max(0, preferences.SongAnnouncementMargin));
            songAnnouncementPending = preferences.SongAnnouncementMargin > 0;
            // With margin 0 the overlay opens now. With a positive margin it is closed now, which
            // also ends an earlier announcement still on screen, and CheckUIActivity opens it when
            // it is due.
            SetOverlay(OverlayType.SongAnnouncement, !songAnnouncementPending);
        }

        #endregion Sleep, busy view, activity

        #region Focussed list and selection

        /// <summary>
        /// The list of the current view becomes the focussed one; its selection gives Selection.
        /// </summary>
        public void UpdateFocussedComponentList()
        {
            // In now playing mode the now playing playlist takes the focus whatever view is kept
            // underneath.
            ComponentList list = GetViewComponentList(mode == ModeType.NowPlaying ? ViewType.NowPlaying : view);
            // A view with no list of its own (null) leaves the previous focus unchanged.
            if (list != null)
                PlayerInfo.Instance.FocussedComponentList = list;
        }

        private static ComponentList GetViewComponentList(ViewType viewType)
        {
            PlayerInfo p = PlayerInfo.Instance;
            // The four overview views share CurrentOverview. Views not listed, such as
            // AlbumDetails, the picture and rating views, AutoDjConfirmation and NowPlayingAsleep,
            // return null.
            switch (viewType)
            {
                case ViewType.CollectionMenu: return p.CollectionMenu;
                case ViewType.CollectionOverview:
                case ViewType.CollectionPicturedOverview:
                case ViewType.CollectionArtistOverview:
                case ViewType.CollectionAlphabetOverview: return p.CurrentOverview;
                case ViewType.CollectionPage: return p.CurrentCollection;
                case ViewType.CollectionArtistPage: return p.CurrentArtistCollection;
                case ViewType.ArtistAlphabetMenu: return p.ArtistAlphabetMenu;
                case ViewType.SortByMenu: return p.SortByMenu;
                case ViewType.AlbumInfo: return p.AlbumInfoTrackList;
                case ViewType.FilterCollections: return p.ResultsCollection;
                case ViewType.FilterTracks: return p.ResultsTrackList;
                case ViewType.Playlists: return p.PlaylistMenu;
                case ViewType.PlaylistDetails: return p.PlaylistTrackList;
                case ViewType.AutoDjMain: return p.AutoDjMenu;
                case ViewType.AutoDjPresets: return p.AutoDjPresets;
                case ViewType.AutoDjSelectionsSource: return p.AutoDjSelectionsSource;
                case ViewType.AutoDjSelectionsDestination: return p.AutoDjSelectionsDestination;
                case ViewType.NowPlaying: return p.NowPlayingPlaylist;
                case ViewType.PlaylistOptions: return p.PlaylistOptionsMenu;
                case ViewType.Sound: return p.SoundMenu;
                case ViewType.SoundEqPresets: return p.SoundEqPresetsMenu;
                case ViewType.Settings: return p.SettingsMenu;
                default: return null;
            }
        }

        /// <summary>
        /// Follows the selection of the list that has the focus.
        /// </summary>
        internal void SetFocussedComponentList(ComponentList list)
        {
            // The same list again keeps the existing subscription and adds no second one.
            if (focussedComponentList == list)
                return;
            // Unsubscribes the old list so its later selections no longer change Selection.
            if (focussedComponentList != null)
                focussedComponentList.OnSelectionChanged -= FocussedComponentList_OnSelectionChanged;
            focussedComponentList = list;
            if (focussedComponentList != null)
                focussedComponentList.OnSelectionChanged += FocussedComponentList_OnSelectionChanged;
            // Recomputed at once, because the new list may already have a different selection.
            UpdateSelection();
        }

        private void FocussedComponentList_OnSelectionChanged(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        private void UpdateSelection()
        {
            // No focussed list counts as nothing selected. Example: a SelectCount of 3 gives
            // MultipleSelected.
            int count = focussedComponentList == null ? 0 : focussedComponentList.SelectCount;
            SelectionType newSelection = count == 0 ? SelectionType.NothingSelected : count == 1 ? SelectionType.OneSelected : SelectionType.MultipleSelected;
            if (selection != newSelection)
            {
                selection = newSelection;
                NotifyChanged();
            }
        }

        #endregion Focussed list and selection

        #region Navigation actions

        /// <summary>
        /// The actions that only move between views and overlays are carried out here; all of them
        /// still go on to the host (cancel stays false).
        /// </summary>
        public void HandleAction(InteractionEvent iEvent, ref bool cancel)
        {
            // Other event types and clicks without an action are ignored, and cancel is never
            // assigned.
            if (iEvent.EventType != InteractionEventType.PlayerActionClicked || iEvent.Action == null)
                return;

            PlayerInfo p = PlayerInfo.Instance;
            switch (iEvent.Action.Type)
            {
                // When now playing mode is unsupported, the Mode setter keeps Collection, and the
                // focus follows whichever mode results.
                case PlayerActionType.ModeNowPlaying: Mode = ModeType.NowPlaying; UpdateFocussedComponentList(); break;
                case PlayerActionType.ModeCollection: Mode = ModeType.Collection; UpdateFocussedComponentList(); break;
                case PlayerActionType.PlayerSleep: GotoSleep(); break;
                case PlayerActionType.PlayerWakeUp: WakeUp(); break;

                case PlayerActionType.CollectionBack: GoBack(); break;
                case PlayerActionType.CollectionSortBy: SetView(ViewType.SortByMenu); break;

                case PlayerActionType.AlbumInfoDetailsOpen: SetView(ViewType.AlbumDetails); break;
                case PlayerActionType.AlbumInfoDetailsOpenClose: ToggleView(ViewType.AlbumDetails); break;
                // Step 0 clamps a leftover ViewIndex into the image range and refreshes the
                // buttons for the new view.
                case PlayerActionType.AlbumInfoPicsOpen: SetView(ViewType.AlbumPictures); StepAlbumPicture(0); break;
                case PlayerActionType.AlbumInfoPicsOpenClose: ToggleView(ViewType.AlbumPictures); StepAlbumPicture(0); break;
                case PlayerActionType.AlbumInfoRatingOpen: SetView(ViewType.AlbumRating); break;
                case PlayerActionType.AlbumInfoRatingOpenClose: ToggleView(ViewType.AlbumRating); break;
                case PlayerActionType.AlbumInfoPicsNext: StepAlbumPicture(1); break;
                case PlayerActionType.AlbumInfoPicsPrevious: StepAlbumPicture(-1); break;
                case PlayerActionType.AlbumInfoPicsFullscreenToggle: ToggleView(ViewType.AlbumPictures); StepAlbumPicture(0); break;

                case PlayerActionType.ArtistInfoDetailsOpen: SetView(ViewType.ArtistDetails); break;
                case PlayerActionType.ArtistInfoDetailsOpenClose: ToggleView(ViewType.ArtistDetails); break;
                case PlayerActionType.ArtistInfoPicsOpen: SetView(ViewType.ArtistPictures); StepArtistPicture(0); break;
                case PlayerActionType.ArtistInfoPicsOpenClose: ToggleView(ViewType.ArtistPictures); StepArtistPicture(0); break;
                case PlayerActionType.ArtistInfoPicsNext: StepArtistPicture(1); break;
                case PlayerActionType.ArtistInfoPicsPrevious: StepArtistPicture(-1); break;
                case PlayerActionType.ArtistInfoPicsFullscreenToggle: ToggleView(ViewType.ArtistPictures); StepArtistPicture(0); break;
                case PlayerActionType.VideoFullscreenToggle: ToggleOverlay(OverlayType.VideoFullScreen); break;

                case PlayerActionType.NowPlayingPlaylistOpen: SetOverlay(OverlayType.NowPlayingPlaylist, true); break;
                case PlayerActionType.NowPlayingPlaylistOpenClose: ToggleOverlay(OverlayType.NowPlayingPlaylist); break;
                case PlayerActionType.NowPlayingRatingOpen: SetOverlay(OverlayType.NowPlayingRating, true); break;
                case PlayerActionType.NowPlayingRatingOpenClose: ToggleOverlay(OverlayType.NowPlayingRating); break;
                case PlayerActionType.NowPlayingCoverAreaOpenClose: ToggleOverlay(OverlayType.NowPlayingCoverPanel); break;
                // Three overlays close with a single ViewStateChanged.
                case PlayerActionType.NowPlayingBack:
                    BeginViewChangeSequence();
                    SetOverlay(OverlayType.NowPlayingPlaylist, false);
                    SetOverlay(OverlayType.NowPlayingRating, false);
                    SetOverlay(OverlayType.NowPlayingCoverPanel, false);
                    EndViewChangeSequence();
                    break;

                case PlayerActionType.FilterOpen:
                    ShowFilterView();
                    // The on-screen keyboard opens only when the preference allows it.
                    if (p.Preferences.OnScreenKeyboardEnabled)
                        SetOverlay(OverlayType.Keyboard, true);
                    break;
                case PlayerActionType.FilterOpenClose:
                    if (view == ViewType.FilterCollections || view == ViewType.FilterTracks)
                    {
                        // The keyboard closes before leaving the filter view, so it does not stay
                        // over the view returned to.
                        SetOverlay(OverlayType.Keyboard, false);
                        GoBack();
                    }
                    else
                        ShowFilterView();
                    break;
                case PlayerActionType.FilterSwitchToCollectionView: SetView(ViewType.FilterCollections); break;
                case PlayerActionType.FilterSwitchToTrackView: SetView(ViewType.FilterTracks); break;
                case PlayerActionType.KeyboardClose: SetOverlay(OverlayType.Keyboard, false); break;

                case PlayerActionType.PlaylistViewOpen: SetView(ViewType.Playlists); break;
                case PlayerActionType.PlaylistViewOpenClose: ToggleView(ViewType.Playlists); break;

                case PlayerActionType.AutoDjOpen: OpenAutoDj(); break;
                case PlayerActionType.AutoDjOpenClose: if (IsAutoDjView(view)) CloseAutoDj(); else OpenAutoDj(); break;
                // Back from the Auto DJ main view leaves Auto DJ entirely; from any other Auto DJ
                // view it steps back one view.
                case PlayerActionType.AutoDjBack: if (view == ViewType.AutoDjMain) CloseAutoDj(); else GoBack(); break;

                case PlayerActionType.SettingsOpenClose: ToggleView(ViewType.Settings); break;
                case PlayerActionType.PlaylistOptionsOpenClose: ToggleView(ViewType.PlaylistOptions); break;
                case PlayerActionType.SoundOpen: SetView(ViewType.Sound); break;
                case PlayerActionType.SoundOpenClose: ToggleView(ViewType.Sound); break;
                case PlayerActionType.SoundEqualizerPreset: SetView(ViewType.SoundEqPresets); break;
                case PlayerActionType.SoundEqualizerPresetBack: GoBack(); break;

                case PlayerActionType.MessageBoxButtonYes:
                case PlayerActionType.MessageBoxButtonNo:
                case PlayerActionType.MessageBoxButtonOk:
                // Any button closes the message box; the click still goes on to the host.
                case PlayerActionType.MessageBoxButtonCancel: MessageBoxVisible = false; break;
                case PlayerActionType.InputBoxButtonOk:
                case PlayerActionType.InputBoxButtonCancel: InputBoxVisible = false; break;
            }
        }

        /// <summary>
        /// Moves the pictures view one image on or back (0: stays, when the view opens), within the
        /// item's images; the buttons then show whether there is a further image either way.
        /// </summary>
        private static void StepAlbumPicture(int step)
        {
            StepPicture(PlayerInfo.Instance.NowPlayingAlbum, step);
            PlayerActionManager.Instance.UpdateAlbumInfoPicsButtonState();
        }

        private static void StepArtistPicture(int step)
        {
            StepPicture(PlayerInfo.Instance.CategoryInfo, step);
            PlayerActionManager.Instance.UpdateArtistInfoPicsButtonState();
        }

        private static void StepPicture(VisualComponent component, int step)
        {
            // No component or no images leaves ViewIndex unchanged.
            if (component == null || component.ImageCount == 0)
                return;
            // Clamps to 0..ImageCount-1. Example: with ImageCount 3, index 2 plus step 1 stays 2,
            // and index 0 plus step -1 stays 0.
            component.ViewIndex = Math.Max(0, Math.Min(component.ImageCount - 1, component.ViewIndex + step));
        }

        #endregion Navigation actions
    }
}
