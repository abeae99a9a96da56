/*
 * Extends a visual component so that artist categories read online get their images from an artist
 * image cache, while other categories use the base image list. InitImageList must run first,
 * because it stores the online flag that GetNextImageFile and LookupNewArtistImages check. Lookups
 * use the now-playing artist's name and MusicBrainz id together with this category's Discogs id.
 * Property setters raise change notifications only when the value actually differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using LookupExtensions;

namespace VisualizationExtensions
{
  [ComVisible(true)]
  [Guid("B1A9EE77-7C72-45E8-9262-28F9844AD9B3")]
  [ClassInterface(ClassInterfaceType.None)]
  public class VisualCategory : VisualComponent, IVisualCategory, INotifyPropertyChanged
  {
    private CollectionType collectionType;

    private string musicBrainzId;

    private string discogsId;

    /// <summary>
    /// Set only by InitImageList; while false, no online artist lookup happens.
    /// </summary>
    private bool readOnLine = false;

    #region Construction

    public VisualCategory(bool isHeader) : base(isHeader)
    { }

    #endregion Construction

    #region Public Properties

    public CollectionType CollectionType
    {
      get { return collectionType; }
      set
      {
        if (collectionType != value)
        {
          collectionType = value;
          NotifyPropertyChanged("CollectionType");
        }
      }
    }

    public string MusicBrainzId
    {
      get { return musicBrainzId; }
      set
      {
        if (musicBrainzId != value)
        {
          musicBrainzId = value;
          NotifyPropertyChanged("MusicBrainzId");
        }
      }
    }

    public string DiscogsId
    {
      get { return discogsId; }
      set
      {
        if (discogsId != value)
        {
          discogsId = value;
          NotifyPropertyChanged("DiscogsId");
        }
      }
    }

    #endregion Public Properties

    #region Public Methods

    public void InitImageList(bool readOnLine)
    {
      this.readOnLine = readOnLine;

      // Only artist categories read online take this path; every other case falls through to the
      // base initialization.
      if (this.CollectionType == CollectionType.Artist & readOnLine)
      {
        if (imageInfoList == null || imageInfoList.Count == 0)
        {
          LookupNewArtistImages();
        }

        // Shuffles and then resets the delivery index, so delivery starts at the first image in
        // the shuffled order.
        if (imageInfoList != null)
          CyroTra.Shuffle(imageInfoList);
        deliveryIndex = 0;
      }
      else
      {
        InitImageList();
      }
    }

    public override string GetNextImageFile(out ImageStorageType imageStorageType)
    {
      if (this.CollectionType == CollectionType.Artist && readOnLine)
      {

        // Refills when the list is missing, or when it is below the cache maximum and fewer than
        // three images remain undelivered. For example, 5 images, delivery index 3 and a maximum
        // of 20 give 2 remaining, so a lookup runs.
        if (imageInfoList == null ||
          (imageInfoList.Count < PlayerInfo.Instance.Preferences.MaxArtistImagesInCache && imageInfoList.Count - deliveryIndex < 3))
        {
          LookupNewArtistImages();
        }
      }

      return base.GetNextImageFile(out imageStorageType);
    }

    #endregion Public Methods

    #region Private Methods

    private void LookupNewArtistImages()
    {
      try
      {
        if (!IsAutoImageLookupDisabled && this.CollectionType == CollectionType.Artist && readOnLine)
        {
          // Takes the MusicBrainz id from the now-playing artist, not from this category's
          // MusicBrainzId property.
          string artistName = PlayerInfo.Instance.NowPlayingArtist.Name;
          string musicBrainzId = PlayerInfo.Instance.NowPlayingArtist.MusicBrainzId;

          // With an empty or null artist name, no lists are created and nothing is requested.
          if (!string.IsNullOrEmpty(artistName))
          {
            if (imageInfoList == null)
            {
              imageInfoList = new List<ImageInfo>();
              imageInfoOriginList = new List<string>();
            }

            Preferences preferences = PlayerInfo.Instance.Preferences;
            ArtistImageCache.Instance.LookupNewArtistImages(artistName, musicBrainzId, discogsId, imageInfoOriginList,
              preferences.MinimumArtistImageWidth, preferences.MinimumArtistImageHeight, false);
            // Raises ActivePictureInfo after the request, so bound views can pick up new images.
            NotifyPropertyChanged("ActivePictureInfo");
          }
        }
      }
      catch (Exception exc)
      {
        // Any failure is logged and swallowed, so image delivery continues with whatever list
        // exists.
        LookupExtensions.Log.Error(exc.StackTrace);
      }
    }

    #endregion Private Methods
  }
}
