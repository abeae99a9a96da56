/*
 * Keeps the visualization's settings as static values behind plain instance properties. A value
 * written through any Preferences object is therefore read back at once by every other. No setter
 * checks its value or raises an event: negative durations, out-of-range ports and null strings are
 * stored as given, and readers such as Layout pick up a new value only the next time they read it.
 */
using System;
using System.Runtime.InteropServices;

namespace VisualizationExtensions {
    /// <summary>
    /// The visualization's settings, set by the host through IPreferences. As in
    /// LookupPreferences, the values are static, so every object of this class shares them,
    /// whether it comes from Instance (PlayerInfo.Preferences) or is created by a COM client.
    /// Durations and timeouts are in seconds.
    /// </summary>
    [ComVisible(true)]
    [Guid("598684D1-E2A9-4F88-B43A-BE751584407A")]
    [ClassInterface(ClassInterfaceType.None)]
    public class Preferences : IPreferences {
        /// <summary>
        /// All numbers start at zero and all strings at null, except the two artist image minimums
        /// below.
        /// </summary>
        private static double layoutFadeDuration;
        private static double imageDuration;
        private static double imageCrossfadeDuration;
        private static double songAnnouncementMargin;
        private static double songAnnouncementDuration;
        private static double backToDefaultViewTimeout;
        private static double sleepTimeout;
        private static int autoDjMaxArtistsToFindSimilarArtists;
        private static int autoDjMaxSimilarArtistsToLookup;
        private static bool selectedAlbumsEnabled;
        private static bool selectedPlaylistEnabled;
        private static string selectedAlbumsTitle;
        private static string selectedPlaylistTitle;
        /// <summary>
        /// These are the only fields with a start value, 270 by 270, the same figures as Layout's
        /// default artist image width and height.
        /// </summary>
        private static int minimumArtistImageWidth = 270;
        private static int minimumArtistImageHeight = 270;
        private static int maxArtistImagesInCache;
        private static int maxArtistBackgroundsInCache;
        private static int maxThumbnailsLoaded;
        private static int maxThumbnailsDeleteThreshold;
        private static string proxyIpAddress;
        private static int proxyPort;
        private static string proxyUser;
        private static string proxyPassword;
        private static bool onScreenKeyboardEnabled;
        private static bool joinSelections;
        private static string echoNestApiKey;
        private static bool webRemoteEnabled;
        private static string webIdentificationTitle;

        /// <summary>
        /// Created on the first read of Instance and kept afterwards; even a second object would
        /// read the same values, since the fields are static.
        /// </summary>
        private static Preferences instance;

        public static Preferences Instance {
            get {
                if ( instance == null ) {
                    instance = new Preferences();
                }

                return instance;
            }
        }

        /// <summary>
        /// Seconds read anew by Layout for every FadeIn and FadeOutAndDispose; at 0 the layout
        /// appears and disappears at once.
        /// </summary>
        public double LayoutFadeDuration {
            get { return layoutFadeDuration; }
            set { layoutFadeDuration = value; }
        }

        /// <summary>
        /// Above zero, Layout.Update changes mood images once this many seconds have passed since
        /// the last change; at 0 or below they change only with the background.
        /// </summary>
        public double ImageDuration {
            get { return imageDuration; }
            set { imageDuration = value; }
        }

        public double ImageCrossfadeDuration {
            get { return imageCrossfadeDuration; }
            set { imageCrossfadeDuration = value; }
        }

        public double SongAnnouncementMargin {
            get { return songAnnouncementMargin; }
            set { songAnnouncementMargin = value; }
        }

        public double SongAnnouncementDuration {
            get { return songAnnouncementDuration; }
            set { songAnnouncementDuration = value; }
        }

        public double BackToDefaultViewTimeout {
            get { return backToDefaultViewTimeout; }
            set { backToDefaultViewTimeout = value; }
        }

        public double SleepTimeout {
            get { return sleepTimeout; }
            set { sleepTimeout = value; }
        }

        public int AutoDjMaxArtistsToFindSimilarArtists {
            get { return autoDjMaxArtistsToFindSimilarArtists; }
            set { autoDjMaxArtistsToFindSimilarArtists = value; }
        }

        public int AutoDjMaxSimilarArtistsToLookup {
            get { return autoDjMaxSimilarArtistsToLookup; }
            set { autoDjMaxSimilarArtistsToLookup = value; }
        }

        public bool SelectedAlbumsEnabled {
            get { return selectedAlbumsEnabled; }
            set { selectedAlbumsEnabled = value; }
        }

        public bool SelectedPlaylistEnabled {
            get { return selectedPlaylistEnabled; }
            set { selectedPlaylistEnabled = value; }
        }

        public string SelectedAlbumsTitle {
            get { return selectedAlbumsTitle; }
            set { selectedAlbumsTitle = value; }
        }

        public string SelectedPlaylistTitle {
            get { return selectedPlaylistTitle; }
            set { selectedPlaylistTitle = value; }
        }

        public int MinimumArtistImageWidth {
            get { return minimumArtistImageWidth; }
            set { minimumArtistImageWidth = value; }
        }

        public int MinimumArtistImageHeight {
            get { return minimumArtistImageHeight; }
            set { minimumArtistImageHeight = value; }
        }

        public int MaxArtistImagesInCache {
            get { return maxArtistImagesInCache; }
            set { maxArtistImagesInCache = value; }
        }

        public int MaxArtistBackgroundsInCache {
            get { return maxArtistBackgroundsInCache; }
            set { maxArtistBackgroundsInCache = value; }
        }

        public int MaxThumbnailsLoaded {
            get { return maxThumbnailsLoaded; }
            set { maxThumbnailsLoaded = value; }
        }

        public int MaxThumbnailsDeleteThreshold {
            get { return maxThumbnailsDeleteThreshold; }
            set { maxThumbnailsDeleteThreshold = value; }
        }

        public string ProxyIpAddress {
            get { return proxyIpAddress; }
            set { proxyIpAddress = value; }
        }

        public int ProxyPort {
            get { return proxyPort; }
            set { proxyPort = value; }
        }

        public string ProxyUser {
            get { return proxyUser; }
            set { proxyUser = value; }
        }

        public string ProxyPassword {
            get { return proxyPassword; }
            set { proxyPassword = value; }
        }

        public bool OnScreenKeyboardEnabled {
            get { return onScreenKeyboardEnabled; }
            set { onScreenKeyboardEnabled = value; }
        }

        public bool JoinSelections {
            get { return joinSelections; }
            set { joinSelections = value; }
        }

        public string EchoNestApiKey {
            get { return echoNestApiKey; }
            set { echoNestApiKey = value; }
        }

        public bool WebRemoteEnabled {
            get { return webRemoteEnabled; }
            set { webRemoteEnabled = value; }
        }

        public string WebIdentificationTitle {
            get { return webIdentificationTitle; }
            set { webIdentificationTitle = value; }
        }
    }
}
