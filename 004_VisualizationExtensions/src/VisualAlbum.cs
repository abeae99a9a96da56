using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// An album of a collection page, a playlist header or the album info page.
    /// </summary>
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
            get => displayRating;
            set { if (displayRating != value) { displayRating = value; NotifyPropertyChanged("DisplayRating"); } }
        }

        public string AttributeCombinedWithRating
        {
            get => attributeCombinedWithRating;
            set { if (attributeCombinedWithRating != value) { attributeCombinedWithRating = value; NotifyPropertyChanged("AttributeCombinedWithRating"); } }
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

        public MediaType MediaType
        {
            get => mediaType;
            set { if (mediaType != value) { mediaType = value; NotifyPropertyChanged("MediaType"); } }
        }

        public bool IsInPlayList
        {
            get => isInPlayList;
            set { if (isInPlayList != value) { isInPlayList = value; NotifyPropertyChanged("IsInPlayList"); } }
        }

        public bool IsLookupBusy
        {
            get => isLookupBusy;
            set { if (isLookupBusy != value) { isLookupBusy = value; NotifyPropertyChanged("IsLookupBusy"); } }
        }

        public bool IsLookupPending
        {
            get => isLookupPending;
            set { if (isLookupPending != value) { isLookupPending = value; NotifyPropertyChanged("IsLookupPending"); } }
        }
    }
}
