using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace VisualizationExtensions
{
    /// <summary>
    /// The base of every item the host fills and the lists show. It carries the members the item
    /// interfaces share, so the derived classes only add their own. Every change is announced
    /// through PropertyChanged, because the layouts' templates bind to these properties.
    /// </summary>
    [Guid("6C2FAE70-C85F-41FC-9B78-79A3969D3FB4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class VisualComponent : IVisualComponent, INotifyPropertyChanged
    {
        /// <summary>
        /// The rating scale of the player: 0 (none) to 10.
        /// </summary>
        public const int MaxRating = 10;

        private int id;
        private string thumbnailFileName;
        private object thumbnail;
        private bool isHeader;
        private bool isBeginGroup;
        private bool isEndGroup;
        private string name;
        private string sortName;
        private string displayName;
        private int noCoverIndex = -1;
        private string infoList;
        private bool isAutoImageLookupDisabled;
        private int rating;
        private bool selected;
        private bool dragActive;
        private int viewIndex;
        private ComponentList infoComponentList;
        private ImageInfo activePictureInfo;

        /// <summary>
        /// The images of this item in delivery order, their origins (handed to the artist image
        /// cache as the ignore list) and the index of the next image GetNextImageFile delivers.
        /// </summary>
        protected List<ImageInfo> imageInfoList;
        protected List<string> imageInfoOriginList;
        protected int deliveryIndex;

        #region Construction

        public VisualComponent(bool isHeader)
        {
            this.isHeader = isHeader;
        }

        #endregion Construction

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        #region IVisualComponent

        public VisualComponent AsVisualComponent()
        {
            return this;
        }

        public VisualAlbum AsVisualAlbum()
        {
            return this as VisualAlbum;
        }

        public VisualCategory AsVisualCategory()
        {
            return this as VisualCategory;
        }

        public VisualListItem AsVisualListItem()
        {
            return this as VisualListItem;
        }

        public VisualSong AsVisualSong()
        {
            return this as VisualSong;
        }

        public VisualText AsVisualText()
        {
            return this as VisualText;
        }

        public VisualRating AsVisualRating()
        {
            return this as VisualRating;
        }

        #endregion IVisualComponent

        #region Shared item members

        public int Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public string ThumbnailFileName
        {
            get { return thumbnailFileName; }
            set
            {
                if (thumbnailFileName != value)
                {
                    thumbnailFileName = value;
                    Thumbnail = null;
                    NotifyPropertyChanged("ThumbnailFileName");
                }
            }
        }

        /// <summary>
        /// The loaded thumbnail image of ThumbnailFileName, set by the ThumbnailManager. It is
        /// typed object so that the item model loads without the WPF imaging types.
        /// </summary>
        public object Thumbnail
        {
            get { return thumbnail; }
            set
            {
                if (thumbnail != value)
                {
                    thumbnail = value;
                    NotifyPropertyChanged("Thumbnail");
                }
            }
        }

        /// <summary>
        /// The thumbnail file was written anew: the loaded images of it are dropped and the lists
        /// that show this item queue it again.
        /// </summary>
        public void ThumbnailUpdated(string fileName)
        {
            ThumbnailManager.Instance.ClearThumbnail(fileName);
            thumbnailFileName = fileName;
            Thumbnail = null;
            NotifyPropertyChanged("ThumbnailFileName");
        }

        public void AddImageInfo(string fileName, string imageOrigin, string imageTitle, ImageStorageType imageStorageType)
        {
            if (imageInfoList == null)
            {
                imageInfoList = new List<ImageInfo>();
                imageInfoOriginList = new List<string>();
            }
            imageInfoList.Add(new ImageInfo(fileName, imageStorageType) { Origin = imageOrigin, Title = imageTitle });
            imageInfoOriginList.Add(imageOrigin);
            NotifyPropertyChanged("ImageCount");
            NotifyPropertyChanged("ViewImage");
        }

        public void ClearImageInfoList()
        {
            imageInfoList = null;
            imageInfoOriginList = null;
            deliveryIndex = 0;
            ViewIndex = 0;
            ActivePictureInfo = null;
            NotifyPropertyChanged("ImageCount");
            NotifyPropertyChanged("ViewImage");
        }

        public bool IsHeader
        {
            get { return isHeader; }
            protected set
            {
                if (isHeader != value)
                {
                    isHeader = value;
                    NotifyPropertyChanged("IsHeader");
                }
            }
        }

        public bool IsBeginGroup
        {
            get { return isBeginGroup; }
            set
            {
                if (isBeginGroup != value)
                {
                    isBeginGroup = value;
                    NotifyPropertyChanged("IsBeginGroup");
                }
            }
        }

        public bool IsEndGroup
        {
            get { return isEndGroup; }
            set
            {
                if (isEndGroup != value)
                {
                    isEndGroup = value;
                    NotifyPropertyChanged("IsEndGroup");
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string SortName
        {
            get { return sortName; }
            set
            {
                if (sortName != value)
                {
                    sortName = value;
                    NotifyPropertyChanged("SortName");
                }
            }
        }

        public string DisplayName
        {
            get { return displayName; }
            set
            {
                if (displayName != value)
                {
                    displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// -1 means the item has its own artwork; otherwise the index of the stand-in image.
        /// </summary>
        public int NoCoverIndex
        {
            get { return noCoverIndex; }
            set
            {
                if (noCoverIndex != value)
                {
                    noCoverIndex = value;
                    NotifyPropertyChanged("NoCoverIndex");
                }
            }
        }

        public string InfoList
        {
            get { return infoList; }
            set
            {
                if (infoList != value)
                {
                    infoList = value;
                    NotifyPropertyChanged("InfoList");
                }
            }
        }

        public bool IsAutoImageLookupDisabled
        {
            get { return isAutoImageLookupDisabled; }
            set
            {
                if (isAutoImageLookupDisabled != value)
                {
                    isAutoImageLookupDisabled = value;
                    NotifyPropertyChanged("IsAutoImageLookupDisabled");
                }
            }
        }

        /// <summary>
        /// Kept within 0..MaxRating, so the rating actions' ++ and -- stop at the ends.
        /// </summary>
        public int Rating
        {
            get { return rating; }
            set
            {
                int newRating = Math.Max(0, Math.Min(MaxRating, value));
                if (rating != newRating)
                {
                    rating = newRating;
                    NotifyPropertyChanged("Rating");
                }
            }
        }

        #endregion Shared item members

        #region Info component list

        /// <summary>
        /// The texts of the info pages. Created by the first AddInfoComponent, which announces it,
        /// so a panel that waits for it can bind.
        /// </summary>
        public ComponentList InfoComponentList
        {
            get { return infoComponentList; }
        }

        public void AddInfoComponent(string componentName, string componentText, ParagraphStyleType paragraphStyleType, bool isBeginGroup)
        {
            bool created = infoComponentList == null;
            if (created)
            {
                infoComponentList = new ComponentList(ContentSourceType.None);
                infoComponentList.IsSimpleList = true;
            }

            VisualText visualText = infoComponentList.AddText();
            visualText.Name = componentName;
            visualText.Text = componentText;
            visualText.ParagraphStyle = paragraphStyleType;
            visualText.IsBeginGroup = isBeginGroup;

            if (created)
                NotifyPropertyChanged("InfoComponentList");
        }

        public void ClearInfoComponentList()
        {
            infoComponentList?.Clear();
        }

        /// <summary>
        /// One notification for a whole batch of AddInfoComponent/ClearInfoComponentList calls.
        /// </summary>
        public void NotifyInfoComponentListChanged()
        {
            infoComponentList?.NotifyCollectionChanged();
        }

        #endregion Info component list

        #region List membership

        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        /// <summary>
        /// The list that holds this item; set when the list adds it.
        /// </summary>
        public ComponentList Owner { get; set; }

        public bool DragActive
        {
            get { return dragActive; }
            set
            {
                if (dragActive != value)
                {
                    dragActive = value;
                    NotifyPropertyChanged("DragActive");
                }
            }
        }

        /// <summary>
        /// The key of the per-type template and size cache: items of one class share a size unless
        /// one is a header.
        /// </summary>
        public string GetTypeId()
        {
            return IsHeader ? GetType().Name + ".Header" : GetType().Name;
        }

        #endregion List membership

        #region Images

        public int ImageCount
        {
            get { return imageInfoList == null ? 0 : imageInfoList.Count; }
        }

        /// <summary>
        /// The image shown in the pictures view, moved by the Pics Next/Previous actions.
        /// </summary>
        public int ViewIndex
        {
            get { return viewIndex; }
            set
            {
                if (viewIndex != value)
                {
                    viewIndex = value;
                    NotifyPropertyChanged("ViewIndex");
                    NotifyPropertyChanged("ViewImage");
                }
            }
        }

        /// <summary>
        /// The image at ViewIndex, as the pictures view shows it; its image action buttons
        /// (ImageArtDelete, ImageArtSetAsMain) take it as their Tag.
        /// </summary>
        public ImageContent ViewImage
        {
            get
            {
                if (imageInfoList == null || viewIndex >= imageInfoList.Count)
                    return null;
                ImageInfo imageInfo = imageInfoList[viewIndex];
                return new ImageContent { FileName = imageInfo.FullFilePath, ImageStorageType = imageInfo.StorageType };
            }
        }

        public List<ImageInfo> ImageInfoList
        {
            get { return imageInfoList; }
        }

        /// <summary>
        /// The image GetNextImageFile delivered last.
        /// </summary>
        public ImageInfo ActivePictureInfo
        {
            get { return activePictureInfo; }
            private set
            {
                if (activePictureInfo != value)
                {
                    activePictureInfo = value;
                    NotifyPropertyChanged("ActivePictureInfo");
                }
            }
        }

        /// <summary>
        /// Starts the delivery again at the first image.
        /// </summary>
        public void InitImageList()
        {
            deliveryIndex = 0;
        }

        /// <summary>
        /// Delivers the images one after another and starts again after the last; null with
        /// storage type None when there is none.
        /// </summary>
        public virtual string GetNextImageFile(out ImageStorageType imageStorageType)
        {
            if (imageInfoList == null || imageInfoList.Count == 0)
            {
                imageStorageType = ImageStorageType.None;
                return null;
            }

            if (deliveryIndex >= imageInfoList.Count)
                deliveryIndex = 0;

            ImageInfo imageInfo = imageInfoList[deliveryIndex++];
            ActivePictureInfo = imageInfo;
            imageStorageType = imageInfo.StorageType;
            return imageInfo.FullFilePath;
        }

        #endregion Images
    }
}
