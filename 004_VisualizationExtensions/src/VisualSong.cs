/*
 * Holds the display state of one track row, or of a header row when built with isHeader true, as
 * bindable properties: track and album ids, artist and header texts, rating, duration, the host's
 * playlist entry and its playing flags. Every setter follows one pattern: compare with the stored
 * field, store the value, then raise PropertyChanged with the property name, so a repeated value
 * raises nothing. No property reads or updates another, so keeping related flags such as IsPlaying
 * and IsInPlayList consistent is up to whoever sets them.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// A track of a track list or the now playing playlist.
    /// </summary>
    [Guid("861EDA3C-E02A-4CA5-86CB-327CBF434BB9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VisualSong : VisualComponent, IVisualSong, INotifyPropertyChanged
    {
        /// <summary>
        /// Fields start at the language defaults (0, null, false, 0.0), with playlistItem set to
        /// IntPtr.Zero, and these are what bindings read before the first set.
        /// </summary>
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

        /// <summary>
        /// isHeader goes straight to the base constructor; no field here records it.
        /// </summary>
        public VisualSong(bool isHeader) : base(isHeader)
        {
        }

        public int TrackNr
        {
            get { return trackNr; }
            set
            {
                if (trackNr != value)
                {
                    trackNr = value;
                    NotifyPropertyChanged("TrackNr");
                }
            }
        }

        public int AlbumId
        {
            get { return albumId; }
            set
            {
                if (albumId != value)
                {
                    albumId = value;
                    NotifyPropertyChanged("AlbumId");
                }
            }
        }

        public string ArtistName
        {
            get { return artistName; }
            set
            {
                // Compared by string value, so an equal string in a new instance raises nothing.
                if (artistName != value)
                {
                    artistName = value;
                    NotifyPropertyChanged("ArtistName");
                }
            }
        }

        public string ArtistDisplayName
        {
            get { return artistDisplayName; }
            set
            {
                if (artistDisplayName != value)
                {
                    artistDisplayName = value;
                    NotifyPropertyChanged("ArtistDisplayName");
                }
            }
        }

        public string HeaderInfoMainText
        {
            get { return headerInfoMainText; }
            set
            {
                if (headerInfoMainText != value)
                {
                    headerInfoMainText = value;
                    NotifyPropertyChanged("HeaderInfoMainText");
                }
            }
        }

        public string HeaderInfoDetailText
        {
            get { return headerInfoDetailText; }
            set
            {
                if (headerInfoDetailText != value)
                {
                    headerInfoDetailText = value;
                    NotifyPropertyChanged("HeaderInfoDetailText");
                }
            }
        }

        public string TrackText
        {
            get { return trackText; }
            set
            {
                if (trackText != value)
                {
                    trackText = value;
                    NotifyPropertyChanged("TrackText");
                }
            }
        }

        public int DisplayRating
        {
            get { return displayRating; }
            set
            {
                if (displayRating != value)
                {
                    // No range check is made; any int, negative ones included, is stored and
                    // notified as given.
                    displayRating = value;
                    NotifyPropertyChanged("DisplayRating");
                }
            }
        }

        public bool IsGrayedOut
        {
            get { return isGrayedOut; }
            set
            {
                if (isGrayedOut != value)
                {
                    isGrayedOut = value;
                    NotifyPropertyChanged("IsGrayedOut");
                }
            }
        }

        public bool HeadersIsOn
        {
            get { return headersIsOn; }
            set
            {
                if (headersIsOn != value)
                {
                    headersIsOn = value;
                    NotifyPropertyChanged("HeadersIsOn");
                }
            }
        }

        public double Duration
        {
            get { return duration; }
            set
            {
                // The comparison is exact, so 215.0 and 215.0000001 count as different; NaN never
                // equals itself, so every set of NaN raises PropertyChanged again.
                if (duration != value)
                {
                    duration = value;
                    NotifyPropertyChanged("Duration");
                }
            }
        }

        public int PlaylistItemNumber
        {
            get { return playlistItemNumber; }
            set
            {
                if (playlistItemNumber != value)
                {
                    playlistItemNumber = value;
                    NotifyPropertyChanged("PlaylistItemNumber");
                }
            }
        }

        /// <summary>
        /// The host's playlist entry, passed through unchanged.
        /// </summary>
        public IntPtr PlaylistItem
        {
            get { return playlistItem; }
            set
            {
                // Only the pointer value is compared and stored; the entry it refers to is the
                // host's.
                if (playlistItem != value)
                {
                    playlistItem = value;
                    NotifyPropertyChanged("PlaylistItem");
                }
            }
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                // IsPlaying and IsInPlayList are independent; setting one leaves the other as it
                // was.
                if (isPlaying != value)
                {
                    isPlaying = value;
                    NotifyPropertyChanged("IsPlaying");
                }
            }
        }

        public bool IsInPlayList
        {
            get { return isInPlayList; }
            set
            {
                if (isInPlayList != value)
                {
                    isInPlayList = value;
                    NotifyPropertyChanged("IsInPlayList");
                }
            }
        }
    }
}
