/*
 * Connects a host player to the WPF visualization through COM. Init must run once, before anything
 * that reads actions or timers. It fills a static, type-keyed table of PlayerAction objects that
 * GetAction hands out, builds the settings and sound menus, and subscribes to PlayerInfo change
 * events. A UI click enters ExecuteAction, passes through HandleAction here and then
 * ViewStateManager.HandleAction, and unless either sets cancel it reaches SendEvent. SendEvent
 * queues it and signals the player window, and the player drains the queue with GetNextEvent. The
 * remaining public methods are host callbacks that mostly forward to ViewStateManager, plus two
 * DispatcherTimers that delay progress notifications and video panel closing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using VisualizationExtensions.Properties;
using LookupExtensions;



namespace VisualizationExtensions
{
    /// <summary>
    /// ClassInterfaceType.None means COM generates no class interface, so COM clients reach this
    /// object only through IPlayerActionManager. The fixed Guid keeps the class identifier stable
    /// across builds, so a registered host keeps finding the class.
    /// </summary>
    [
    ComVisible(true),
    ClassInterface(ClassInterfaceType.None),
    Guid("DA1DDE7B-2A57-411F-B141-1A9B4B89D1D5")
    ]
    
    public class PlayerActionManager : IPlayerActionManager
    {

#region DLLImports


    /// <summary>
    /// Used only by SendEvent to tell the player window an event is waiting. SendMessage blocks
    /// until the target window procedure has handled the message, and the int result is ignored.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

    /// <summary>
    /// Used by ReturnFocusToMainWindow. The returned handle of the window that lost focus is
    /// discarded.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SetFocus(IntPtr hwnd);

#endregion


#region Members

    /// <summary>
    /// WM_USER is the first value of the Win32 range for window-private messages, and values from
    /// it upward are free for an application's own use.
    /// </summary>
    public const int WM_USER = 0x0400;
    /// <summary>
    /// Works out to 0x0400 + 14 = 0x040E (1038). The player's window procedure has to test for this
    /// same number to know it should call GetNextEvent.
    /// </summary>
    public const int WM_VISUALISATION_EVENT = (WM_USER + 14);
        
        /// <summary>
        /// Built once per instance. Init fills its settings and playlist option sections, and
        /// HandleAction rebuilds single sections when their menu action is clicked.
        /// </summary>
        PlayerSettingsMenu playerSettingsMenu = new PlayerSettingsMenu();
        /// <summary>
        /// Static backing field for KeyboardCharSets. The setter compares against it to decide
        /// whether the on-screen keyboard must be rebuilt.
        /// </summary>
        private static String keyboardCharSets;
        /// <summary>
        /// Static, so every instance shares one table. SortedList.Add throws ArgumentException on a
        /// duplicate key, so a type can be registered only once and a second Init in the same
        /// process throws at its first AddPlayerAction.
        /// </summary>
        static SortedList<PlayerActionType, PlayerAction> playerActions = new SortedList<PlayerActionType, PlayerAction>();
        /// <summary>
        /// Static FIFO shared by all instances. SendEvent appends and GetNextEvent removes from the
        /// front, so the player receives events in the order they were sent.
        /// </summary>
        static Queue<InteractionEvent> eventQueue = new Queue<InteractionEvent>();
        /// <summary>
        /// Created in Init, so it is null before then. ProgressUpdated and ProgressUpdating called
        /// before Init throw NullReferenceException.
        /// </summary>
        private static DispatcherTimer progressDelayUpdateTimer;
        /// <summary>
        /// Also created in Init. ShowVideoPanel and CloseVideoPanel depend on it existing.
        /// </summary>
        private static DispatcherTimer videoPanelCloseDelayTimer;
        /// <summary>
        /// Non-null only from an Init that requested a splash until CloseSplashScreen, and the two
        /// splash methods test it before use.
        /// </summary>
        private SplashScreen splashScreen;
        /// <summary>
        /// One window created with the instance and reused. The WindowScaling action shows it, and
        /// the ScalingWindow property exposes it to callers.
        /// </summary>
        private ScalingWindow scalingWindow = new ScalingWindow();
#endregion


#region static Instance

        private static PlayerActionManager instance;
        /// <summary>
        /// Lazy singleton with no lock, so it assumes every access comes from one thread. Whichever
        /// object is constructed first, by the host through COM or by this getter, becomes the
        /// instance all callers share.
        /// </summary>
        public static PlayerActionManager Instance
        {
            get
            {
                // The constructor already stores the new object in instance when the field is
                // null, so this assignment writes the same reference a second time.
                if (instance == null)
                    instance = new PlayerActionManager();

                return instance;
            }
        }
#endregion


#region Constructor

        /// <summary>
        /// The public parameterless constructor is what COM activation requires. The first
        /// instance, normally the one the host creates, becomes Instance, so the actions and menus
        /// it sets up are the ones the views reach.
        /// </summary>
        public PlayerActionManager()
        {
            // Later instances leave the field unchanged. They still share the static action table,
            // event queue and timers with the first one.
            if (instance == null)
                instance = this;
        }

#endregion


#region IPlayerActionManager

        //
        // Called when the player is ready for user interaction.
        //
        public void Init(SplashType splashType,
                         String versionText,
                         String copyrightText)
        {
            // Order matters here: the timers and action table must exist before the menus and
            // selection-state helpers below call GetAction.
            Log.Info("PlayerActionManager::Init");

            // SplashType.None skips the splash entirely, so splashScreen stays null and the splash
            // methods do nothing.
            if (splashType != SplashType.None)
            {
                splashScreen = new SplashScreen();
                if (splashType == SplashType.FullScreen)
                {
                    // The state is set before Show so the window opens maximized instead of
                    // resizing after it appears.
                    splashScreen.WindowState = WindowState.Maximized;
                }
                splashScreen.Show();
                // The texts are set after Show, so the window may render for a moment before they
                // are filled in.
                splashScreen.versionText.Text = versionText;
                splashScreen.copyrightText.Text = copyrightText;
            }

            // Used to cause slight delay between requesting progress info and updating the playlist progress entry.
            progressDelayUpdateTimer = new DispatcherTimer();
            // 200 ms is the quiet period ProgressUpdated waits before firing
            // ControlProgressChanged, so a burst of updates produces one notification.
            progressDelayUpdateTimer.Interval = TimeSpan.FromMilliseconds(200);
            // The Tick handler runs on the dispatcher of the thread that created the timer, which
            // is the thread running Init.
            progressDelayUpdateTimer.Tick += ProgressDelayUpdateTimer_Tick;

            // Closing the video panel waits 1000 ms, which lets a ShowVideoPanel that follows soon
            // after cancel the hide.
            videoPanelCloseDelayTimer = new DispatcherTimer();
            videoPanelCloseDelayTimer.Interval = TimeSpan.FromMilliseconds(1000);
            videoPanelCloseDelayTimer.Tick += VideoPanelCloseDelayTimer_Tick;

            // Registration order does not matter because the SortedList keeps keys in enum order.
            // Every type used by GetAction anywhere must be added in this block. Texts from
            // Resources come from the resource table, while string literals are fixed English
            // text.
            AddPlayerAction(PlayerActionType.ModeNowPlaying, Resources.PlaybackMode);
            AddPlayerAction(PlayerActionType.ModeCollection, Resources.CollectionMode);

            AddPlayerAction(PlayerActionType.PlayerClose, Resources.Close);
            AddPlayerAction(PlayerActionType.PlayerSleep, Resources.Sleep);
            AddPlayerAction(PlayerActionType.PlayerWakeUp, Resources.Wakeup);
            

            AddPlayerAction(PlayerActionType.MiniDisplayClose, Resources.Close);
            AddPlayerAction(PlayerActionType.WindowFullscreenToggle, Resources.Fullscreen);
            AddPlayerAction(PlayerActionType.WindowRestore, Resources.WindowRestore);
            AddPlayerAction(PlayerActionType.WindowMinimize, Resources.WindowMinimize);
            AddPlayerAction(PlayerActionType.WindowScaling, Resources.Scaling);

            AddPlayerAction(PlayerActionType.ControlStop, Resources.Stop);
            AddPlayerAction(PlayerActionType.ControlPlay, Resources.Play);
            AddPlayerAction(PlayerActionType.ControlPause, Resources.Pause);
            AddPlayerAction(PlayerActionType.ControlPlayPause, Resources.PlayPause);
            AddPlayerAction(PlayerActionType.ControlNext, Resources.Next);
            AddPlayerAction(PlayerActionType.ControlPrev, Resources.Previous);
            AddPlayerAction(PlayerActionType.ControlSkipNext, Resources.SkipNext);
            AddPlayerAction(PlayerActionType.ControlBan, Resources.Ban);
            // These four actions have no button of their own. ProgressDelayUpdateTimer_Tick,
            // VolumeChanged, BalanceChanged and EqualizerUpdated execute them to send
            // notifications, which is why their labels are plain literals.
            AddPlayerAction(PlayerActionType.ControlProgressChanged, "Progress Changed");
            AddPlayerAction(PlayerActionType.ControlVolumeChanged, "Volume Changed");
            AddPlayerAction(PlayerActionType.ControlBalanceChanged, "Balance Changed");
            AddPlayerAction(PlayerActionType.ControlEqualizerChanged, "Equalizer Changed");
            AddPlayerAction(PlayerActionType.ControlChangeProgressDirection, Resources.ChangeProgressDirection);


            // The ten collection slots are registered with fixed numbered labels rather than
            // resource texts.
            AddPlayerAction(PlayerActionType.Collection1, "Collection 1");
            AddPlayerAction(PlayerActionType.Collection2, "Collection 2");
            AddPlayerAction(PlayerActionType.Collection3, "Collection 3");
            AddPlayerAction(PlayerActionType.Collection4, "Collection 4");
            AddPlayerAction(PlayerActionType.Collection5, "Collection 5");
            AddPlayerAction(PlayerActionType.Collection6, "Collection 6");
            AddPlayerAction(PlayerActionType.Collection7, "Collection 7");
            AddPlayerAction(PlayerActionType.Collection8, "Collection 8");
            AddPlayerAction(PlayerActionType.Collection9, "Collection 9");
            AddPlayerAction(PlayerActionType.Collection10, "Collection 10");

            AddPlayerAction(PlayerActionType.CollectionArtist, Resources.ArtistAlbums);
            AddPlayerAction(PlayerActionType.CollectionHome, Resources.Home);
            AddPlayerAction(PlayerActionType.CollectionNext, Resources.Next);
            AddPlayerAction(PlayerActionType.CollectionPrevious, Resources.Previous);
            AddPlayerAction(PlayerActionType.CollectionBack, Resources.Back);
            AddPlayerAction(PlayerActionType.CollectionSortBy, Resources.SortBy);
            AddPlayerAction(PlayerActionType.CollectionFavorites, Resources.Favorites);
            AddPlayerAction(PlayerActionType.CollectionAlbumAdd, Resources.AddAlbum);
            AddPlayerAction(PlayerActionType.CollectionAlbumPlay, Resources.PlayAlbum);
            AddPlayerAction(PlayerActionType.CollectionAlbumPlayNext, Resources.PlayAlbumNext);

            AddPlayerAction(PlayerActionType.CollectionPagePinToHomeMenuToggle, Resources.PinToHomeMenu);
            // Several types share one label, as these two pin toggles do. Handlers tell the
            // actions apart by type, never by text.
            AddPlayerAction(PlayerActionType.CollectionOverviewPinToHomeMenuToggle, Resources.PinToHomeMenu);
            AddPlayerAction(PlayerActionType.CollectionHomeShowAllToggle, Resources.Edit);

            AddPlayerAction(PlayerActionType.DropObjectAdd, Resources.Add);
            AddPlayerAction(PlayerActionType.DropObjectPlay, Resources.Play);
            AddPlayerAction(PlayerActionType.DropObjectPlayNext, Resources.PlayNext);

            AddPlayerAction(PlayerActionType.AlbumInfoOpen, Resources.AlbumInfo);
            // The three album-info openers differ only in which album they target. They share a
            // label but remain separate keys.
            AddPlayerAction(PlayerActionType.AlbumInfoOpenNowPlaying, Resources.AlbumInfo);
            AddPlayerAction(PlayerActionType.AlbumInfoOpenNextToPlay, Resources.AlbumInfo);


            AddPlayerAction(PlayerActionType.AlbumInfoAlbumAdd, Resources.AddAlbum);
            AddPlayerAction(PlayerActionType.AlbumInfoAlbumPlay, Resources.PlayAlbum);
            AddPlayerAction(PlayerActionType.AlbumInfoAlbumPlayNext, Resources.PlayAlbumNext);


            AddPlayerAction(PlayerActionType.AlbumInfoEdit, Resources.Edit);

            AddPlayerAction(PlayerActionType.AlbumInfoDetailsOpen, Resources.Details);
            AddPlayerAction(PlayerActionType.AlbumInfoDetailsOpenClose, Resources.Details);


            AddPlayerAction(PlayerActionType.AlbumInfoPicsOpen, Resources.Pictures);
            AddPlayerAction(PlayerActionType.AlbumInfoPicsOpenClose, Resources.Pictures);
            AddPlayerAction(PlayerActionType.AlbumInfoPicsNext, Resources.Next);
            AddPlayerAction(PlayerActionType.AlbumInfoPicsPrevious, Resources.Previous);
            AddPlayerAction(PlayerActionType.AlbumInfoPicsFullscreenToggle, Resources.Fullscreen);


            AddPlayerAction(PlayerActionType.AlbumInfoRatingOpen, Resources.Rating);
            AddPlayerAction(PlayerActionType.AlbumInfoRatingOpenClose, Resources.Rating);
            AddPlayerAction(PlayerActionType.AlbumInfoRatingAlbumUp, Resources.AlbumRatingUp);
            AddPlayerAction(PlayerActionType.AlbumInfoRatingAlbumDown, Resources.AlbumRatingDown);
            AddPlayerAction(PlayerActionType.AlbumInfoRatingTrackUp, Resources.SongRatingUp);
            AddPlayerAction(PlayerActionType.AlbumInfoRatingTrackDown, Resources.SongRatingDown);

            AddPlayerAction(PlayerActionType.AlbumInfoPinToFavoritesToggle, Resources.PinToFavorites);

            AddPlayerAction(PlayerActionType.ArtistInfoDetailsOpen, Resources.Details);
            AddPlayerAction(PlayerActionType.ArtistInfoDetailsOpenClose, Resources.Details);
            AddPlayerAction(PlayerActionType.ArtistInfoEdit, Resources.Edit);
            AddPlayerAction(PlayerActionType.ArtistInfoSimilarArtists, Resources.SimilarArtists);



            AddPlayerAction(PlayerActionType.ArtistInfoPicsOpen, Resources.Pictures);
            AddPlayerAction(PlayerActionType.ArtistInfoPicsOpenClose, Resources.Pictures);
            AddPlayerAction(PlayerActionType.ArtistInfoPicsNext, Resources.Next);
            AddPlayerAction(PlayerActionType.ArtistInfoPicsPrevious, Resources.Previous);
            AddPlayerAction(PlayerActionType.ArtistInfoPicsFullscreenToggle, Resources.Fullscreen);

            // Video fullscreen is registered separately from WindowFullscreenToggle, so the two
            // fullscreen actions can be handled independently.
            AddPlayerAction(PlayerActionType.VideoFullscreenToggle, Resources.Fullscreen);

            AddPlayerAction(PlayerActionType.TrackListTracksAdd, Resources.AddTracks);
            AddPlayerAction(PlayerActionType.TrackListTracksPlay, Resources.PlayTracks);
            AddPlayerAction(PlayerActionType.TrackListTracksPlayNext, Resources.PlayTracksNext);
            AddPlayerAction(PlayerActionType.TrackListTracksDeselect, Resources.DeselectAll);


            AddPlayerAction(PlayerActionType.NowPlayingPlaylistOpen, Resources.Playlist);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistOpenClose, Resources.Playlist);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistClear, Resources.Clear);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistSave, Resources.Save);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistSaveAs, Resources.SaveAs);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistTrackPlay, Resources.Play);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistTracksDown, Resources.Down);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistTracksUp, Resources.Up);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistTracksRemove, Resources.Remove);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistTracksDeselect, Resources.DeselectAll);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistImportPlaylist, Resources.ImportPlaylist);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistExportPlaylist, Resources.ExportPlaylist);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistAddFiles, Resources.AddFiles);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistAddDirectory, Resources.AddFolder);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistAddToDatabase, Resources.AddToDatabase);
            AddPlayerAction(PlayerActionType.NowPlayingPlaylistExportFiles, Resources.ExportFiles);

            AddPlayerAction(PlayerActionType.NowPlayingRatingOpen, Resources.Rating);
            AddPlayerAction(PlayerActionType.NowPlayingRatingOpenClose, Resources.Rating);
            AddPlayerAction(PlayerActionType.NowPlayingRatingAlbumUp, Resources.AlbumRatingUp);
            AddPlayerAction(PlayerActionType.NowPlayingRatingAlbumDown, Resources.AlbumRatingDown);
            AddPlayerAction(PlayerActionType.NowPlayingRatingTrackUp, Resources.SongRatingUp);
            AddPlayerAction(PlayerActionType.NowPlayingRatingTrackDown, Resources.SongRatingDown);

            AddPlayerAction(PlayerActionType.NowPlayingCoverAreaOpenClose, Resources.CoverArea);
            AddPlayerAction(PlayerActionType.NowPlayingBack, Resources.Back);

            AddPlayerAction(PlayerActionType.FilterOpen, Resources.Filter);
            AddPlayerAction(PlayerActionType.FilterOpenClose, Resources.Filter);
            AddPlayerAction(PlayerActionType.FilterSwitchToCollectionView, Resources.Collection);
            AddPlayerAction(PlayerActionType.FilterSwitchToTrackView, Resources.Tracks);
            AddPlayerAction(PlayerActionType.FilterClear, Resources.Clear);
            AddPlayerAction(PlayerActionType.FilterExecute, Resources.Execute);
            AddPlayerAction(PlayerActionType.FilterFieldUpdated, "Field Updated");
            AddPlayerAction(PlayerActionType.FilterActivate, Resources.ActivateFilter);
            AddPlayerAction(PlayerActionType.FilterShowAllResults, Resources.ShowAllResults);

            AddPlayerAction(PlayerActionType.PlaylistViewOpen, Resources.Playlists);
            AddPlayerAction(PlayerActionType.PlaylistViewOpenClose, Resources.Playlists);
            AddPlayerAction(PlayerActionType.PlaylistInfoPlaylistPlay, Resources.Play);
            AddPlayerAction(PlayerActionType.PlaylistInfoPlaylistRename, Resources.Rename);
            AddPlayerAction(PlayerActionType.PlaylistInfoPlaylistDelete, Resources.Delete);

            AddPlayerAction(PlayerActionType.AutoDjOpen, Resources.AutoDJ);
            AddPlayerAction(PlayerActionType.AutoDjOpenClose, Resources.AutoDJ);
            AddPlayerAction(PlayerActionType.AutoDjActivateToggle, Resources.Actice);
            AddPlayerAction(PlayerActionType.AutoDjAdvanced, Resources.Advanced);
            AddPlayerAction(PlayerActionType.AutoDjContinueToSelected, Resources.Continue);
            AddPlayerAction(PlayerActionType.AutoDjContinueToConfirmation, Resources.Continue);
            AddPlayerAction(PlayerActionType.AutoDjConfirmationOk, Resources.Start);
            AddPlayerAction(PlayerActionType.AutoDjRatingUp, Resources.RatingUp);
            AddPlayerAction(PlayerActionType.AutoDjRatingDown, Resources.RatingDown);
            AddPlayerAction(PlayerActionType.AutoDjAddSelected, Resources.Add);
            AddPlayerAction(PlayerActionType.AutoDjRemoveSelected, Resources.Remove);
            AddPlayerAction(PlayerActionType.AutoDjDeselectSourceList, Resources.DeselectAll);
            AddPlayerAction(PlayerActionType.AutoDjDeselectDestinationList, Resources.DeselectAll);
            AddPlayerAction(PlayerActionType.AutoDjSelectAllSourceList, Resources.SelectAll);
            AddPlayerAction(PlayerActionType.AutoDjSelectAllDestinationList, Resources.SelectAll);

            AddPlayerAction(PlayerActionType.AutoDjAddSimilar, Resources.AddSimilar);
            AddPlayerAction(PlayerActionType.AutoDjBack, Resources.Back);

            AddPlayerAction(PlayerActionType.SettingsOpenClose, Resources.Settings);
            AddPlayerAction(PlayerActionType.SettingsLibrary, Resources.Database);
            AddPlayerAction(PlayerActionType.SettingsLayouts, Resources.Layouts);
            AddPlayerAction(PlayerActionType.SettingsDisplay, Resources.Display);
            AddPlayerAction(PlayerActionType.SettingsPreferences, Resources.Preferences);
            AddPlayerAction(PlayerActionType.SettingsTools, Resources.Tools);

            AddPlayerAction(PlayerActionType.PreferencesShowAdvanced, Resources.AdvancedPreferences);
            AddPlayerAction(PlayerActionType.PreferencesWebRemote, Resources.WebRemoteConfiguration);
            AddPlayerAction(PlayerActionType.PreferencesPromotions, Resources.PromotionsConfiguration);
            AddPlayerAction(PlayerActionType.PreferencesCoin, Resources.CoinAcceptorConfiguration);
            AddPlayerAction(PlayerActionType.PreferencesLastFm, Resources.LastFmConfiguration);
            AddPlayerAction(PlayerActionType.PreferencesHelp, Resources.Help);
            AddPlayerAction(PlayerActionType.PreferencesLicenseInfo, Resources.LicenseInfo);
            AddPlayerAction(PlayerActionType.PreferencesAbout, Resources.About);
            AddPlayerAction(PlayerActionType.PreferencesHideCursorToggle, Resources.HideCursor);

            AddPlayerAction(PlayerActionType.PreferencesSelectMainDisplayLayout, Resources.SetMainDisplayLayout);
            AddPlayerAction(PlayerActionType.PreferencesSelectSideDisplay1Layout, Resources.SetSideDisplay1Layout);
            AddPlayerAction(PlayerActionType.PreferencesSelectSideDisplay2Layout, Resources.SetSideDisplay2Layout);
            AddPlayerAction(PlayerActionType.PreferencesSelectMiniDisplayLayout, Resources.SetMiniDisplayLayout);

            AddPlayerAction(PlayerActionType.PreferencesShowSideDisplay1, Resources.ShowSideDisplay1);
            AddPlayerAction(PlayerActionType.PreferencesHideSideDisplay1, Resources.HideSideDisplay1);
            AddPlayerAction(PlayerActionType.PreferencesShowSideDisplay2, Resources.ShowSideDisplay2);
            AddPlayerAction(PlayerActionType.PreferencesHideSideDisplay2, Resources.HideSideDisplay2);
            AddPlayerAction(PlayerActionType.PreferencesShowMiniDisplay, Resources.ShowMiniDisplay);
            AddPlayerAction(PlayerActionType.PreferencesHideMiniDisplay, Resources.HideMiniDisplay);

            AddPlayerAction(PlayerActionType.PreferencesPartyModeToggle, Resources.PartyMode);
            AddPlayerAction(PlayerActionType.PreferencesPartyModeMultipleClickToggle, Resources.PartyMode);

            AddPlayerAction(PlayerActionType.DatabaseScanDiscForNewTrackFiles, Resources.ScanDiscForNewTrackFiles);

            AddPlayerAction(PlayerActionType.DatabaseCollectionEditor, Resources.CollectionEditor);
            AddPlayerAction(PlayerActionType.DatabaseArtistDatabase, Resources.ArtistDatabase);
            AddPlayerAction(PlayerActionType.DatabaseCategoryDatabase, Resources.CategoryDatabase);
            AddPlayerAction(PlayerActionType.DatabaseTools, Resources.DatabaseTools);
            AddPlayerAction(PlayerActionType.DatabaseAudioCD, Resources.AudioCD);
            AddPlayerAction(PlayerActionType.DatabaseExtractCD, Resources.ExtractCD); 

            AddPlayerAction(PlayerActionType.PlaylistOptionsOpenClose, Resources.PlaylistOptions);
            AddPlayerAction(PlayerActionType.PlaylistOptionsPlaylist, Resources.Playlist);
            AddPlayerAction(PlayerActionType.PlaylistOptionsMenuPlayMode, Resources.PlayMode);
            AddPlayerAction(PlayerActionType.PlaylistOptionsMenuSound, Resources.Sound);
            AddPlayerAction(PlayerActionType.PlaylistOptionsMenuNumbering, Resources.Numbering);
            AddPlayerAction(PlayerActionType.PlaylistOptionsMenuConfiguration, Resources.Advanced);
            AddPlayerAction(PlayerActionType.PlaylistOptionsShuffleToggle, Resources.Shuffle);
            AddPlayerAction(PlayerActionType.PlaylistOptionsRepeatToggle, Resources.RepeatAll);
            AddPlayerAction(PlayerActionType.PlaylistOptionsRepeatTrackToggle, Resources.RepeatOne);
            AddPlayerAction(PlayerActionType.PlaylistOptionsRepeatState, Resources.RepeatState);
            AddPlayerAction(PlayerActionType.PlaylistOptionsCrossfadeToggle, Resources.Crossfade);
            AddPlayerAction(PlayerActionType.PlaylistOptionsAutoPauseToggle, Resources.AutoPause);
            AddPlayerAction(PlayerActionType.PlaylistOptionsAlbumTrackNumbers, Resources.NumFromAlbum);
            AddPlayerAction(PlayerActionType.PlaylistOptionsTrackNumbersAsc, Resources.NumAscending);
            AddPlayerAction(PlayerActionType.PlaylistOptionsTrackNumbersDesc, Resources.NumDescending);
            AddPlayerAction(PlayerActionType.PlaylistOptionsShowAlbumHeadersToggle, Resources.ShowAlbumHeaders);
            AddPlayerAction(PlayerActionType.PlaylistOptionsSongRequestManager, Resources.RequestManager);
            AddPlayerAction(PlayerActionType.PlaylistOptionsCrossfadeSettings, Resources.CrossfadeSettings);
            AddPlayerAction(PlayerActionType.PlaylistOptionsShowAdvanced, Resources.AdvancedSettings);

            AddPlayerAction(PlayerActionType.SoundOpen, Resources.Sound);
            AddPlayerAction(PlayerActionType.SoundOpenClose, Resources.Sound);
            AddPlayerAction(PlayerActionType.SoundNormalizationToggle, Resources.Normalization);
            AddPlayerAction(PlayerActionType.SoundEqualizerToggle, Resources.Equalizer);
            AddPlayerAction(PlayerActionType.SoundEqualizerPreset, Resources.EqualizerPresets);
            AddPlayerAction(PlayerActionType.SoundEqualizerSavePreset, Resources.Save);
            AddPlayerAction(PlayerActionType.SoundEqualizerManagePreset, Resources.Manage);
            AddPlayerAction(PlayerActionType.SoundEqualizerPresetBack, Resources.Back);
            AddPlayerAction(PlayerActionType.SoundEqualizerReset, Resources.EqualizerReset);
            AddPlayerAction(PlayerActionType.SoundAudioSettings, Resources.AudioSettings);

            AddPlayerAction(PlayerActionType.ImageArtSetAsMain, Resources.ImageArtSetAsMain);
            AddPlayerAction(PlayerActionType.ImageArtDelete, Resources.ImageArtDelete);

            AddPlayerAction(PlayerActionType.MessageBoxButtonYes, Resources.Yes);
            AddPlayerAction(PlayerActionType.MessageBoxButtonNo, Resources.No);
            AddPlayerAction(PlayerActionType.MessageBoxButtonOk, Resources.Ok);
            AddPlayerAction(PlayerActionType.MessageBoxButtonCancel, Resources.Cancel);

            AddPlayerAction(PlayerActionType.InputBoxButtonOk, Resources.Ok);
            AddPlayerAction(PlayerActionType.InputBoxButtonCancel, Resources.Cancel);

            // HandleAction's default branch sends clicks on keyboard actions to the on-screen
            // keyboard by enum range, from Key_Clear through Key_C27. New keys must fall inside
            // that range to be handled.
            AddPlayerAction(PlayerActionType.KeyboardClose, Resources.KeyCls);
            AddPlayerAction(PlayerActionType.Key_Clear, Resources.KeyClear);
            AddPlayerAction(PlayerActionType.Key_BackSpace, Resources.KeyBackSpace);
            AddPlayerAction(PlayerActionType.Key_Enter, Resources.KeyEnter);
            AddPlayerAction(PlayerActionType.Key_Shift, Resources.KeyShift);
            AddPlayerAction(PlayerActionType.Key_ChangeCharSet, Resources.KeyChangeCharSet);
            AddPlayerAction(PlayerActionType.Key_Space, Resources.KeySpace);
            // Key_C1 to Key_C27 are registered with the labels A to Z and a comma. These are the
            // registered texts only.
            AddPlayerAction(PlayerActionType.Key_C1, "A");
            AddPlayerAction(PlayerActionType.Key_C2, "B");
            AddPlayerAction(PlayerActionType.Key_C3, "C");
            AddPlayerAction(PlayerActionType.Key_C4, "D");
            AddPlayerAction(PlayerActionType.Key_C5, "E");
            AddPlayerAction(PlayerActionType.Key_C6, "F");
            AddPlayerAction(PlayerActionType.Key_C7, "G");
            AddPlayerAction(PlayerActionType.Key_C8, "H");
            AddPlayerAction(PlayerActionType.Key_C9, "I");
            AddPlayerAction(PlayerActionType.Key_C10, "J");
            AddPlayerAction(PlayerActionType.Key_C11, "K");
            AddPlayerAction(PlayerActionType.Key_C12, "L");
            AddPlayerAction(PlayerActionType.Key_C13, "M");
            AddPlayerAction(PlayerActionType.Key_C14, "N");
            AddPlayerAction(PlayerActionType.Key_C15, "O");
            AddPlayerAction(PlayerActionType.Key_C16, "P");
            AddPlayerAction(PlayerActionType.Key_C17, "Q");
            AddPlayerAction(PlayerActionType.Key_C18, "R");
            AddPlayerAction(PlayerActionType.Key_C19, "S");
            AddPlayerAction(PlayerActionType.Key_C20, "T");
            AddPlayerAction(PlayerActionType.Key_C21, "U");
            AddPlayerAction(PlayerActionType.Key_C22, "V");
            AddPlayerAction(PlayerActionType.Key_C23, "W");
            AddPlayerAction(PlayerActionType.Key_C24, "X");
            AddPlayerAction(PlayerActionType.Key_C25, "Y");
            AddPlayerAction(PlayerActionType.Key_C26, "Z");
            AddPlayerAction(PlayerActionType.Key_C27, ",");

            // ToggleFullScreen is registered separately from WindowFullscreenToggle, with a
            // literal label.
            AddPlayerAction(PlayerActionType.ToggleFullScreen,  "Toggle Fullscreen");

            // The menus are built only after the whole table is filled. GetAction throws
            // KeyNotFoundException for any type not yet added.
            playerSettingsMenu.SetupSettings();
            playerSettingsMenu.SetupSettingsLibrary();
            playerSettingsMenu.SetupPlaylistOptions();
            playerSettingsMenu.SetupPlaylistOptionsPlaylists();

            // Builds the sound menu in two groups. The equalizer toggle, reset and preset buttons
            // form one group, opened by the first item and closed by the last. The normalization
            // check box is a group of its own, so it is both begin and end.
            ComponentList soundMenu = PlayerInfo.Instance.SoundMenu;
            VisualCheckBox cb = soundMenu.AddCheckBox(GetAction(PlayerActionType.SoundEqualizerToggle));
            cb.IsBeginGroup = true;
            soundMenu.AddButton(GetAction(PlayerActionType.SoundEqualizerReset));
            soundMenu.AddButton(GetAction(PlayerActionType.SoundEqualizerPreset)).IsEndGroup = true;
            VisualCheckBox tempCb = soundMenu.AddCheckBox(GetAction(PlayerActionType.SoundNormalizationToggle));
            tempCb.IsBeginGroup = true;
            tempCb.IsEndGroup = true;

            // One handler serves the collection changes of both lists and refreshes both count
            // labels, whichever list raised the event.
            PlayerInfo.Instance.AutoDjSelectionsSource.OnCollectionChanged += AutoDj_CollectionChanged;
            PlayerInfo.Instance.AutoDjSelectionsDestination.OnCollectionChanged += AutoDj_CollectionChanged;
            PlayerInfo.Instance.AutoDjSelectionsSource.OnSelectionChanged += AutoDj_SourceSelectionChanged;
            PlayerInfo.Instance.AutoDjSelectionsDestination.OnSelectionChanged += AutoDj_DestinationSelectionChanged;

            // A rating change on the now-playing album or song, from any source, resets the rating
            // display's visibility.
            PlayerInfo.Instance.NowPlayingAlbum.PropertyChanged += CheckRating_PropertyChanged;
            PlayerInfo.Instance.NowPlayingSong.PropertyChanged += CheckRating_PropertyChanged;

            // Sets the initial Select All and Deselect visibility, because no selection-changed
            // event has fired yet.
            UpdateAutoDjSourceSelectionButtonsState();
            UpdateAutoDjDestinationSelectionButtonsState();
        }

        /// <summary>
        /// Reacts only to a PropertyName of exactly "Rating". A null or empty name, which signals
        /// that all properties changed, does not match.
        /// </summary>
        private void CheckRating_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Rating")
            {
                ViewStateManager.Instance.ResetNowPlayingRatingVisibility();
            }
        }

        /// <summary>
        /// Does nothing when no splash was shown or it is already closed, so the host may call it
        /// freely during startup.
        /// </summary>
        public void SetSplashScreenProgressText(String progressText)
        {
            if (splashScreen != null)
            {
                splashScreen.progressText.Text = progressText;
            }
        }

        /// <summary>
        /// The field is cleared after Close, so a repeated call does nothing and later progress
        /// texts are ignored instead of reaching a closed window.
        /// </summary>
        public void CloseSplashScreen()
        {
            if (splashScreen != null)
            {
                splashScreen.Close();
                splashScreen = null;
            }
        }

        /// <summary>
        /// Writes each list's component count as text. For example, 3 items in the source and none
        /// in the destination give "3" and "0".
        /// </summary>
        private void AutoDj_CollectionChanged(object sender, EventArgs eventArgs)
        {
            PlayerInfo.Instance.AutoDjSelectionsSource.ContentInfo = PlayerInfo.Instance.AutoDjSelectionsSource.Components.Count.ToString();
            PlayerInfo.Instance.AutoDjSelectionsDestination.ContentInfo = PlayerInfo.Instance.AutoDjSelectionsDestination.Components.Count.ToString();
        }

        private void AutoDj_SourceSelectionChanged(object sender, EventArgs eventArgs)
        {
            UpdateAutoDjSourceSelectionButtonsState();
        }

        private void AutoDj_DestinationSelectionChanged(object sender, EventArgs eventArgs)
        {
            UpdateAutoDjDestinationSelectionButtonsState();
        }

        /// <summary>
        /// Keeps exactly one of the two source buttons visible. With SelectCount 0 only Select All
        /// shows, and with any selection only Deselect shows.
        /// </summary>
        private void UpdateAutoDjSourceSelectionButtonsState()
        {
            if (PlayerInfo.Instance.AutoDjSelectionsSource.SelectCount == 0)
            {
                GetAction(PlayerActionType.AutoDjDeselectSourceList).Visible = false;
                GetAction(PlayerActionType.AutoDjSelectAllSourceList).Visible = true;
            }
            else
            {
                GetAction(PlayerActionType.AutoDjDeselectSourceList).Visible = true;
                GetAction(PlayerActionType.AutoDjSelectAllSourceList).Visible = false;
            }
        }

        /// <summary>
        /// Same rule for the destination list: Select All when nothing is selected, Deselect
        /// otherwise.
        /// </summary>
        private void UpdateAutoDjDestinationSelectionButtonsState()
        {
            if (PlayerInfo.Instance.AutoDjSelectionsDestination.SelectCount == 0)
            {
                GetAction(PlayerActionType.AutoDjDeselectDestinationList).Visible = false;
                GetAction(PlayerActionType.AutoDjSelectAllDestinationList).Visible = true;  
            }
            else
            {
                GetAction(PlayerActionType.AutoDjDeselectDestinationList).Visible = true;
                GetAction(PlayerActionType.AutoDjSelectAllDestinationList).Visible = false;
            }
        }

        /// <summary>
        /// Hides Previous at the first image and Next at the last, and hides both when there are no
        /// images. With ImageCount 3 and ViewIndex 2, Previous shows and Next hides because 2 &gt;=
        /// 3 - 1. With ImageCount 1 and ViewIndex 0, both hide.
        /// </summary>
        public void UpdateAlbumInfoPicsButtonState()
        {
            if (PlayerInfo.Instance.NowPlayingAlbum.ImageCount == 0 || PlayerInfo.Instance.NowPlayingAlbum.ViewIndex == 0)
                GetAction(PlayerActionType.AlbumInfoPicsPrevious).Visible = false;
            else
                GetAction(PlayerActionType.AlbumInfoPicsPrevious).Visible = true;

            if (PlayerInfo.Instance.NowPlayingAlbum.ImageCount == 0 || PlayerInfo.Instance.NowPlayingAlbum.ViewIndex >= PlayerInfo.Instance.NowPlayingAlbum.ImageCount - 1)
                GetAction(PlayerActionType.AlbumInfoPicsNext).Visible = false;
            else
                GetAction(PlayerActionType.AlbumInfoPicsNext).Visible = true;
        }

        /// <summary>
        /// Same rule as UpdateAlbumInfoPicsButtonState, applied to the artist picture buttons and
        /// to CategoryInfo's image count and index.
        /// </summary>
        public void UpdateArtistInfoPicsButtonState()
        {
            if (PlayerInfo.Instance.CategoryInfo.ImageCount == 0 || PlayerInfo.Instance.CategoryInfo.ViewIndex == 0)
                GetAction(PlayerActionType.ArtistInfoPicsPrevious).Visible = false;
            else
                GetAction(PlayerActionType.ArtistInfoPicsPrevious).Visible = true;

            if (PlayerInfo.Instance.CategoryInfo.ImageCount == 0 || PlayerInfo.Instance.CategoryInfo.ViewIndex >= PlayerInfo.Instance.CategoryInfo.ImageCount - 1)
                GetAction(PlayerActionType.ArtistInfoPicsNext).Visible = false;
            else
                GetAction(PlayerActionType.ArtistInfoPicsNext).Visible = true;
        }

        /// <summary>
        /// Creates a new ResourceManager on every call and logs the assembly name each time.
        /// ResourceManager.GetString returns null for an id that does not exist. Only a thrown
        /// exception, such as a missing resource set, produces the fixed fallback text.
        /// </summary>
        public String GetResource(String resId)
        {
            try
            {
                System.Reflection.Assembly ass = this.GetType().Assembly;
                Log.Info(String.Format("GetResource - Assembly: {0}", ass.FullName));
                System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("VisualizationExtensions.Properties.Resources", ass);
                return resourceManager.GetString(resId);
            }
            catch (Exception)
            {
                return "Resource ID of Text Unknown.";
            }
        }

        /// <summary>
        /// Wraps the type and text in a PlayerAction and adds it to the shared table. A duplicate
        /// type throws ArgumentException.
        /// </summary>
        private void AddPlayerAction(PlayerActionType type, String text)
        {
            playerActions.Add(type, new PlayerAction(type, text));
        }

        public PlayerAction GetAction(PlayerActionType actionType)
        {
            // None maps to null. Any other type must already be registered, because the indexer
            // throws KeyNotFoundException for a missing key. That includes every call made before
            // Init.
            if (actionType != PlayerActionType.None)
                return playerActions[actionType];
            else
                return null;
        }

        /// <summary>
        /// Hands out the oldest queued event, or null when the queue is empty. It never waits.
        /// </summary>
        public InteractionEvent GetNextEvent()
        {
            if(eventQueue.Count > 0)
                return eventQueue.Dequeue();

            return null;
        }

        /// <summary>
        /// The click pipeline. The event passes first to this class's HandleAction, then to
        /// ViewStateManager, and is queued for the player only if neither stage set cancel.
        /// </summary>
        public void ExecuteAction(System.Object sender, PlayerAction action, System.Object tagObject)
        {
            // Create interaction event
            InteractionEvent iEvent = new InteractionEvent(sender, action, tagObject); 

            bool cancel = false;

            // This stage runs first, so a cancel set here keeps ViewStateManager from ever seeing
            // the event.
            HandleAction(iEvent, ref cancel);

            if (cancel == false)
                ViewStateManager.Instance.HandleAction(iEvent, ref cancel);

            if (cancel == false)
            {
                // Reached only when neither handler cancelled. Events sent directly from within
                // the handlers, such as rating or substituted drop events, have already been
                // queued by this point.
                SendEvent(iEvent);
            }   
        }       

        /// <summary>
        /// Right-click events skip both HandleAction stages and cannot be cancelled. They always go
        /// straight to the queue along with their click coordinates.
        /// </summary>
        public void ExecuteRightClickAction(System.Object sender, PlayerAction action, int rightClickPosX, int rightClickPosY)
        {
            // Create interaction event
            InteractionEvent iEvent = new InteractionEvent(sender, action, rightClickPosX, rightClickPosY);
            SendEvent(iEvent);
        }
        
        /// <summary>
        /// Static, so handlers and other classes can send without an instance. The event is queued
        /// before the message is sent, so the event is already waiting when the player's window
        /// procedure calls GetNextEvent. A zero handle sends no message, and the event stays queued
        /// until the next drain.
        /// </summary>
        public static void SendEvent(InteractionEvent interactionEvent)
        {
            // The log entry describes the clicked component when there is one, otherwise the
            // action and its Checked state. An event with neither is queued without a log entry.
            if (interactionEvent.TargetComponent != null)
            {
                Log.Info(String.Format("PlayerActionManager::SendEvent, Component Clicked Id = {0} SortName = {1} InfoList = {2}",
                                        interactionEvent.TargetComponent.Id, interactionEvent.TargetComponent.SortName, interactionEvent.TargetComponent.InfoList));
            }
            else if (interactionEvent.Action != null)
            {
                Log.Info(String.Format("PlayerActionManager::SendEvent, Action: {0}, Checked: {1}",
                    interactionEvent.Action.Type, interactionEvent.Action.Checked));
            }

            // Enqueue the event, and notify the player of its existence.
            eventQueue.Enqueue(interactionEvent);

            if(PlayerInfo.Instance.PlayerHandle != IntPtr.Zero)
            {
                SendMessage(PlayerInfo.Instance.PlayerHandle, WM_VISUALISATION_EVENT, 0, 0);
            }
        }

        /// <summary>
        /// This run of Ready callbacks is called by the host after it has loaded the data for a
        /// view. Each one forwards to the matching ViewStateManager method, which shows that view.
        /// </summary>
        public void CollectionMenuReady()
        {
            ViewStateManager.Instance.ShowCollectionMenu();
        }

        public void CollectionOverviewReady()
        {
            ViewStateManager.Instance.ShowCollectionOverview();
        }

        public void CollectionArtistOverviewReady()
        {
            ViewStateManager.Instance.ShowCollectionArtistOverview();
        }

        public void CollectionPicturedOverviewReady()
        {
            ViewStateManager.Instance.ShowCollectionPicturedOverview();
        }

        public void CollectionAlphabetOverviewReady()
        {
            ViewStateManager.Instance.ShowCollectionAlphabetOverview();
        }

        public void ArtistAlphabetMenuReady()
        {
            ViewStateManager.Instance.ShowArtistAlphabetMenu();
        }

        public void CollectionReady()
        {
            ViewStateManager.Instance.ShowCollectionPage();
        }

        public void ArtistCollectionReady()
        {
            ViewStateManager.Instance.ShowCollectionArtistPage();
        }

        /// <summary>
        /// Album info, filter, playlist and auto-DJ list views follow the same pattern: data first,
        /// then the host calls here to show the view.
        /// </summary>
        public void AlbumInfoDataReady()
        {
            ViewStateManager.Instance.ShowAlbumInfoView();
        }

        public void FilterDataReady()
        {
            ViewStateManager.Instance.ShowFilterView();
        }

        public void PlaylistDataReady()
        {
            ViewStateManager.Instance.ShowPlaylists();
        }

        public void PlaylistInfoDataReady()
        {
            ViewStateManager.Instance.ShowPlaylistDetailsView();
        }

        public void AutoDjSelectionsSourceDataReady()
        {
            ViewStateManager.Instance.ShowAutoDjSelectionsSourceView();
        }

        public void AutoDjSelectionsDestinationDataReady()
        {
            ViewStateManager.Instance.ShowAutoDjSelectionsDestinationView(); 
        }

        /// <summary>
        /// Message box and input box visibility is controlled through ViewStateManager properties,
        /// not by window calls made here.
        /// </summary>
        public void ShowMessageBox()
        {
            ViewStateManager.Instance.MessageBoxVisible = true;
        }

        public void CloseMessageBox()
        {
            ViewStateManager.Instance.MessageBoxVisible = false;
        }

        public void ShowInputBox(bool isPassword)
        {
            // The password flag is set before the box becomes visible, so it appears in the right
            // input mode.
            PlayerInfo.Instance.InputBoxIsPassword = isPassword;
            ViewStateManager.Instance.InputBoxVisible = true;
        }

        public void CloseInputBox()
        {
            ViewStateManager.Instance.InputBoxVisible = false;
        }

        /// <summary>
        /// The auto-DJ confirmation and preset views are opened on the host's request and forwarded
        /// unchanged.
        /// </summary>
        public void ShowAutoDjConfirmation()
        {
            ViewStateManager.Instance.ShowAutoDjConfirmationView();
        }

        public void ShowAutoDjPresets()
        {
            ViewStateManager.Instance.ShowAutoDjPresetView();
        }

        /// <summary>
        /// Cover area visibility is set directly, with no delay, unlike the video panel.
        /// </summary>
        public void ShowNowPlayingCoverArea()
        {
            ViewStateManager.Instance.NowPlayingCoverAreaVisible = true;
        }

        public void CloseNowPlayingCoverArea()
        {
            ViewStateManager.Instance.NowPlayingCoverAreaVisible = false;
        }

        /// <summary>
        /// Stopping the timer cancels a close that is still waiting. A CloseVideoPanel at 0 ms
        /// followed by ShowVideoPanel at 500 ms leaves the panel visible.
        /// </summary>
        public void ShowVideoPanel()
        {
            videoPanelCloseDelayTimer.Stop();
            ViewStateManager.Instance.VideoPanelVisible = true;
        }

        public void CloseVideoPanel()
        {
            // The panel is not hidden here. It is hidden when the timer ticks 1000 ms later,
            // unless ShowVideoPanel stops the timer first.
            videoPanelCloseDelayTimer.Start();
        }

        /// <summary>
        /// The timer is stopped first so the hide runs once per close request rather than every
        /// second.
        /// </summary>
        private void VideoPanelCloseDelayTimer_Tick(object sender, EventArgs e)
        {
            videoPanelCloseDelayTimer.Stop();
            ViewStateManager.Instance.VideoPanelVisible = false;
        }

        /// <summary>
        /// Switches ViewStateManager's mode. ViewStateManager decides what changes on screen.
        /// </summary>
        public void SetNowPlayingMode()
        {
            ViewStateManager.Instance.Mode = ModeType.NowPlaying;
            
        }

        public void SetCollectionMode()
        {
            ViewStateManager.Instance.Mode = ModeType.Collection;
        }

        /// <summary>
        /// The backing field is static, so every instance sees the same character sets.
        /// </summary>
        public string KeyboardCharSets
        {
            get
            {
                return keyboardCharSets;
            }
            set
            {
                // The keyboard is rebuilt only when the value actually changes. Assigning the same
                // string twice causes one rebuild.
                if (value != keyboardCharSets)
                {
                    keyboardCharSets = value;
                    OnScreenKeyboard.Instance.BuildKeyboard();
                }
            }
        }
        /// <summary>
        /// Static and true by default, so dragging is enabled until the host turns it off, and the
        /// setting is shared by all instances.
        /// </summary>
        private static bool draggingEnabled = true;
        public bool DraggingEnabled
        {
            get
            {
                return draggingEnabled;
            }
            set
            {
                draggingEnabled = value;
            }
        }

        /// <summary>
        /// First stage of ExecuteAction. Events of any other type pass through untouched. Most
        /// cases act locally and leave cancel false, so the click still reaches ViewStateManager
        /// and the player. Only the drop cases set cancel, because they send a substituted event
        /// instead.
        /// </summary>
        public void HandleAction(InteractionEvent iEvent, ref bool cancel)
        {
            // Only occurs when a player action has been clicked.
            if (iEvent.EventType == InteractionEventType.PlayerActionClicked)
            {
                // Action is dereferenced without a null check, so any PlayerActionClicked event
                // must carry an action.
                switch (iEvent.Action.Type)
                {
                    // Auto DJ

                    case PlayerActionType.AutoDjAddSelected:
                        // The auto-DJ list operations are static calls. Button visibility then
                        // follows through the selection-changed handlers wired in Init.
                        AutoDj.AddSelected();
                        break;

                    case PlayerActionType.AutoDjRemoveSelected:
                        AutoDj.RemoveSelected();
                        break;

                    case PlayerActionType.AutoDjAddSimilar:
                        AutoDj.AddSimilarArtists();
                        break;

                    case PlayerActionType.AutoDjDeselectSourceList:
                        AutoDj.DeselectSourceList();
                        break;

                    case PlayerActionType.AutoDjDeselectDestinationList:
                        AutoDj.DeselectDestinationList();
                        break;

                    case PlayerActionType.AutoDjSelectAllSourceList:
                        AutoDj.SelectAllSourceList();
                        break;

                    case PlayerActionType.AutoDjSelectAllDestinationList:
                        AutoDj.SelectAllDestinationList();
                        break;

                    #region Player settings menu.

                    // Each settings action rebuilds only the menu section it opens, so the content
                    // is current when the section is shown.
                    case PlayerActionType.SettingsPreferences:
                        playerSettingsMenu.SetupSettingsConfiguration();
                        break;

                    case PlayerActionType.SettingsDisplay:
                        playerSettingsMenu.SetupSettingsDisplay();
                        break;

                    case PlayerActionType.SettingsLayouts:
                        playerSettingsMenu.SetupSettingsLayouts();
                        break;

                    // Also built during Init, and rebuilt here on every click.
                    case PlayerActionType.SettingsLibrary:
                        playerSettingsMenu.SetupSettingsLibrary();
                        break;

                    case PlayerActionType.SettingsTools:
                        playerSettingsMenu.SetupSettingsTools();
                        break;

                        #endregion


                    #region Playlist options settings menu
                    // Playlist option sections follow the same rebuild-on-click rule as the
                    // settings sections above.
                    case PlayerActionType.PlaylistOptionsMenuConfiguration:
                            playerSettingsMenu.SetupPlaylistOptionsConfiguration();
                        break;

                    case PlayerActionType.PlaylistOptionsMenuSound:
                            playerSettingsMenu.SetupPlaylistOptionsSound();
                        break;

                    case PlayerActionType.PlaylistOptionsMenuNumbering:
                            playerSettingsMenu.SetupPlaylistOptionsNumbering();
                        break;
                    case PlayerActionType.PlaylistOptionsMenuPlayMode:
                            playerSettingsMenu.SetupPlaylistOptionsPlayMode();
                        break;
                    case PlayerActionType.PlaylistOptionsPlaylist:
                            playerSettingsMenu.SetupPlaylistOptionsPlaylists();
                        break;
                    #endregion

                    // Changes the rating, then sends a separate rating event carrying the new
                    // value, for example 3 raised to 4 sends 4. It then resets the rating display.
                    // No limit is applied here, and the original click event still continues to
                    // ViewStateManager and the player.
                    case PlayerActionType.NowPlayingRatingAlbumUp:
                        PlayerInfo.Instance.NowPlayingAlbum.Rating++;
                        InteractionEvent iEventNowAlbumPlayingRatingUp = new InteractionEvent(PlayerInfo.Instance.NowPlayingAlbum, PlayerInfo.Instance.NowPlayingAlbum.Rating);
                        SendEvent(iEventNowAlbumPlayingRatingUp);
                        ViewStateManager.Instance.ResetNowPlayingRatingVisibility();

                        break;

                    // Same sequence as the album up case, lowering the rating by one before the
                    // new value is sent.
                    case PlayerActionType.NowPlayingRatingAlbumDown:
                        PlayerInfo.Instance.NowPlayingAlbum.Rating--;
                        InteractionEvent iEventNowAlbumPlayingRatingDown = new InteractionEvent(PlayerInfo.Instance.NowPlayingAlbum, PlayerInfo.Instance.NowPlayingAlbum.Rating);
                        SendEvent(iEventNowAlbumPlayingRatingDown);
                        ViewStateManager.Instance.ResetNowPlayingRatingVisibility();
                        break;

                    // Track ratings use NowPlayingSong, with the same change, send and reset
                    // sequence.
                    case PlayerActionType.NowPlayingRatingTrackUp:
                        PlayerInfo.Instance.NowPlayingSong.Rating++;
                        InteractionEvent iEventNowPlayingSongRatingUp = new InteractionEvent(PlayerInfo.Instance.NowPlayingSong, PlayerInfo.Instance.NowPlayingSong.Rating);
                        SendEvent(iEventNowPlayingSongRatingUp);
                        ViewStateManager.Instance.ResetNowPlayingRatingVisibility();
                        break;

                    case PlayerActionType.NowPlayingRatingTrackDown:
                        PlayerInfo.Instance.NowPlayingSong.Rating--;
                        InteractionEvent iEventNowPlayingSongRatingDown = new InteractionEvent(PlayerInfo.Instance.NowPlayingSong, PlayerInfo.Instance.NowPlayingSong.Rating);
                        SendEvent(iEventNowPlayingSongRatingDown);
                        ViewStateManager.Instance.ResetNowPlayingRatingVisibility();
                        break;

                    // Album-info rating changes also send the new value as a separate event, but
                    // do not reset the now-playing rating display.
                    case PlayerActionType.AlbumInfoRatingAlbumUp:
                        PlayerInfo.Instance.AlbumInfo.Rating++;
                        InteractionEvent iEventAlbumInfoRatingUp = new InteractionEvent(PlayerInfo.Instance.AlbumInfo, PlayerInfo.Instance.AlbumInfo.Rating);
                        SendEvent(iEventAlbumInfoRatingUp);
                        break;

                    case PlayerActionType.AlbumInfoRatingAlbumDown:
                        PlayerInfo.Instance.AlbumInfo.Rating--;
                        InteractionEvent iEventAlbumInfoRatingDown = new InteractionEvent(PlayerInfo.Instance.AlbumInfo, PlayerInfo.Instance.AlbumInfo.Rating);
                        SendEvent(iEventAlbumInfoRatingDown);
                        break;

                    // The track rating in album info goes through CollectedRatingInfo, not the
                    // now-playing song.
                    case PlayerActionType.AlbumInfoRatingTrackUp:
                        PlayerInfo.Instance.CollectedRatingInfo.Rating++;
                        InteractionEvent iEventTrackInfoRatingUp = new InteractionEvent(PlayerInfo.Instance.CollectedRatingInfo, PlayerInfo.Instance.CollectedRatingInfo.Rating);
                        SendEvent(iEventTrackInfoRatingUp);
                        break;

                    case PlayerActionType.AlbumInfoRatingTrackDown:
                        PlayerInfo.Instance.CollectedRatingInfo.Rating--;
                        InteractionEvent iEventTrackInfoRatingDown = new InteractionEvent(PlayerInfo.Instance.CollectedRatingInfo, PlayerInfo.Instance.CollectedRatingInfo.Rating);
                        SendEvent(iEventTrackInfoRatingDown);
                        break;

                    // Auto-DJ ratings only change the value. No extra rating event is sent, and
                    // the click continues through the pipeline as usual.
                    case PlayerActionType.AutoDjRatingUp:
                        PlayerInfo.Instance.AutoDjRatingInfo.Rating++;
                        break;

                    case PlayerActionType.AutoDjRatingDown:
                        PlayerInfo.Instance.AutoDjRatingInfo.Rating--;
                        break;


                    // Shows the one ScalingWindow held by this instance, not a new window.
                    case PlayerActionType.WindowScaling:
                        scalingWindow.Show();
                        break;


                    // A drop of albums becomes CollectionAlbumAdd, and any other component becomes
                    // TrackListTracksAdd. The substitute is sent with tag 0, and cancel keeps the
                    // generic drop action from going further. The window is found from Sender as a
                    // FrameworkElement, so the sender must belong to a presentation window that
                    // has a drag source.
                    case PlayerActionType.DropObjectAdd:
                        PresentationWindow presentationWindow0 = PresentationWindow.GetPresentationWindow(iEvent.Sender as FrameworkElement);
                        if (presentationWindow0.DragSource.Component is VisualAlbum)
                            SendEvent(new InteractionEvent(this, GetAction(PlayerActionType.CollectionAlbumAdd), 0));
                        else
                            SendEvent(new InteractionEvent(this, GetAction(PlayerActionType.TrackListTracksAdd), 0));
                        cancel = true;
                        break;


                    // Same substitution as DropObjectAdd, choosing between album play and track
                    // play.
                    case PlayerActionType.DropObjectPlay:
                        PresentationWindow presentationWindow1 = PresentationWindow.GetPresentationWindow(iEvent.Sender as FrameworkElement);
                        if (presentationWindow1.DragSource.Component is VisualAlbum)
                            SendEvent(new InteractionEvent(this, GetAction(PlayerActionType.CollectionAlbumPlay), 0));
                        else
                            SendEvent(new InteractionEvent(this, GetAction(PlayerActionType.TrackListTracksPlay), 0));
                        cancel = true;
                        break;


                    // Same substitution again, choosing between album play-next and track
                    // play-next.
                    case PlayerActionType.DropObjectPlayNext:
                        PresentationWindow presentationWindow2 = PresentationWindow.GetPresentationWindow(iEvent.Sender as FrameworkElement);
                        if (presentationWindow2.DragSource.Component is VisualAlbum)
                            SendEvent(new InteractionEvent(this, GetAction(PlayerActionType.CollectionAlbumPlayNext), 0));
                        else
                            SendEvent(new InteractionEvent(this, GetAction(PlayerActionType.TrackListTracksPlayNext), 0));
                        cancel = true;
                        break;


                    // TagObject must be an ImageContent, or the cast throws InvalidCastException.
                    // The image is flagged deleted, then every entry whose path matches is removed
                    // from both artist image lists. The loops walk backwards so RemoveAt never
                    // shifts an entry not yet visited. For example, [a, b, a] with a deleted gives
                    // [b].
                    case PlayerActionType.ImageArtDelete:
                        ImageContent imageInfoDelete = (ImageContent)iEvent.TagObject;
                        imageInfoDelete.IsDeleted = true;
                        if (PlayerInfo.Instance.NowPlayingArtist.ImageInfoList != null)
                        {
                            for (int i = PlayerInfo.Instance.NowPlayingArtist.ImageInfoList.Count - 1; i >= 0; i--)
                            {
                                if (PlayerInfo.Instance.NowPlayingArtist.ImageInfoList[i].FullFilePath == imageInfoDelete.FileName)
                                {
                                    PlayerInfo.Instance.NowPlayingArtist.ImageInfoList.RemoveAt(i);
                                }
                            }
                        }
                        if (PlayerInfo.Instance.ArtistInfo.ImageInfoList != null)
                        {
                            for (int i = PlayerInfo.Instance.ArtistInfo.ImageInfoList.Count - 1; i >= 0; i--)
                            {
                                if (PlayerInfo.Instance.ArtistInfo.ImageInfoList[i].FullFilePath == imageInfoDelete.FileName)
                                {
                                    PlayerInfo.Instance.ArtistInfo.ImageInfoList.RemoveAt(i);
                                }
                            }
                        }

                        break;


                    // Only marks the image as the main database image. The click continues on to
                    // the player.
                    case PlayerActionType.ImageArtSetAsMain:
                        ImageContent imageInfoSetMain = (ImageContent)iEvent.TagObject;
                        imageInfoSetMain.ImageStorageType = ImageStorageType.DatabaseMain;
                        break;


                    // Any enum value from Key_Clear to Key_C27 inclusive goes to the on-screen
                    // keyboard, so that range depends on the order of the enum members. All other
                    // unhandled types do nothing here.
                    default:
                        int actionInt = (int)iEvent.Action.Type;
                        if (actionInt >= (int)PlayerActionType.Key_Clear && actionInt <= (int)PlayerActionType.Key_C27)
                        {
                            OnScreenKeyboard.Instance.KeyPressed(iEvent.Action);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Stopping and then starting restarts the 200 ms countdown, so only a pause in updates
        /// lets it fire. Updates at 0, 150 and 300 ms produce one ControlProgressChanged at about
        /// 500 ms.
        /// </summary>
        public void ProgressUpdated()
        {
            progressDelayUpdateTimer.Stop();
            progressDelayUpdateTimer.Start();
        }

        /// <summary>
        /// True while a progress notification is still waiting to fire, meaning an update arrived
        /// less than 200 ms ago.
        /// </summary>
        public bool ProgressUpdating()
        {
            return progressDelayUpdateTimer.IsEnabled;
        }

        /// <summary>
        /// The timer is stopped first so each quiet period fires one notification, not one per
        /// interval.
        /// </summary>
        private void ProgressDelayUpdateTimer_Tick(object sender, EventArgs e)
        {
            progressDelayUpdateTimer.Stop();
            GetAction(PlayerActionType.ControlProgressChanged).Execute(this);
        }

        /// <summary>
        /// Volume and balance changes are sent at once, with no delay, unlike progress.
        /// </summary>
        public void VolumeChanged()
        {
            GetAction(PlayerActionType.ControlVolumeChanged).Execute(this);
        }

        public void BalanceChanged()
        {
            GetAction(PlayerActionType.ControlBalanceChanged).Execute(this);
        }

        /// <summary>
        /// The band number is passed to Execute along with the action, so the receiver can tell
        /// which equalizer band changed.
        /// </summary>
        public void EqualizerUpdated(int band)
        {
            GetAction(PlayerActionType.ControlEqualizerChanged).Execute(this, band);
        }

        /// <summary>
        /// Gives keyboard focus back to the player's window, for example after a visualization
        /// window has taken it.
        /// </summary>
        public void ReturnFocusToMainWindow()
        {
            SetFocus(PlayerInfo.Instance.PlayerHandle);
        }

        public ScalingWindow ScalingWindow
        {
            get
            {
                return scalingWindow;
            }
        }

        /// <summary>
        /// Sleep and wake-up requests from the host are forwarded unchanged to ViewStateManager.
        /// </summary>
        public void GotoSleep()
        {
            ViewStateManager.Instance.GotoSleep();
        }

        public void WakeUp()
        {
            ViewStateManager.Instance.WakeUp();
        }

        public void CloseAutoDj()
        {
            ViewStateManager.Instance.CloseAutoDj();
        }

        public void GotoPlaylistView()
        {
            ViewStateManager.Instance.GotoPlaylistView();
        }

        /// <summary>
        /// Begin and End are forwarded as a pair around a series of view changes. Callers should
        /// match each Begin with an End.
        /// </summary>
        public void BeginViewChangeSequence()
        {
            ViewStateManager.Instance.BeginViewChangeSequence();
        }

        public void EndViewChangeSequence()
        {
            ViewStateManager.Instance.EndViewChangeSequence();
        }

        /// <summary>
        /// The host's idle mode corresponds to ViewStateManager's sleep: disabling idle disables
        /// sleep, and enabling it enables sleep.
        /// </summary>
        public void DisableIdleMode()
        {
            ViewStateManager.Instance.DisableSleep();
        }

        public void EnableIdleMode()
        {
            ViewStateManager.Instance.EnableSleep();
        }

        /// <summary>
        /// Start and End are forwarded as a pair to show and remove ViewStateManager's busy view.
        /// </summary>
        public void StartBusyMode()
        {
            ViewStateManager.Instance.StartBusyView();
        }

        public void EndBusyMode()
        {
            ViewStateManager.Instance.EndBusyView();
        }

#endregion
    }


}
