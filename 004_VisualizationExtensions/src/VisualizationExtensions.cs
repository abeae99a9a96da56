/*
 * Declares the COM-visible contracts and value types used by the visualization code. The visual
 * interfaces for list items, categories, albums, songs, ratings and text each expose
 * AsVisualComponent, and IVisualComponent converts back to each concrete class, so one common type
 * can be passed around and the specific one recovered. IPreferences carries settings as typed
 * properties. IVisualizer covers a display window: fades in and out, layout from XML, size and
 * position, promotions and media player contexts. The enums give fixed integer codes for UI
 * actions, views, overlays, update reasons and selection, and the delegates type scroll and update
 * events.
 */
using System;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
	/// <summary>
	/// COM clients bind to an interface through its fixed Guid, so changing a Guid here breaks
	/// clients built against the old value.
	/// </summary>
	[Guid("7794880C-2306-4F82-9B9B-1F487CD81CE1")]
	[ComVisible(true)]
	public interface IVisualListItem
	{
		/// <summary>
		/// Each visual interface begins with this method, which returns the shared VisualComponent
		/// type; IVisualComponent declares the opposite conversions back to each concrete class.
		/// </summary>
		VisualComponent AsVisualComponent();

		int Id { get; set; }
		String ThumbnailFileName { get; set; }
		void ThumbnailUpdated(String fileName);
		/// <summary>
		/// Each image entry takes a file name, an origin, a title and an ImageStorageType;
		/// ClearImageInfoList empties the entries as a whole.
		/// </summary>
		void AddImageInfo(String fileName, String imageOrigin, String imageTitle, ImageStorageType imageStorageType);
		void ClearImageInfoList();
		/// <summary>
		/// IsHeader has only a getter here, unlike IsBeginGroup and IsEndGroup, so callers using
		/// this interface can read it but cannot set it.
		/// </summary>
		Boolean IsHeader { get; }
		Boolean IsBeginGroup { get; set; }
		Boolean IsEndGroup { get; set; }
		String SortName { get; set; }
		String Name { get; set; }
		Boolean IsPinned { get; set; }
		/// <summary>
		/// Typed as IntPtr, so it holds a native pointer-sized value rather than a managed object
		/// reference.
		/// </summary>
		IntPtr CellAction { get; set; }
		CollectionType CollectionType { get; set; }
		String CollectionTypeName { get; set; }
		String PageName { get; set; }
	}

	/// <summary>
	/// Repeats the image and grouping members of IVisualListItem instead of inheriting them, so a
	/// change to one of those shared members has to be made in every interface that declares it.
	/// </summary>
	[Guid("F35A1495-8837-4C53-9AD7-19229C8D04B6")]
	[ComVisible(true)]
	public interface IVisualCategory
	{
		VisualComponent AsVisualComponent();

		int Id { get; set; }
		String ThumbnailFileName { get; set; }
		void ThumbnailUpdated(String fileName);
		void AddImageInfo(String fileName, String imageOrigin, String imageTitle, ImageStorageType imageStorageType);
		void ClearImageInfoList();
		Boolean IsHeader { get; }
		Boolean IsBeginGroup { get; set; }
		Boolean IsEndGroup { get; set; }
		String Name { get; set; }
		String SortName { get; set; }
		String DisplayName { get; set; }		
		String MusicBrainzId { get; set; }
		String DiscogsId { get; set; }
		Int32 NoCoverIndex { get; set; }
		String InfoList { get; set; }
		/// <summary>
		/// Info components are handled through three members: add one with its paragraph style and
		/// begin-group flag, clear the list, and signal a change; the contract itself puts no order
		/// on these calls.
		/// </summary>
		void AddInfoComponent(String componentName, String componentText, ParagraphStyleType paragraphStyleType, Boolean isBeginGroup);
		void ClearInfoComponentList();
		void NotifyInfoComponentListChanged();
		Boolean IsAutoImageLookupDisabled { get; set; }
		CollectionType CollectionType { get; set; }
	}

	/// <summary>
	/// Carries the same shared members as IVisualCategory, minus the external ids and the auto
	/// image lookup flag, and adds rating, artist, media type, playlist and lookup state.
	/// </summary>
	[Guid("938DC55E-9AEE-4FAA-9565-E9B421CE2687")]
	[ComVisible(true)]
	public interface IVisualAlbum
	{
		VisualComponent AsVisualComponent();

		int Id { get; set; }
		String ThumbnailFileName { get; set; }
		void ThumbnailUpdated(String fileName);
		void AddImageInfo(String fileName, String imageOrigin, String imageTitle, ImageStorageType imageStorageType);
		void ClearImageInfoList();
		Boolean IsHeader { get; }
		Boolean IsBeginGroup { get; set; }
		Boolean IsEndGroup { get; set; }
		String Name { get; set; }
		String SortName { get; set; }
		String DisplayName { get; set; }
		/// <summary>
		/// Rating and DisplayRating are separate Int32 values with no range in the contract, so any
		/// Int32 passes through it.
		/// </summary>
		Int32 Rating { get; set; }
		Int32 DisplayRating { get; set; }
		String AttributeCombinedWithRating { get; set; }
		Int32 NoCoverIndex { get; set; }
		String InfoList { get; set; }
		void AddInfoComponent(String componentName, String componentText, ParagraphStyleType paragraphStyleType, Boolean isBeginGroup);
		void ClearInfoComponentList();
		void NotifyInfoComponentListChanged();
		String ArtistName { get; set; }
		String ArtistDisplayName { get; set; }
		MediaType MediaType { get; set; }
		Boolean IsInPlayList { get; set; }
		/// <summary>
		/// IsLookupBusy and IsLookupPending are independent flags, so both can be true at the same
		/// time.
		/// </summary>
		Boolean IsLookupBusy { get; set; }
		Boolean IsLookupPending { get; set; }
	}

	/// <summary>
	/// Unlike IVisualCategory and IVisualAlbum, this interface has InfoList without the
	/// info-component methods, and it adds track, header, playlist and playback state.
	/// </summary>
	[Guid("5EF31D98-3CF8-4216-88F6-7DCD0F3062A5")]
	[ComVisible(true)]
	public interface IVisualSong
	{
		VisualComponent AsVisualComponent();
		int Id { get; set; }
		Int32 TrackNr { get; set; }
		Int32 AlbumId { get; set; }
		String ThumbnailFileName { get; set; }
		void ThumbnailUpdated(String fileName);
		void AddImageInfo(String fileName, String imageOrigin, String imageTitle, ImageStorageType imageStorageType);
		void ClearImageInfoList();
		String InfoList { get; set; }
		Boolean IsHeader { get; }
		Boolean IsBeginGroup { get; set; }
		Boolean IsEndGroup { get; set; }
		String Name { get; set; }
		Boolean Selected { get; set; }
		String ArtistName { get; set; }
		String ArtistDisplayName { get; set; }
		String HeaderInfoMainText { get; set; }
		String HeaderInfoDetailText { get; set; }
		String TrackText { get; set; }
		Int32 Rating { get; set; }
		Int32 DisplayRating { get; set; }
		Int32 NoCoverIndex { get; set; }
		Boolean IsGrayedOut { get; set; }
		Boolean HeadersIsOn { get; set; }
		Double Duration { get; set; }
		Int32 PlaylistItemNumber { get; set; }
		/// <summary>
		/// Next to the Int32 PlaylistItemNumber, this IntPtr lets a song carry both a position
		/// number and a native pointer-sized value.
		/// </summary>
		IntPtr PlaylistItem { get; set; }
		Boolean IsPlaying { get; set; }
		Boolean IsInPlayList { get; set; }
	}

	/// <summary>
	/// The smallest of the visual contracts, with only an id, a name and a rating besides
	/// AsVisualComponent.
	/// </summary>
	[Guid("80F5A973-DCDB-4CAD-9E1E-641F47353691")]
	[ComVisible(true)]
	public interface IVisualRating
	{
		VisualComponent AsVisualComponent();
		int Id { get; set; }
		String Name { get; set; }
		Int32 Rating { get; set; }
	}

	/// <summary>
	/// Has the image and grouping members plus free text whose ParagraphStyle uses the same
	/// ParagraphStyleType that the info components take.
	/// </summary>
	[Guid("4280D2E3-6B42-4C95-AB53-2D092F630CEC")]
	[ComVisible(true)]
	public interface IVisualText
	{
		VisualComponent AsVisualComponent();
		int Id { get; set; }
		String ThumbnailFileName { get; set; }
		void ThumbnailUpdated(String fileName);
		void AddImageInfo(String fileName, String imageOrigin, String imageTitle, ImageStorageType imageStorageType);
		void ClearImageInfoList();
		Boolean IsHeader { get; }
		Boolean IsBeginGroup { get; set; }
		Boolean IsEndGroup { get; set; }
		String Name { get; set; }
		String Text { get; set; }
		ParagraphStyleType ParagraphStyle { get; set; }
	}

	/// <summary>
	/// Has one method per concrete class, six in all, covering album, category, list item, song,
	/// text and rating, and so pairs with AsVisualComponent on each visual interface.
	/// </summary>
	[Guid("C2408B5E-214E-4262-ADB4-241575C81560")]
	[ComVisible(true)]
	public interface IVisualComponent
	{
		VisualAlbum AsVisualAlbum();
		VisualCategory AsVisualCategory();
		VisualListItem AsVisualListItem();
		VisualSong AsVisualSong();
		VisualText AsVisualText();
		VisualRating AsVisualRating();
	}

	/// <summary>
	/// Settings are typed properties: timing values as Double, artist lookup counts and image and
	/// cache limits as Int32, and proxy settings as strings apart from the Int32 port.
	/// </summary>
	[Guid("4C9C6F73-3096-417C-B9D7-18A59A4C8E5E")]
	[ComVisible(true)]
	public interface IPreferences
	{
		Double LayoutFadeDuration { get; set; }
		Double ImageDuration { get; set; }
		Double ImageCrossfadeDuration { get; set; }
		Double SongAnnouncementMargin { get; set; }
		Double SongAnnouncementDuration { get; set; }
		Double BackToDefaultViewTimeout { get; set; }
		Double SleepTimeout { get; set; }

		Int32 AutoDjMaxArtistsToFindSimilarArtists { get; set; }
		Int32 AutoDjMaxSimilarArtistsToLookup { get; set; }

		Boolean SelectedAlbumsEnabled { get; set; }
		Boolean SelectedPlaylistEnabled { get; set; }

		String SelectedAlbumsTitle { get; set; }
		String SelectedPlaylistTitle { get; set; }

		Int32 MinimumArtistImageWidth { get; set; }
		Int32 MinimumArtistImageHeight { get; set; }
		Int32 MaxArtistImagesInCache { get; set; }
		Int32 MaxArtistBackgroundsInCache { get; set; }
		Int32 MaxThumbnailsLoaded { get; set; }
		Int32 MaxThumbnailsDeleteThreshold { get; set; }

		String ProxyIpAddress { get; set; }
		/// <summary>
		/// Being an Int32, the port is not held to the 0 to 65535 TCP range by its type.
		/// </summary>
		Int32 ProxyPort { get; set; }
		String ProxyUser { get; set; }
		String ProxyPassword { get; set; }

		Boolean OnScreenKeyboardEnabled { get; set; }
		Boolean JoinSelections { get; set; }

		String EchoNestApiKey { get; set; }

		Boolean WebRemoteEnabled { get; set; }
		String WebIdentificationTitle { get; set; }
	}	

	[Guid("FC487156-273E-45CB-9458-F2A653EC4E79")]
	[ComVisible(true)]
	public interface IVisualizer
	{
		void Init(Boolean isMainWindow, Boolean isMiniWindow);
		/// <summary>
		/// Fade times here are Int32 values passed with each call, unlike the Double durations held
		/// in IPreferences.
		/// </summary>
		void Show(Int32 fadeInTime);
		void Hide(Int32 fadeOutTime);
		/// <summary>
		/// The color arrives as one 32-bit unsigned value rather than as separate channels.
		/// </summary>
		void SetBackgroundColor(UInt32 backgroundColor);
		/// <summary>
		/// The layout is passed as XML text rather than as a file, with basePath given alongside
		/// it.
		/// </summary>
		void SetLayout(String xmlString, String basePath);
		/// <summary>
		/// These three flags are read-only, while Fullscreen and CursorVisible below can also be
		/// set.
		/// </summary>
		Boolean IsLayoutActive { get; }
		Boolean IsCursorAtWindow { get; }
		Boolean IsVisible { get; }		
		Boolean Fullscreen { get; set; }
		Boolean CursorVisible { get; set; }
		CoverScaleType CoverScaleType { get; set; }
		void SetMiniWindow(Int32 horizontalMargin, Int32 verticalMargin, Boolean alignRight, Boolean alignBottom);
		Int32 Left { get; set; }
		Int32 Top { get; set; }
		Int32 Width { get; set; }
		Int32 Height { get; set; }
		/// <summary>
		/// The minimum sizes are get-only, unlike Width and Height.
		/// </summary>
		Int32 MinWidth { get; }
		Int32 MinHeight { get; }
		String Title { get; set; }

		MediaPlayerContext CreateMediaPlayerContext();
		Boolean IsVideoActive{ get; set; }

		void SetupPromotions(String basePath);
		/// <summary>
		/// Media and text promotions each have their own start and stop pair, so one schedule can
		/// run while the other is stopped.
		/// </summary>
		void StartScheduledMediaPromotion();
		void StopScheduledMediaPromotion();
		void StartScheduledTextPromotion();
		void StopScheduledTextPromotion();
		Boolean PromoImagesVisible { get; set; }

		IntPtr GetWindowHandle();
		/// <summary>
		/// The delta is a signed int, so one method serves scrolling in both directions.
		/// </summary>
		void ScrollUpDown(int delta);

		BackgroundManager BackgroundManager { get; }
	}

	/// <summary>
	/// For each ComVisible(true) enum in this file the explicit numbers are what COM callers
	/// exchange, so renumbering or reordering members changes what existing callers' values mean.
	/// </summary>
	[ComVisible(true)]
	public enum ImageStorageType
	{
		None = 0,
		DatabaseMain = 1,
		Database = 2,
		Reference = 3,
		ImageCache = 4
	}

	[ComVisible(true)]
	public enum SplashType
	{
		None = 0,
		Normal = 1,
		FullScreen = 2,
	}

	public enum MoveDirection
	{
		LeftToRight = 0,
		RightToLeft = 1,
		BottomToTop = 2,
		TopToBottom = 3
	}

	public enum ScalingType
	{
		None = 0,
		ToDesignWidth = 1,
		ToDesignHeight = 2,
		ToDesignWidthAndHeight = 3
	}

	[ComVisible(true)]
	public enum StretchType
	{
		Fill = 0,
		Uniform = 1,
		UniformToFill = 2
	}

	public enum RenewMethodType
	{
		TimerControlled = 0,
		ManualControlled = 1,
	}

	[ComVisible(true)]
	public enum MediaType
	{
		CD = 0,
		Collection = 1,
		Vinyl = 2,
		Radio = 3,
		Video = 4,
		Neutral = 5
	}

	[ComVisible(true)]
	public enum PlayState
	{
		Stopped = 0,
		Playing = 1,
		Paused = 2
	}

	/// <summary>
	/// Declared internal, so unlike PlayState it cannot be used from outside this assembly.
	/// </summary>
	internal enum PlayStateRequest
	{
		None = 0,
		Play = 1,
		Pause = 2,
		Stop = 3
	}

	[ComVisible(true)]
	public enum ParagraphStyleType
	{
		Title = 0,
		NarrowSection = 1,
		WideSection = 2
	}

	[ComVisible(true)]
	public enum InteractionEventType
	{
		/// <summary>
		/// None is 0, so a default-initialized value of this type reads as None.
		/// </summary>
		None = 0,
		PlayerActionClicked = 1,
		PlayerActionRightClicked = 2,
		VisualComponentClicked = 3,
		VisualComponentRightClicked = 4,
		DragDropCompleted = 5,
		RatingChanged = 6,
		BackToDefaultView = 7,
		SelectionChanged = 8,
		ArtistImagesAdded = 9
	}

	/// <summary>
	/// The values run from 0 to 245 without gaps; inserting a member in the middle and renumbering
	/// would shift every value after it.
	/// </summary>
	[ComVisible(true)]
	public enum PlayerActionType
	{
		None = 0,
		ModeNowPlaying = 1,
		ModeCollection = 2,
		PlayerClose = 3,
		PlayerSleep = 4,
		PlayerWakeUp = 5,
		MiniDisplayClose = 6,
		WindowFullscreenToggle = 7,
		WindowRestore = 8,
		WindowMinimize = 9,
		WindowScaling = 10,
		ControlStop = 11,
		ControlPlay = 12,
		ControlPause = 13,
		ControlPlayPause = 14,
		ControlNext = 15,
		ControlPrev = 16,
		ControlSkipNext = 17,
		ControlBan = 18,
		ControlVolumeChanged = 19,
		ControlProgressChanged = 20,
		ControlBalanceChanged = 21,
		ControlEqualizerChanged = 22,
		ControlChangeProgressDirection = 23,
		/// <summary>
		/// Collection1 to Collection10 are numbered 24 to 33, so CollectionN is 23 plus N; for
		/// example Collection4 is 23 + 4 = 27.
		/// </summary>
		Collection1 = 24,
		Collection2 = 25,
		Collection3 = 26,
		Collection4 = 27,
		Collection5 = 28,
		Collection6 = 29,
		Collection7 = 30,
		Collection8 = 31,
		Collection9 = 32,
		Collection10 = 33,
		CollectionHome = 34,
		CollectionNext = 35,
		CollectionPrevious = 36,
		CollectionBack = 37,
		CollectionSortBy = 38,
		CollectionArtist = 39,
		CollectionFavorites = 40,
		CollectionAlbumAdd = 41,
		CollectionAlbumPlay = 42,
		CollectionAlbumPlayNext = 43,
		CollectionOverviewPinToHomeMenuToggle = 44,
		CollectionPagePinToHomeMenuToggle = 45,
		CollectionHomeShowAllToggle = 46,
		DropObjectAdd = 47,
		DropObjectPlay = 48,
		DropObjectPlayNext = 49,
		AlbumInfoOpen = 50,
		AlbumInfoOpenNowPlaying = 51,
		AlbumInfoOpenNextToPlay = 52,
		AlbumInfoAlbumAdd = 53,
		AlbumInfoAlbumPlay = 54,
		AlbumInfoAlbumPlayNext = 55,
		AlbumInfoEdit = 56,
		AlbumInfoDetailsOpen = 57,
		AlbumInfoDetailsOpenClose = 58,
		AlbumInfoPicsOpen = 59,
		AlbumInfoPicsOpenClose = 60,
		AlbumInfoPicsNext = 61,
		AlbumInfoPicsPrevious = 62,
		AlbumInfoPicsFullscreenToggle = 63,
		AlbumInfoRatingOpen = 64,
		AlbumInfoRatingOpenClose = 65,
		AlbumInfoRatingAlbumUp = 66,
		AlbumInfoRatingAlbumDown = 67,
		AlbumInfoRatingTrackUp = 68,
		AlbumInfoRatingTrackDown = 69,
		AlbumInfoPinToFavoritesToggle = 70,
		ArtistInfoDetailsOpen = 71,
		ArtistInfoDetailsOpenClose = 72,
		ArtistInfoEdit = 73,
		ArtistInfoSimilarArtists = 74,
		ArtistInfoPicsOpen = 75,
		ArtistInfoPicsOpenClose = 76,
		ArtistInfoPicsNext = 77,
		ArtistInfoPicsPrevious = 78,
		ArtistInfoPicsFullscreenToggle = 79,
		VideoFullscreenToggle = 80,
		TrackListTracksAdd = 81,
		TrackListTracksPlay = 82,
		TrackListTracksPlayNext = 83,
		TrackListTracksDeselect = 84,
		NowPlayingPlaylistOpen = 85,
		NowPlayingPlaylistOpenClose = 86,
		NowPlayingPlaylistClear = 87,
		NowPlayingPlaylistSave = 88,
		NowPlayingPlaylistSaveAs = 89,
		NowPlayingPlaylistTrackPlay = 90,
		NowPlayingPlaylistTracksDown = 91,
		NowPlayingPlaylistTracksUp = 92,
		NowPlayingPlaylistTracksRemove = 93,
		NowPlayingPlaylistTracksDeselect = 94,
		NowPlayingPlaylistImportPlaylist = 95,
		NowPlayingPlaylistExportPlaylist = 96,
		NowPlayingPlaylistAddFiles = 97,
		NowPlayingPlaylistAddDirectory = 98,
		NowPlayingPlaylistAddToDatabase = 99,
		NowPlayingPlaylistExportFiles = 100,
		NowPlayingRatingOpen = 101,
		NowPlayingRatingOpenClose = 102,
		NowPlayingRatingAlbumUp = 103,
		NowPlayingRatingAlbumDown = 104,
		NowPlayingRatingTrackUp = 105,
		NowPlayingRatingTrackDown = 106,
		NowPlayingCoverAreaOpenClose = 107,
		NowPlayingBack = 108,
		FilterOpen = 109,
		FilterOpenClose = 110,
		FilterSwitchToCollectionView = 111,
		FilterSwitchToTrackView = 112,
		FilterClear = 113,
		FilterExecute = 114,
		FilterFieldUpdated = 115,
		FilterActivate = 116,
		FilterShowAllResults = 117,
		PlaylistViewOpen = 118,
		PlaylistViewOpenClose = 119,
		PlaylistInfoPlaylistPlay = 120,
		PlaylistInfoPlaylistRename = 121,
		PlaylistInfoPlaylistDelete = 122,
		AutoDjOpen = 123,
		AutoDjOpenClose = 124,
		AutoDjActivateToggle = 125,
		AutoDjAdvanced = 126,
		AutoDjContinueToSelected = 127,
		AutoDjContinueToConfirmation = 128,
		AutoDjConfirmationOk = 129,
		AutoDjRatingUp = 130,
		AutoDjRatingDown = 131,
		AutoDjAddSelected = 132,
		AutoDjRemoveSelected = 133,
		AutoDjDeselectSourceList = 134,
		AutoDjDeselectDestinationList = 135,
		AutoDjSelectAllSourceList = 136,
		AutoDjSelectAllDestinationList = 137,
		AutoDjAddSimilar = 138,
		AutoDjBack = 139,
		SettingsOpenClose = 140,
		SettingsLibrary = 141,
		SettingsPreferences = 142,
		SettingsLayouts = 143,
		SettingsDisplay = 144,
		SettingsTools = 145,
		PreferencesShowAdvanced = 146,
		PreferencesWebRemote = 147,
		PreferencesLastFm = 148,
		PreferencesPromotions = 149,
		PreferencesCoin = 150,
		PreferencesHelp = 151,
		PreferencesLicenseInfo = 152,
		PreferencesAbout = 153,
		PreferencesHideCursorToggle = 154,
		PreferencesSelectMainDisplayLayout = 155,
		PreferencesSelectSideDisplay1Layout = 156,
		PreferencesSelectSideDisplay2Layout = 157,
		PreferencesSelectMiniDisplayLayout = 158,
		PreferencesShowSideDisplay1 = 159,
		PreferencesHideSideDisplay1 = 160,
		PreferencesShowSideDisplay2 = 161,
		PreferencesHideSideDisplay2 = 162,
		PreferencesShowMiniDisplay = 163,
		PreferencesHideMiniDisplay = 164,
		PreferencesPartyModeToggle = 165,
		PreferencesPartyModeMultipleClickToggle = 166,
		DatabaseScanDiscForNewTrackFiles = 167,
		DatabaseCollectionEditor = 168,
		DatabaseArtistDatabase = 169,
		DatabaseCategoryDatabase = 170,
		DatabaseTools = 171,
		DatabaseAudioCD = 172,
		DatabaseExtractCD = 173,
		PlaylistOptionsOpenClose = 174,
		PlaylistOptionsPlaylist = 175,
		PlaylistOptionsMenuPlayMode = 176,
		PlaylistOptionsMenuSound = 177,
		PlaylistOptionsMenuNumbering = 178,
		PlaylistOptionsMenuConfiguration = 179,
		PlaylistOptionsShuffleToggle = 180,
		PlaylistOptionsRepeatToggle = 181,
		PlaylistOptionsRepeatTrackToggle = 182,
		PlaylistOptionsRepeatState = 183,
		PlaylistOptionsCrossfadeToggle = 184,
		PlaylistOptionsAutoPauseToggle = 185,
		PlaylistOptionsAlbumTrackNumbers = 186,
		PlaylistOptionsTrackNumbersAsc = 187,
		PlaylistOptionsTrackNumbersDesc = 188,
		PlaylistOptionsShowAlbumHeadersToggle = 189,
		PlaylistOptionsSongRequestManager = 190,
		PlaylistOptionsCrossfadeSettings = 191,
		PlaylistOptionsShowAdvanced = 192,
		SoundOpen = 193,
		SoundOpenClose = 194,
		SoundNormalizationToggle = 195,
		SoundEqualizerToggle = 196,
		SoundEqualizerPreset = 197,
		SoundEqualizerSavePreset = 198,
		SoundEqualizerManagePreset = 199,
		SoundEqualizerPresetBack = 200,
		SoundEqualizerReset = 201,
		SoundAudioSettings = 202,
		ImageArtSetAsMain = 203,
		ImageArtDelete = 204,
		MessageBoxButtonYes = 205,
		MessageBoxButtonNo = 206,
		MessageBoxButtonOk = 207,
		MessageBoxButtonCancel = 208,
		InputBoxButtonOk = 209,
		InputBoxButtonCancel = 210,
		KeyboardClose = 211,
		Key_Clear = 212,
		Key_BackSpace = 213,
		Key_Enter = 214,
		Key_Shift = 215,
		Key_ChangeCharSet = 216,
		Key_Space = 217,
		/// <summary>
		/// Key_C1 to Key_C27 are numbered 218 to 244, so Key_CN is 217 plus N; for example Key_C10
		/// is 217 + 10 = 227.
		/// </summary>
		Key_C1 = 218,
		Key_C2 = 219,
		Key_C3 = 220,
		Key_C4 = 221,
		Key_C5 = 222,
		Key_C6 = 223,
		Key_C7 = 224,
		Key_C8 = 225,
		Key_C9 = 226,
		Key_C10 = 227,
		Key_C11 = 228,
		Key_C12 = 229,
		Key_C13 = 230,
		Key_C14 = 231,
		Key_C15 = 232,
		Key_C16 = 233,
		Key_C17 = 234,
		Key_C18 = 235,
		Key_C19 = 236,
		Key_C20 = 237,
		Key_C21 = 238,
		Key_C22 = 239,
		Key_C23 = 240,
		Key_C24 = 241,
		Key_C25 = 242,
		Key_C26 = 243,
		Key_C27 = 244,
		/// <summary>
		/// This value is distinct from WindowFullscreenToggle (7) and VideoFullscreenToggle (80),
		/// so the three full-screen actions cannot be told apart by name alone.
		/// </summary>
		ToggleFullScreen = 245
	}

	[ComVisible(true)]
	public enum MessageBoxButtonType
	{
		/// <summary>
		/// YesNo is 0, so a default value of this type means YesNo.
		/// </summary>
		YesNo = 0,
		OkCancel = 1,
		Ok = 2
	}

	public enum MediaContentState
	{
		Initializing = 0,
		MediaOpened = 1,
		Running = 2,
		MediaEnded = 3,
		MediaFailed = 4
	}

	/// <summary>
	/// None is 0 and 1 to 30 name views; ArtistAlphabetMenu sits at 30 at the end, so the numbers
	/// do not follow the grouping of related views.
	/// </summary>
	public enum ViewType
	{
		None = 0,
		CollectionMenu = 1,
		CollectionOverview = 2,
		CollectionPicturedOverview = 3,
		CollectionArtistOverview = 4,
		CollectionAlphabetOverview = 5,
		CollectionPage = 6,
		CollectionArtistPage = 7,
		ArtistDetails = 8,
		ArtistPictures = 9,
		SortByMenu = 10,
		AlbumInfo = 11,
		AlbumDetails = 12,
		AlbumRating = 13,
		AlbumPictures = 14,
		FilterCollections = 15,
		FilterTracks = 16,
		Playlists = 17,
		PlaylistDetails = 18,
		AutoDjMain = 19,
		AutoDjPresets = 20,
		AutoDjSelectionsSource = 21,
		AutoDjSelectionsDestination = 22,
		AutoDjConfirmation = 23,
		NowPlaying = 24,
		NowPlayingAsleep = 25,
		PlaylistOptions = 26,
		Sound = 27,
		SoundEqPresets = 28,
		Settings = 29,
		ArtistAlphabetMenu = 30
	}

	/// <summary>
	/// Overlays have their own enum apart from ViewType, so an overlay value and a view value can
	/// be held at the same time.
	/// </summary>
	public enum OverlayType
	{
		None = 0,
		SongAnnouncement = 1,
		NowPlayingPlaylist = 2,
		Keyboard = 3,
		MessageBox = 4,
		InputBox = 5,
		PopUpMenu = 6,
		PromoScheduledMedia = 7,
		PromoText = 8,
		PromoLogoImage = 9,
		NowPlayingRating = 10,
		NowPlayingCoverPanel = 11,
		VideoPanel = 12,
		CollectionDraggingContext = 13,
		SongTransition = 14,
		VideoFullScreen = 15,
		BusyOverlay = 16
	}

	public enum ModeType
	{
		None = 0,
		Collection = 1,
		NowPlaying = 2
	}

	public enum UpdateReason
	{
		None = 0,
		SongChanged = 1,
		AlbumChanged = 2,
		AlbumInfoChanged = 3,
		AlbumImageRefreshed = 4,
		ArtistChanged = 5,
		ArtistInfoChanged = 6,
		CategoryInfoChanged = 7,
		ArtistImageRefreshed = 8,
		CollectionChanged = 9,
		TimeTick = 10,
		Start = 11,
		ProgressChange = 12,
		BackgroundChange = 13,
		MainMediaChanged = 14,
		PromoMediaChanged = 15,
		PromoTextChanged = 16,
		UnHidden = 17,
		ViewChanged = 18
	}

	public enum SelectionType
	{
		/// <summary>
		/// None (0) is separate from NothingSelected (1), so a default value is not the same as an
		/// explicitly empty selection.
		/// </summary>
		None = 0,
		NothingSelected = 1,
		OneSelected = 2,
		MultipleSelected = 3
	}

	public enum ListFlowType
	{
		Default = 0,
		List = 1,
		Grid = 2,
		GridCoversInLineHeader = 3,
		GridCovers = 4
	}

	public enum SelectionBehaviourType
	{
		None = 0,
		SingleSelect = 1,
		MultiSelect = 2,
		IncrementalSelect = 3
	}

	/// <summary>
	/// ComVisible(false) keeps these delegate types out of COM, so only .NET code can use them as
	/// handlers.
	/// </summary>
	[ComVisible(false)]
	public delegate void ScrollRequestHandler(object sender, ScrollEventArgs scrollEventArgs);

	[ComVisible(false)]
	public delegate void UpdateHandler(object sender, UpdateEventArgs updateEventArgs);

	[ComVisible(false)]
	public delegate void ScrollIntoViewHandler(object sender, ScrollIntoViewArgs scrollIntoViewArgs);

}
