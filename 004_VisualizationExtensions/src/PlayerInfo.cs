using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using LookupExtensions;

namespace VisualizationExtensions
{
    /// <summary>
    /// The player's state: the host sets it through IPlayerInfo and reports each change with one
    /// of the *Changed calls, which raise the static Updated event with its UpdateReason. It is the
    /// DataContext of every window, so its properties announce their changes. The object the host
    /// creates through COM becomes Instance, so the host and the views share one state.
    /// </summary>
    [ComVisible(true)]
    [Guid("D0ED1B81-95DF-47C6-AC24-78B477576C5D")]
    [ClassInterface(ClassInterfaceType.None)]
    public class PlayerInfo : IPlayerInfo, INotifyPropertyChanged
    {
        private static PlayerInfo instance;

        public static PlayerInfo Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayerInfo();
                return instance;
            }
        }

        /// <summary>
        /// Raised with the reason of each change the host reports.
        /// </summary>
        public static event UpdateHandler Updated;

        internal static void RaiseUpdated(UpdateReason reason)
        {
            Updated?.Invoke(Instance, new UpdateEventArgs(reason));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!Equals(field, value))
            {
                field = value;
                NotifyPropertyChanged(propertyName);
            }
        }

        public PlayerInfo()
        {
            if (instance == null)
                instance = this;

            NowPlayingArtist.CollectionType = CollectionType.Artist;
        }

        #region Init and shut down

        private IntPtr playerHandle = IntPtr.Zero;
        private string cacheBasePath;
        private int webRemotePort;

        /// <summary>
        /// Takes the host's window (the target of the event messages), the folder for caches, the
        /// culture of the texts and the port of the web remote.
        /// </summary>
        public void Init(IntPtr wHandle, string cacheBasePath, string currentCulture, int webRemotePort)
        {
            Log.Info(string.Format("PlayerInfo::Init cache '{0}', culture '{1}', web remote port {2}", cacheBasePath, currentCulture, webRemotePort));
            playerHandle = wHandle;
            this.cacheBasePath = cacheBasePath;
            this.webRemotePort = webRemotePort;

            if (!string.IsNullOrEmpty(currentCulture))
            {
                try
                {
                    CultureInfo culture = new CultureInfo(currentCulture);
                    Thread.CurrentThread.CurrentUICulture = culture;
                    Properties.Resources.Culture = culture;
                }
                catch (CultureNotFoundException exception)
                {
                    Log.Error(string.Format("PlayerInfo::Init unknown culture '{0}': {1}", currentCulture, exception.Message));
                }
            }

            ArtistImageCache.Instance.Init(Path.Combine(cacheBasePath, "ArtistImages"));

            if (Preferences.WebRemoteEnabled)
                WebController.WebInfoProvider.Instance.StartWebServer(wHandle, webRemotePort, new System.Windows.Threading.DispatcherSynchronizationContext());
        }

        public void ShutDown()
        {
            Log.Info("PlayerInfo::ShutDown");
            WebController.WebInfoProvider.Instance.StopWebServer();
            ThumbnailManager.Instance.Stop();
            if (promoInfo != null)
            {
                PromoInfo.StopMediaPresentation();
                PromoInfo.StopTextPresentation();
            }
        }

        /// <summary>
        /// The host's window, which receives the event messages.
        /// </summary>
        public IntPtr PlayerHandle
        {
            get { return playerHandle; }
        }

        public string CacheBasePath
        {
            get { return cacheBasePath; }
        }

        /// <summary>
        /// The player's image store (Albums\&lt;id&gt;\..., &lt;collection type&gt;\&lt;id&gt;\...) under the
        /// cache folder, which the web remote serves from.
        /// </summary>
        public string ImagesBasePath
        {
            get { return cacheBasePath == null ? null : Path.Combine(cacheBasePath, "Images"); }
        }

        public int WebRemotePort
        {
            get { return webRemotePort; }
        }

        #endregion Init and shut down

        #region Services

        // The services and windows are created on first use and kept as object, so that this
        // class (the state the tests check) loads without the WPF types they hold.
        private object versionManagement;
        private object musicLibraryManagement;
        private object promoInfo;
        private object currentMediaPlayerContext;

        public Preferences Preferences
        {
            get { return Preferences.Instance; }
        }

        public Registration.VersionManagement VersionManagement
        {
            get { return (Registration.VersionManagement)(versionManagement ?? (versionManagement = new Registration.VersionManagement())); }
        }

        public Management.MusicLibraryManagement MusicLibraryManagement
        {
            get { return (Management.MusicLibraryManagement)(musicLibraryManagement ?? (musicLibraryManagement = new Management.MusicLibraryManagement())); }
        }

        public PromoInfo PromoInfo
        {
            get { return (PromoInfo)(promoInfo ?? (promoInfo = new PromoInfo())); }
        }

        /// <summary>
        /// The main media (video) being played, set when its context is initialised.
        /// </summary>
        public MediaPlayerContext CurrentMediaPlayerContext
        {
            get { return (MediaPlayerContext)currentMediaPlayerContext; }
            set { Set(ref currentMediaPlayerContext, value, "CurrentMediaPlayerContext"); }
        }

        /// <summary>
        /// One editor window, hidden rather than closed.
        /// </summary>
        private object presentationEditor;

        private PresentationEditor Editor
        {
            get { return (PresentationEditor)(presentationEditor ?? (presentationEditor = new PresentationEditor())); }
        }

        public void EnableLayoutEditor()
        {
            Editor.EnableLayoutEditor();
        }

        public void ShowPresentationEditor()
        {
            Editor.LoadAll();
            Editor.Show();
            Editor.Activate();
        }

        public void SetInstantText(string instantText, bool overridePromo)
        {
            PromoInfo.InstantTextPrecedes = overridePromo;
            PromoInfo.InstantText = instantText;
        }

        public void ClearThumbnail(string filename)
        {
            ThumbnailManager.Instance.ClearThumbnail(filename);
        }

        #endregion Services

        #region Now playing and info items

        public VisualAlbum NowPlayingAlbum { get; } = new VisualAlbum();
        public VisualCategory NowPlayingArtist { get; } = new VisualCategory(false);
        public VisualSong NowPlayingSong { get; } = new VisualSong(false);
        public VisualSong NextPlayingSong { get; } = new VisualSong(false);
        public VisualSong PrevPlayingSong { get; } = new VisualSong(false);
        public VisualAlbum AlbumInfo { get; } = new VisualAlbum();
        public VisualCategory ArtistInfo { get; } = new VisualCategory(false);
        public VisualCategory CategoryInfo { get; } = new VisualCategory(false);
        public VisualRating CollectedRatingInfo { get; } = new VisualRating(false);
        public VisualRating AutoDjRatingInfo { get; } = new VisualRating(false);

        public void AlbumChanged() { RaiseUpdated(UpdateReason.AlbumChanged); }

        /// <summary>
        /// A new artist: its images are delivered from the start, and looked up online when it
        /// has too few.
        /// </summary>
        public void ArtistChanged()
        {
            NowPlayingArtist.InitImageList(true);
            RaiseUpdated(UpdateReason.ArtistChanged);
        }

        public void AlbumInfoChanged() { RaiseUpdated(UpdateReason.AlbumInfoChanged); }
        public void ArtistInfoChanged() { RaiseUpdated(UpdateReason.ArtistInfoChanged); }
        public void CategoryInfoChanged() { RaiseUpdated(UpdateReason.CategoryInfoChanged); }
        public void CollectionChanged() { RaiseUpdated(UpdateReason.CollectionChanged); }

        /// <summary>
        /// A new song is announced and shown.
        /// </summary>
        public void SongChanged()
        {
            ViewStateManager.Instance.ShowSongAnnouncement();
            RaiseUpdated(UpdateReason.SongChanged);
        }

        /// <summary>
        /// Called before the next song becomes the now playing one: the current song is kept as
        /// the previous one.
        /// </summary>
        public void UpdatePreviousSongPlayed()
        {
            CopySong(NowPlayingSong, PrevPlayingSong);
        }

        /// <summary>
        /// Going back a song: the current one becomes the next, the previous one the current.
        /// </summary>
        public void StepBackSongPlayed()
        {
            CopySong(NowPlayingSong, NextPlayingSong);
            CopySong(PrevPlayingSong, NowPlayingSong);
            RaiseUpdated(UpdateReason.SongChanged);
        }

        private static void CopySong(VisualSong from, VisualSong to)
        {
            foreach (PropertyInfo property in typeof(IVisualSong).GetProperties())
            {
                if (property.CanWrite)
                    property.SetValue(to, property.GetValue(from));
            }
        }

        #endregion Now playing and info items

        #region Lists

        public ComponentList CollectionMenu { get; } = new ComponentList(ContentSourceType.CollectionMenu);
        public ComponentList CurrentOverview { get; } = new ComponentList(ContentSourceType.CurrentOverview);
        public ComponentList CurrentCollection { get; } = new ComponentList(ContentSourceType.CurrentCollection);
        public ComponentList CurrentArtistCollection { get; } = new ComponentList(ContentSourceType.CurrentArtistCollection);
        public ComponentList ArtistAlphabetMenu { get; } = new ComponentList(ContentSourceType.ArtistAlphabetMenu);
        public ComponentList SortByMenu { get; } = new ComponentList(ContentSourceType.SortByMenu);
        public ComponentList NowPlayingPlaylist { get; } = new ComponentList(ContentSourceType.NowPlayingPlaylist);
        public ComponentList NowPlayingPlaylistInfo { get; } = new ComponentList(ContentSourceType.NowPlayingPlaylistInfo) { IsSimpleList = true };
        public ComponentList AlbumInfoTrackList { get; } = new ComponentList(ContentSourceType.AlbumInfoTrackList);
        public ComponentList ResultsTrackList { get; } = new ComponentList(ContentSourceType.ResultsTrackList);
        public ComponentList ResultsCollection { get; } = new ComponentList(ContentSourceType.ResultsCollection);
        public ComponentList ResultsInfo { get; } = new ComponentList(ContentSourceType.ResultsInfo) { IsSimpleList = true };
        public ComponentList PlaylistMenu { get; } = new ComponentList(ContentSourceType.PlaylistMenu);
        public ComponentList PlaylistTrackList { get; } = new ComponentList(ContentSourceType.PlaylistTrackList);
        public ComponentList PlaylistInfo { get; } = new ComponentList(ContentSourceType.PlaylistInfo) { IsSimpleList = true };
        public ComponentList AutoDjMenu { get; } = new ComponentList(ContentSourceType.AutoDjMenu);
        public ComponentList AutoDjPresets { get; } = new ComponentList(ContentSourceType.AutoDjPresets);
        public ComponentList AutoDjSelectionsSource { get; } = new ComponentList(ContentSourceType.AutoDjSelectionsSource);
        public ComponentList AutoDjSelectionsDestination { get; } = new ComponentList(ContentSourceType.AutoDjSelectionsDestination);
        public ComponentList AutoDjFilterInfo { get; } = new ComponentList(ContentSourceType.AutoDjFilterInfo) { IsSimpleList = true };
        public ComponentList SoundEqPresetsMenu { get; } = new ComponentList(ContentSourceType.SoundEqPresetsMenu);
        public ComponentList SettingsMenu { get; } = new ComponentList(ContentSourceType.SettingsMenu);
        public ComponentList SettingsDetailsMenu { get; } = new ComponentList(ContentSourceType.SettingsDetailsMenu);
        public ComponentList PlaylistOptionsMenu { get; } = new ComponentList(ContentSourceType.PlaylistOptionsMenu);
        public ComponentList PlaylistOptionsDetailsMenu { get; } = new ComponentList(ContentSourceType.PlaylistOptionsDetailsMenu);
        public ComponentList SoundMenu { get; } = new ComponentList(ContentSourceType.SoundMenu);

        /// <summary>
        /// "Show all results": the matching collections are put in front of the matching tracks,
        /// so both show in the track results.
        /// </summary>
        public void MergeResultLists()
        {
            for (int i = ResultsCollection.Count - 1; i >= 0; i--)
            {
                VisualComponent component = ResultsCollection.GetComponent(i);
                ResultsCollection.RemoveAt(i);
                component.Owner = ResultsTrackList;
                ResultsTrackList.Components.Insert(0, component);
            }
            ResultsCollection.NotifyCollectionChanged();
            ResultsTrackList.NotifyCollectionChanged();
        }

        private ComponentList focussedComponentList;

        /// <summary>
        /// The list last clicked or shown by the current view; its selection rules the views'
        /// selection state.
        /// </summary>
        public ComponentList FocussedComponentList
        {
            get { return focussedComponentList; }
            set
            {
                Set(ref focussedComponentList, value, "FocussedComponentList");
                ViewStateManager.Instance.SetFocussedComponentList(value);
            }
        }

        private bool isDraggingActive;

        public bool IsDraggingActive
        {
            get { return isDraggingActive; }
            set
            {
                Set(ref isDraggingActive, value, "IsDraggingActive");
                ViewStateManager.Instance.SetOverlay(OverlayType.CollectionDraggingContext, value);
            }
        }

        #endregion Lists

        #region Playback

        private string positionText;
        private string playListDurationText;
        private int playListTrackCount;
        private double volume;
        private double balance;
        private double progress;
        private double absoluteProgress;
        private double crossfadeTime;
        private double[] equalizerBands = new double[0];
        private float[] spectrum;

        public string PositionText
        {
            get { return positionText; }
            set { Set(ref positionText, value, "PositionText"); }
        }

        public string PlayListDurationText
        {
            get { return playListDurationText; }
            set { Set(ref playListDurationText, value, "PlayListDurationText"); }
        }

        public int PlayListTrackCount
        {
            get { return playListTrackCount; }
            set { Set(ref playListTrackCount, value, "PlayListTrackCount"); }
        }

        public double AbsoluteProgress
        {
            get { return absoluteProgress; }
            set { Set(ref absoluteProgress, value, "AbsoluteProgress"); }
        }

        public double CrossfadeTime
        {
            get { return crossfadeTime; }
            set { Set(ref crossfadeTime, value, "CrossfadeTime"); }
        }

        /// <summary>
        /// Set by the user (a slider): the host hears of it through the volume action. The host
        /// itself sets it with SetVolume, which does not echo.
        /// </summary>
        public double Volume
        {
            get { return volume; }
            set
            {
                if (volume != value)
                {
                    SetVolume(value);
                    PlayerActionManager.Instance.VolumeChanged();
                }
            }
        }

        public void SetVolume(double value) { Set(ref volume, value, "Volume"); }

        public double Balance
        {
            get { return balance; }
            set
            {
                if (balance != value)
                {
                    SetBalance(value);
                    PlayerActionManager.Instance.BalanceChanged();
                }
            }
        }

        public void SetBalance(double value) { Set(ref balance, value, "Balance"); }

        /// <summary>
        /// Set by the user (a slider or the web remote): the host hears of it through the
        /// debounced progress action.
        /// </summary>
        public double Progress
        {
            get { return progress; }
            set
            {
                if (progress != value)
                {
                    progress = value;
                    NotifyPropertyChanged("Progress");
                    PlayerActionManager.Instance.ProgressUpdated();
                }
            }
        }

        /// <summary>
        /// The host's playing position. While a position set by the user has not yet reached the
        /// host, the host's older value is ignored, so the slider does not jump back.
        /// </summary>
        public void SetProgress(double value)
        {
            if (PlayerActionManager.Instance.ProgressUpdating())
                return;
            Set(ref progress, value, "Progress");
            RaiseUpdated(UpdateReason.ProgressChange);
        }

        public void SetEqualizerBand(int band, double pos)
        {
            if (band >= equalizerBands.Length)
                Array.Resize(ref equalizerBands, band + 1);
            equalizerBands[band] = pos;
            NotifyPropertyChanged("EqualizerBands");
            NotifyPropertyChanged("Item[]");
        }

        /// <summary>
        /// A band as the user sets it (a layout's slider binds "[band]"): the host hears of it
        /// through the equalizer action, which carries the band. SetEqualizerBand does not echo.
        /// </summary>
        public double this[int band]
        {
            get { return GetEqualizerBand(band); }
            set
            {
                if (GetEqualizerBand(band) != value)
                {
                    SetEqualizerBand(band, value);
                    PlayerActionManager.Instance.EqualizerUpdated(band);
                }
            }
        }

        public double GetEqualizerBand(int band)
        {
            return band < equalizerBands.Length ? equalizerBands[band] : 0;
        }

        public double[] EqualizerBands
        {
            get { return equalizerBands; }
        }

        /// <summary>
        /// The current spectrum, one value per band, shown through SpectrumConverter.
        /// </summary>
        public float[] Spectrum
        {
            get { return spectrum; }
        }

        public void SetSpectrum(float[] spectrum)
        {
            this.spectrum = spectrum;
            NotifyPropertyChanged("Spectrum");
        }

        #endregion Playback

        #region Texts, boxes, filter, Auto DJ

        private int credits;
        private string messageBoxTitle;
        private string messageBoxText;
        private MessageBoxButtonType messageBoxType;
        private string inputBoxTitle;
        private string inputBoxInput;
        private bool inputBoxIsPassword;
        private string filterText;
        private FilterType filterType;
        private string autoDjSelectionsText;
        private string autoDjConfirmationText;
        private int autoDjSelectionsMinRating;
        private bool autoDjArtistSelectionActive;
        private AutoDjMenuType autoDjMenuType;
        private bool autoDjActive;
        private string idleInfoText;

        public int Credits
        {
            get { return credits; }
            set { Set(ref credits, value, "Credits"); }
        }

        public string MessageBoxTitle
        {
            get { return messageBoxTitle; }
            set { Set(ref messageBoxTitle, value, "MessageBoxTitle"); }
        }

        public string MessageBoxText
        {
            get { return messageBoxText; }
            set { Set(ref messageBoxText, value, "MessageBoxText"); }
        }

        public MessageBoxButtonType MessageBoxType
        {
            get { return messageBoxType; }
            set { Set(ref messageBoxType, value, "MessageBoxType"); }
        }

        public string InputBoxTitle
        {
            get { return inputBoxTitle; }
            set { Set(ref inputBoxTitle, value, "InputBoxTitle"); }
        }

        public string InputBoxInput
        {
            get { return inputBoxInput; }
            set { Set(ref inputBoxInput, value, "InputBoxInput"); }
        }

        public bool InputBoxIsPassword
        {
            get { return inputBoxIsPassword; }
            set { Set(ref inputBoxIsPassword, value, "InputBoxIsPassword"); }
        }

        public string FilterText
        {
            get { return filterText; }
            set
            {
                Set(ref filterText, value, "FilterText");
                NotifyPropertyChanged("FilterActive");
            }
        }

        public FilterType FilterType
        {
            get { return filterType; }
            set { Set(ref filterType, value, "FilterType"); }
        }

        /// <summary>
        /// A filter is active while there is filter text.
        /// </summary>
        public bool FilterActive
        {
            get { return !string.IsNullOrEmpty(filterText); }
        }

        public string AutoDjSelectionsText
        {
            get { return autoDjSelectionsText; }
            set { Set(ref autoDjSelectionsText, value, "AutoDjSelectionsText"); }
        }

        public string AutoDjConfirmationText
        {
            get { return autoDjConfirmationText; }
            set { Set(ref autoDjConfirmationText, value, "AutoDjConfirmationText"); }
        }

        public int AutoDjSelectionsMinRating
        {
            get { return autoDjSelectionsMinRating; }
            set { Set(ref autoDjSelectionsMinRating, value, "AutoDjSelectionsMinRating"); }
        }

        public bool AutoDjArtistSelectionActive
        {
            get { return autoDjArtistSelectionActive; }
            set { Set(ref autoDjArtistSelectionActive, value, "AutoDjArtistSelectionActive"); }
        }

        public AutoDjMenuType AutoDjMenuType
        {
            get { return autoDjMenuType; }
            set { Set(ref autoDjMenuType, value, "AutoDjMenuType"); }
        }

        public bool AutoDjActive
        {
            get { return autoDjActive; }
            set { Set(ref autoDjActive, value, "AutoDjActive"); }
        }

        public string IdleInfoText
        {
            get { return idleInfoText; }
            set { Set(ref idleInfoText, value, "IdleInfoText"); }
        }

        #endregion Texts, boxes, filter, Auto DJ
    }
}
