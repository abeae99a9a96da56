/*
 * Declares the contract between unmanaged callers and the WPF visualization layer. Through these
 * interfaces the caller drives views and dialogs, pulls interaction events, fills and scrolls
 * component lists, and controls playback, media and backgrounds. The enums are the values that
 * cross that boundary. Members return concrete classes such as PlayerAction, VisualComponent and
 * ComponentList rather than interfaces. IHideableElement is the only interface kept out of COM,
 * since it uses List<FrameworkElement>, a generic type COM cannot expose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Drawing;
using System.Runtime.Serialization.Json;
using LookupExtensions;

namespace VisualizationExtensions {
  /// <summary>
  /// An interface attribute is used to tell the COM system that
  /// this interface can be used from unmanaged code.
  /// The Guid ensures that the interface can be uniquely identified.
  /// </summary>

  [ComVisible(true)]
  [Guid("7FC839A2-00EE-4B19-A64F-E02BCAACFAA6")]
  public interface IPlayerActionManager {
    /// <summary>
    /// On a COM-visible interface, members take vtable slots in declaration order. Unmanaged
    /// clients built against this layout break if members are inserted, removed or reordered, so
    /// new members belong at the end.
    /// </summary>
    void Init(SplashType splashType, string versionText, string copyrightText);

    /// <summary>
    /// The interface declares no events, so interaction reaches the caller only when it pulls it
    /// one event at a time through this method.
    /// </summary>
    InteractionEvent GetNextEvent();

    PlayerAction GetAction(PlayerActionType actionType);

    string GetResource(string resId);

    void SetSplashScreenProgressText(string progressText);

    void CloseSplashScreen();

    /// <summary>
    /// These Ready methods, down to FilterDataReady, take no arguments, so they can only act as
    /// signals. The lists they relate to are exposed as IPlayerInfo properties such as
    /// CollectionMenu and CurrentOverview.
    /// </summary>
    void CollectionMenuReady();

    void CollectionOverviewReady();

    void CollectionArtistOverviewReady();

    void CollectionPicturedOverviewReady();

    void CollectionAlphabetOverviewReady();

    void ArtistAlphabetMenuReady();

    void CollectionReady();

    void ArtistCollectionReady();
    void AlbumInfoDataReady();

    void PlaylistDataReady();

    void PlaylistInfoDataReady();

    void AutoDjSelectionsSourceDataReady();

    void AutoDjSelectionsDestinationDataReady();

    void FilterDataReady();

    void ShowMessageBox();

    void CloseMessageBox();

    /// <summary>
    /// Password mode is chosen per call here. IPlayerInfo separately exposes InputBoxTitle,
    /// InputBoxInput and InputBoxIsPassword.
    /// </summary>
    void ShowInputBox(bool isPassword);

    void CloseInputBox();

    void ShowAutoDjConfirmation();

    void ShowAutoDjPresets();

    void CloseAutoDj();

    void ShowNowPlayingCoverArea();

    void CloseNowPlayingCoverArea();

    void ShowVideoPanel();

    void CloseVideoPanel();

    void SetNowPlayingMode();

    void SetCollectionMode();

    void GotoSleep();

    void WakeUp();

    void GotoPlaylistView();

    void BeginViewChangeSequence();

    void EndViewChangeSequence();

    string KeyboardCharSets {
      get;
      set;
    }

    bool DraggingEnabled {
      get;
      set;
    }

    void DisableIdleMode();

    void EnableIdleMode();
  }

  /// <summary>
  /// IPlayerAction passes pointers only as IntPtr, so this interface makes no assumption about what
  /// they point to. BindActionWithText has the same signature as BindAction plus a string. Enabled,
  /// Visible, Checked and StateIndex are all readable and writable.
  /// </summary>
  [ComVisible(true)]
  [Guid("B6895954-0D4C-4687-8272-DC9B337D1D7A")]
  public interface IPlayerAction {
    PlayerActionType Type {
      get;
    }

    IntPtr CppBuilderAction {
      get;
    }

    void BindAction(IntPtr cppBuilderAction);

    void BindActionWithText(IntPtr cppBuilderAction, string actionText);

    bool Enabled {
      get;
      set;
    }

    bool Visible {
      get;
      set;
    }

    bool Checked {
      get;
      set;
    }

    int StateIndex {
      get;
      set;
    }
  }

  /// <summary>
  /// Every member of IInteractionEvent is a getter. DropComponentListType and DropIndex are
  /// separate from ComponentListType, so a single event can name two lists and a position in the
  /// second.
  /// </summary>
  [ComVisible(true)]
  [Guid("BB73BC35-17F0-4814-BF9C-F2E1001714B7")]
  public interface IInteractionEvent {

    InteractionEventType EventType {
      get;
    }

    PlayerAction Action {
      get;
    }

    VisualComponent TargetComponent {
      get;
    }

    bool AlbumHit {
      get;
    }

    ContentSourceType ComponentListType {
      get;
    }

    int PosX {
      get;
    }

    int PosY {
      get;
    }

    int Tag {
      get;
    }

    int Rating {
      get;
    }

    ContentSourceType DropComponentListType {
      get;
    }

    int DropIndex {
      get;
    }

    string TargetFileName {
      get;
    }
    }

    /// <summary>
    /// Only songs can be placed at a chosen index through this interface, via InsertSong. The other
    /// Add methods take no position. Clear(int startIndex) sits beside a parameterless Clear, and
    /// SortingType is a plain int while CollectionType uses the enum below.
    /// </summary>
    [ComVisible(true)]
  [Guid("97FC5FF7-E14A-401B-A51F-273792ADF19A")]
  public interface IComponentList {
    VisualText AddText();

    VisualAlbum AddAlbum();

    VisualCategory AddCategory(bool isHeader);

    VisualListItem AddListItem(bool isBeginGroup, bool isEndGroup);

    VisualSong AddSong(bool isBeginGroup, bool isEndGroup);

    VisualSong InsertSong(int index, bool isBeginGroup, bool isEndGroup);

    VisualSong GetSong(int index);

    VisualAlbum GetAlbum(int index);

    VisualCategory GetCategory(int index);

    VisualText GetText(int index);

    VisualSong GetSelectedSong();

    VisualAlbum GetSelectedAlbum();

    VisualCategory GetSelectedCategory();

    VisualComponent GetComponent(int index);

    ContentSourceType ComponentListType {
      get;
    }

    string ContentTitle {
      get;
      set;
    }

    string ContentInfo {
      get;
      set;
    }

    bool TrackActionOnDoubleClick {
      get;
      set;
    }

    bool AlbumActionOnDoubleClick {
      get;
      set;
    }

    int SortingType {
      get;
      set;
    }

    CollectionType CollectionType {
      get;
      set;
    }

    void Remove(VisualComponent component);

    void RemoveAt(int index);

    int Count {
      get;
    }

    void Clear();

    void Clear(int startIndex);

    void ClearSelections();

    double CurrentScrollPosition {
      get;
    }

    void ScrollToPosition(double pos, bool smooth);

    void ScrollComponentIntoView(VisualComponent component, bool center);

    void ScrollKeyBufIntoView(string componentSortName, bool center);

    void ScrollSelectedIntoView(bool center);

    void NotifyCollectionChanged();
  }

  /// <summary>
  /// IPlayerInfo gathers the state the caller reads and writes: now-playing and info items, the
  /// named ComponentLists, dialog and filter texts, Auto DJ settings and playback levels. Volume,
  /// Balance and Progress are read-only and change only through SetVolume, SetBalance and
  /// SetProgress. AbsoluteProgress and CrossfadeTime have setters.
  /// </summary>
  [ComVisible(true)]
  [Guid("1CDE85D3-5718-432A-B832-1E422BED4A8B")]
  public interface IPlayerInfo {

    void Init(IntPtr wHandle, string cacheBasePath, string currentCulture, int webRemotePort);

    void ShutDown();

    Preferences Preferences {
      get;
    }

    Registration.VersionManagement VersionManagement {
      get;
    }

    Management.MusicLibraryManagement MusicLibraryManagement {
      get;
    }

    VisualAlbum NowPlayingAlbum {
      get;
    }

    VisualCategory NowPlayingArtist {
      get;
    }

    VisualSong NowPlayingSong {
      get;
    }

    VisualSong NextPlayingSong {
      get;
    }

    VisualSong PrevPlayingSong {
      get;
    }

    VisualAlbum AlbumInfo {
      get;
    }

    VisualCategory ArtistInfo {
      get;
    }

    VisualCategory CategoryInfo {
      get;
    }

    VisualRating CollectedRatingInfo {
      get;
    }

    void AlbumChanged();

    void ArtistChanged();

    void AlbumInfoChanged();

    void ArtistInfoChanged();

    void CategoryInfoChanged();

    void SongChanged();

    void CollectionChanged();

    void UpdatePreviousSongPlayed();

    void StepBackSongPlayed();

    ComponentList CollectionMenu {
      get;
    }

    ComponentList CurrentOverview {
      get;
    }

    ComponentList CurrentCollection {
      get;
    }

    ComponentList CurrentArtistCollection {
      get;
    }

    ComponentList ArtistAlphabetMenu {
      get;
    }

    ComponentList SortByMenu {
      get;
    }

    ComponentList NowPlayingPlaylist {
      get;
    }

    ComponentList NowPlayingPlaylistInfo {
      get;
    }

    ComponentList AlbumInfoTrackList {
      get;
    }

    ComponentList ResultsTrackList {
      get;
    }

    ComponentList ResultsCollection {
      get;
    }

    ComponentList ResultsInfo {
      get;
    }

    ComponentList PlaylistMenu {
      get;
    }

    ComponentList PlaylistTrackList {
      get;
    }

    ComponentList PlaylistInfo {
      get;
    }

    ComponentList AutoDjMenu {
      get;
    }

    ComponentList AutoDjPresets {
      get;
    }

    ComponentList AutoDjSelectionsSource {
      get;
    }

    ComponentList AutoDjFilterInfo {
      get;
    }

    ComponentList SoundEqPresetsMenu {
      get;
    }

    void MergeResultLists();

    string PositionText {
      get;
      set;
    }

    string PlayListDurationText {
      get;
      set;
    }

    int PlayListTrackCount {
      get;
      set;
    }

    double Volume {
      get;
    }

    void SetVolume(double value);

    double Balance {
      get;
    }

    void SetBalance(double value);

    double Progress {
      get;
    }

    void SetProgress(double value);

    double AbsoluteProgress {
      get;
      set;
    }

    double CrossfadeTime {
      get;
      set;
    }

    void SetEqualizerBand(int band, double pos);

    double GetEqualizerBand(int band);

    void SetSpectrum(float[] spectrum);

    int Credits {
      get;
      set;
    }

    string MessageBoxTitle {
      get;
      set;
    }

    string MessageBoxText {
      get;
      set;
    }

    MessageBoxButtonType MessageBoxType {
      get;
      set;
    }

    string InputBoxTitle {
      get;
      set;
    }

    string InputBoxInput {
      get;
      set;
    }

    bool InputBoxIsPassword {
      get;
      set;
    }

    string FilterText {
      get;
      set;
    }

    FilterType FilterType {
      get;
      set;
    }

    bool FilterActive {
      get;
    }

    string AutoDjSelectionsText {
      get;
      set;
    }

    string AutoDjConfirmationText {
      get;
      set;
    }

    int AutoDjSelectionsMinRating {
      get;
      set;
    }

    bool AutoDjArtistSelectionActive {
      get;
      set;
    }

    AutoDjMenuType AutoDjMenuType {
      get;
      set;
    }

    bool AutoDjActive {
      get;
      set;
    }

    string IdleInfoText {
      get;
      set;
    }
    void EnableLayoutEditor();

    void ShowPresentationEditor();

    void SetInstantText(string instantText, bool overridePromo);

    ComponentList FocussedComponentList {
      get;
    }

    void ClearThumbnail(string filename);
  }

  /// <summary>
  /// Artist image data comes back as one string, so no structured type has to cross the COM
  /// boundary.
  /// </summary>
  [ComVisible(true)]
  [Guid("8D3E3704-E5B3-425C-A969-E7FB07D48230")]
  public interface IArtistImageCache {
    string ExtractArtistImageDataAsString();
  }

  /// <summary>
  /// ImagePath sits with three filter settings: MinImageWidth, MinImageHeight and LandscapeOnly.
  /// BackgroundChangeTrigger selects between the two BackgroundChangeTriggerType values,
  /// SongChanged and Interval.
  /// </summary>
  [ComVisible(true)]
  [Guid("6E2169E9-2540-4005-AADD-0134F995ED4E")]
  public interface IBackgroundManager {
    bool ArtistBackgroundsEnabled {
      get;
      set;
    }

    bool FolderImagesEnabled {
      get;
      set;
    }

    bool FolderImagesAreTagged {
      get;
      set;
    }

    bool UseGenreForTag {
      get;
      set;
    }

    bool UseMoodsForTag {
      get;
      set;
    }

    int MinImageWidth {
      get;
      set;
    }

    int MinImageHeight {
      get;
      set;
    }

    bool LandscapeOnly {
      get;
      set;
    }

    StretchType Stretch {
      get;
      set;
    }

    string ImagePath {
      get;
      set;
    }

    double BackgroundDuration {
      get;
      set;
    }

    double BackgroundCrossfadeDuration {
      get;
      set;
    }

    BackgroundChangeTriggerType BackgroundChangeTrigger {
      get;
      set;
    }

    void UpdateFolderImages();
  }

  /// <summary>
  /// Init takes a file name and a starting volume and returns a bool. Play and Finish take fade
  /// times, and positions and lengths are doubles.
  /// </summary>
  [ComVisible(true)]
  [Guid("3109F4DB-F790-4E0D-A43F-F471D9CE41E6")]
  public interface IMediaPlayerContext {
    bool Init(string fileName, double vol);

    void Finish(double fadeTime);

      double GetPos();

    double GetLen();

    void SetPos(double pos);

    void Play(double fadeInTime);

    void Pause();

    void Stop();

    void SetVolume(double vol);

    void SetBalance(double bal);

    void SetStretch(StretchType stretch);

    bool IsStopped();
  }

  /// <summary>
  /// Each dependency list is replaced as a whole through its setter. VisibilityTransistionTime is a
  /// WPF Duration, which can also be Automatic or Forever instead of a fixed time span.
  /// </summary>
  [ComVisibleAttribute(false)]
  public interface IHideableElement {

    void Init(PresentationWindow presentationWindow);

    void UpdateVisibility();

    List<FrameworkElement> ViewDependencies { get; set; }

    List<FrameworkElement> OverlayDependencies {
      get;
      set;
    }

    List<FrameworkElement> ModeDependencies {
      get;
      set;
    }

    List<FrameworkElement> SelectionDependencies {
      get;
      set;
    }

    List<FrameworkElement> HidingOnDependencies {
      get;
      set;
    }

    bool ShouldBeVisible {
      get;
      set;
    }

    Duration VisibilityTransistionTime {
      get;
      set;
    }

    void Show();

    void Hide();
  }

  /// <summary>
  /// Exported to COM, so callers pass these as integers numbered from 0 in declaration order: Small
  /// 0, Normal 1, Large 2.
  /// </summary>
  [ComVisible(true)]
  public enum CoverScaleType {
    Small,
    Normal,
    Large
  }

  /// <summary>
  /// Numbered implicitly from 0, so None is 0, CollectionMenu is 8 and AbstractArt is 42. Inserting
  /// or reordering a member shifts every later value that unmanaged callers rely on.
  /// </summary>
  [ComVisible(true)]
  public enum ContentSourceType {
    None,
    AlbumCover,
    NowPlayingAlbumArt,
    NowPlayingArtistArt,
    NowPlayingArtistArtAndTrack,
    InfoAlbumArt,
    InfoCategoryArt,
    Background,
    CollectionMenu,
    CurrentOverview,
    CurrentCollection,
    CurrentArtistCollection,
    CurrentTempCollection,
    ArtistAlphabetMenu,
    SortByMenu,
    NowPlayingPlaylist,
    ResultsTrackList,
    ResultsCollection,
    PlaylistTrackList,
    AlbumInfo,
    ArtistInfo,
    AlbumInfoTrackList,
    SettingsMenu,
    SettingsDetailsMenu,
    PlaylistOptionsMenu,
    PlaylistOptionsDetailsMenu,
    SoundMenu,
    SoundEqPresetsMenu,
    PlaylistMenu,
    AutoDjMenu,
    AutoDjPresets,
    AutoDjSelectionsSource,
    AutoDjSelectionsDestination,
    AutoDjFilterInfo,
    MainMediaElement,
    PromoMediaElement,
    PromoTextElement,
    CategoryInfo,
    ResultsInfo,
    PlaylistInfo,
    NowPlayingPlaylistInfo,
    MoodImage,
    AbstractArt
  }

  /// <summary>
  /// HidingOnType, AspectRatio and HitSection carry no ComVisible attribute, so whether they are
  /// exported follows the assembly-level setting.
  /// </summary>
  public enum HidingOnType {
    None,
    VideoIsPlaying,
    ArtistImageFullScreen,
    AlbumImageFullScreen,
    VideoFullScreen,
    MediaPromotionIsPlaying,
    ViewIsNowPlayingAsleep,
    ViewIsSettings,
    SongTransition,
    SongAnnouncement,
    VideoPanel,
    OverlayIsNowPlayingRating
  }

  public enum AspectRatio {
    Parent,
    Design,
    Image
  }

  public enum HitSection {
    Unknown,
    ComponentTop,
    ComponentBottom,
    ScrollPanelBottom
  }

  [ComVisible(true)]
  public enum AutoDjMenuType {
    None,
    CustomCollection,
    Artist,
    Genre,
    Styles,
    Tones,
    All,
    CurrentCollection,
    Playlist
  }

  [ComVisible(true)]
  public enum BackgroundChangeTriggerType {
    SongChanged,
    Interval
  }

  [ComVisible(true)]
  public enum FilterType {
    Track,
    Collection
  }

  /// <summary>
  /// The values are explicit, so reordering members does not change them. 21 to 99 are unassigned,
  /// which sets SelectedAlbums, SelectedSongs and DecadeSongs at 100 to 102 apart from the rest.
  /// </summary>
  [ComVisible(true)]
  public enum CollectionType{
    All = 0,
    Custom = 1,
    Alphabet = 2,
    AlphabetGroup = 3,
    Artist = 4,
    Composer = 5,
    Conductor = 6,
    Orchestra = 7,
    ReleaseDate = 8,
    Genre = 9,
    Language = 10,
    Styles = 11,
    Tones = 12,
    Rating = 13,
    Label = 14,
    ArchiveId = 15,
    AlbumType = 16,
    RecentlyAdded = 17,
    WebRadio = 18,
    Period = 19,
    Country = 20,
    SelectedAlbums = 100,
    SelectedSongs = 101,
    DecadeSongs = 102
  }

  /// <summary>
  /// Internal, so other assemblies and COM cannot use it. Handlers receive a
  /// ComponentActionEventArgs.
  /// </summary>
  internal delegate void ComponentClickedHandler(object sender, ComponentActionEventArgs e);
}
