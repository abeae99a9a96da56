using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// A track of a track list or the now playing playlist.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VisualSong : VisualComponent, IVisualSong, INotifyPropertyChanged
    {
        private int trackNr;
        private int albumId;
        private string artistName;
        private string artistDisplayName;
        private string headerInfoMainText;
        private string headerInfoDetailText;
        private string trackText;
        private int displayRating;
        private bool isGrayedOut;
        private bool headersIsOn;
        private double duration;
        private int playlistItemNumber;
        private IntPtr playlistItem = IntPtr.Zero;
        private bool isPlaying;
        private bool isInPlayList;

        public VisualSong(bool isHeader) : base(isHeader)
        {
        }

        public int TrackNr
        {
            get => trackNr;
            set { if (trackNr != value) { trackNr = value; NotifyPropertyChanged("TrackNr"); } }
        }

        public int AlbumId
        {
            get => albumId;
            set { if (albumId != value) { albumId = value; NotifyPropertyChanged("AlbumId"); } }
        }

        public string ArtistName
        {
            get => artistName;
            set { if (artistName != value) { artistName = value; NotifyPropertyChanged("ArtistName"); } }
        }

        public string ArtistDisplayName
        {
            get => artistDisplayName;
            set { if (artistDisplayName != value) { artistDisplayName = value; NotifyPropertyChanged("ArtistDisplayName"); } }
        }

        public string HeaderInfoMainText
        {
            get => headerInfoMainText;
            set { if (headerInfoMainText != value) { headerInfoMainText = value; NotifyPropertyChanged("HeaderInfoMainText"); } }
        }

        public string HeaderInfoDetailText
        {
            get => headerInfoDetailText;
            set { if (headerInfoDetailText != value) { headerInfoDetailText = value; NotifyPropertyChanged("HeaderInfoDetailText"); } }
        }

        public string TrackText
        {
            get => trackText;
            set { if (trackText != value) { trackText = value; NotifyPropertyChanged("TrackText"); } }
        }

        public int DisplayRating
        {
            get => displayRating;
            set { if (displayRating != value) { displayRating = value; NotifyPropertyChanged("DisplayRating"); } }
        }

        public bool IsGrayedOut
        {
            get => isGrayedOut;
            set { if (isGrayedOut != value) { isGrayedOut = value; NotifyPropertyChanged("IsGrayedOut"); } }
        }

        public bool HeadersIsOn
        {
            get => headersIsOn;
            set { if (headersIsOn != value) { headersIsOn = value; NotifyPropertyChanged("HeadersIsOn"); } }
        }

        public double Duration
        {
            get => duration;
            set { if (duration != value) { duration = value; NotifyPropertyChanged("Duration"); } }
        }

        public int PlaylistItemNumber
        {
            get => playlistItemNumber;
            set { if (playlistItemNumber != value) { playlistItemNumber = value; NotifyPropertyChanged("PlaylistItemNumber"); } }
        }

        /// <summary>
        /// The host's playlist entry, passed through unchanged.
        /// </summary>
        public IntPtr PlaylistItem
        {
            get => playlistItem;
            set { if (playlistItem != value) { playlistItem = value; NotifyPropertyChanged("PlaylistItem"); } }
        }

        public bool IsPlaying
        {
            get => isPlaying;
            set { if (isPlaying != value) { isPlaying = value; NotifyPropertyChanged("IsPlaying"); } }
        }

        public bool IsInPlayList
        {
            get => isInPlayList;
            set { if (isInPlayList != value) { isInPlayList = value; NotifyPropertyChanged("IsInPlayList"); } }
        }
    }
}
