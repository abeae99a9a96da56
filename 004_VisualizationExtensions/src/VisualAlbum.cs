/*
 * Holds one album's display values: its rating, artist names, media type and playlist and lookup
 * flags. Each setter raises PropertyChanged through NotifyPropertyChanged only when the new value
 * differs, so bound panels update once per real change. It is exposed to COM through IVisualAlbum,
 * with no automatic class interface.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// An album of a collection page, a playlist header or the album info page.
    /// </summary>
    [Guid("7C79B582-9345-4829-8A67-294099764E63")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VisualAlbum : VisualComponent, IVisualAlbum, INotifyPropertyChanged
    {
        private int displayRating;
        private string attributeCombinedWithRating;
        private string artistName;
        private string artistDisplayName;
        private MediaType mediaType;
        private bool isInPlayList;
        private bool isLookupBusy;
        private bool isLookupPending;

        public VisualAlbum() : base(false)
        {
        }

        public int DisplayRating
        {
            get { return displayRating; }
            set
            {
                // Strings compare by value here, so assigning an equal string, or null over null,
                // raises nothing.
                if (displayRating != value)
                {
                    displayRating = value;
                    // The name passed must match the property name exactly, since bindings match
                    // PropertyChanged by that string.
                    NotifyPropertyChanged("DisplayRating");
                }
            }
        }

        public string AttributeCombinedWithRating
        {
            get { return attributeCombinedWithRating; }
            set
            {
                if (attributeCombinedWithRating != value)
                {
                    attributeCombinedWithRating = value;
                    NotifyPropertyChanged("AttributeCombinedWithRating");
                }
            }
        }

        public string ArtistName
        {
            get { return artistName; }
            set
            {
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

        public MediaType MediaType
        {
            get { return mediaType; }
            set
            {
                if (mediaType != value)
                {
                    mediaType = value;
                    NotifyPropertyChanged("MediaType");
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

        /// <summary>
        /// Busy and pending are separate flags; nothing here keeps them from being set together.
        /// </summary>
        public bool IsLookupBusy
        {
            get { return isLookupBusy; }
            set
            {
                if (isLookupBusy != value)
                {
                    isLookupBusy = value;
                    NotifyPropertyChanged("IsLookupBusy");
                }
            }
        }

        public bool IsLookupPending
        {
            get { return isLookupPending; }
            set
            {
                if (isLookupPending != value)
                {
                    isLookupPending = value;
                    NotifyPropertyChanged("IsLookupPending");
                }
            }
        }
    }
}
