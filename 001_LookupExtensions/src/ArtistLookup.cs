using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LookupExtensions
{
  /// <summary>
  /// Base of the artist lookups: the state they share with ImageSelectionForm, the image ignore
  /// list, and the image selection and saving built on each service's GetArtistImagesList.
  /// </summary>
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public abstract class ArtistLookup
  {
    /// <summary>
    /// Page size for image requests, the same as the selection dialog's.
    /// </summary>
    protected const int cImagePageSize = 50;

    protected HttpRequestHelper _httpRequestHelper;
    protected ArtistInfo _artistInfo;
    protected string _lastLookupFailure = string.Empty;
    protected bool _quietLookup;
    protected string _imagePath;
    protected string _artist;
    protected string _musicBrainzId;
    protected string _discogsId;
    /// <summary>
    /// Origins of images to leave out, e.g. those already in the caller's cache.
    /// </summary>
    protected List<string> _ignoreList = new List<string>();

    public ArtistInfo ArtistInfo
    {
      get { return _artistInfo; }
    }

    public string LastLookupFailure
    {
      get { return _lastLookupFailure; }
    }

    public HttpRequestHelper HttpRequestHelper
    {
      get { return _httpRequestHelper; }
    }

    public string ImagePath
    {
      get { return _imagePath; }
      set { _imagePath = value; }
    }

    public void Init(string host, int port, string username, string password)
    {
      _httpRequestHelper = new HttpRequestHelper(host, port, username, password);
    }

    public void ClearArtistImageIgnoreList()
    {
      _ignoreList.Clear();
    }

    public void AddToArtistImageIgnoreList(string imageOrigin)
    {
      _ignoreList.Add(imageOrigin);
    }

    /// <summary>
    /// Reads one page of the artist's images; page counts from 0.
    /// </summary>
    /// <returns>the number of images found on the page, -1 on error</returns>
    public abstract int GetArtistImagesList(int page, int limit, out List<ImageData> imageDataList, bool dontAddKnownPics, ref int total);

    /// <summary>
    /// Finds one image of at least minWidth by minHeight (and landscape if asked) that is not on
    /// the ignore list, saves it into ImagePath and returns it with Reference set to the file.
    /// Returns null when none fits.
    /// </summary>
    public ImageData LookupArtistImage(string artist, string musicBrainzId, string discogsId, int minWidth, int minHeight, bool landscape)
    {
      Log.Info(string.Format("ArtistLookup.LookupArtistImage(). Artist: {0}, MusicBrainzId: {1}, DiscogsId: {2}", artist, musicBrainzId, discogsId));
      _lastLookupFailure = string.Empty;
      _artist = artist;
      _musicBrainzId = musicBrainzId;
      _discogsId = discogsId;
      _quietLookup = true;
      _artistInfo = new ArtistInfo();
      if (_httpRequestHelper == null)
        return null;

      int total = 0;
      for (int page = 0; ; page++)
      {
        int count = GetArtistImagesList(page, cImagePageSize, out List<ImageData> imageDataList, true, ref total);
        foreach (ImageData imageData in imageDataList)
        {
          if (!_ignoreList.Contains(imageData.Origin) && imageData.OrgWidth >= minWidth && imageData.OrgHeight >= minHeight &&
              (!landscape || ImageData.IsLandscape(imageData.OrgWidth, imageData.OrgHeight)) && SaveImage(imageData))
          {
            _artistInfo.ImageDataList.Add(imageData);
            return imageData;
          }
        }
        if (count < cImagePageSize)
          return null;
      }
    }

    /// <summary>
    /// Quiet: takes up to maxImageCount images (all when negative) page by page, leaving out
    /// those on the ignore list. Otherwise the user chooses them in ImageSelectionForm. The
    /// images kept are saved into the image path.
    /// </summary>
    protected bool GetArtistImages(int maxImageCount)
    {
      try
      {
        if (_quietLookup)
        {
          int total = 0;
          for (int page = 0; maxImageCount < 0 || _artistInfo.ImageCount < maxImageCount; page++)
          {
            int count = GetArtistImagesList(page, cImagePageSize, out List<ImageData> imageDataList, true, ref total);
            if (count == -1)
              return false;
            foreach (ImageData imageData in imageDataList)
            {
              if (maxImageCount < 0 || _artistInfo.ImageCount < maxImageCount)
                _artistInfo.ImageDataList.Add(imageData);
            }
            if (count < cImagePageSize)
              break;
          }
        }
        else
        {
          using (ImageSelectionForm form = new ImageSelectionForm(this))
          {
            // Cancel adds no images.
            if (form.ShowDialog() != DialogResult.OK)
              _artistInfo.ImageDataList.Clear();
          }
          _artistInfo.ImageDataList.RemoveAll(imageData => !imageData.Use);
        }

        // Images that fail to download are dropped.
        if (!string.IsNullOrEmpty(_imagePath))
          _artistInfo.ImageDataList.RemoveAll(imageData => !SaveImage(imageData));
        return true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception in ArtistLookup.GetArtistImages(). Exception: {0}", ex));
        _lastLookupFailure = ex.Message;
      }
      return false;
    }

    /// <summary>
    /// Downloads the image into ImagePath, named after its origin, and points Reference at the
    /// file; the bytes stay in ImageStream.
    /// </summary>
    private bool SaveImage(ImageData imageData)
    {
      MemoryStream stream = _httpRequestHelper.SaveWebImage(imageData.Reference);
      if (stream == null)
        return false;

      Directory.CreateDirectory(_imagePath);
      string name = string.IsNullOrEmpty(imageData.Origin) ? imageData.Reference : imageData.Origin;
      string fileName = Path.Combine(_imagePath, CyroTra.ReplaceInvalidChars(Path.GetFileName(name)));
      stream.Position = 0;
      _httpRequestHelper.SaveStreamToFile(stream, fileName);
      stream.Position = 0;
      imageData.ImageStream = stream;
      imageData.Reference = fileName;
      return true;
    }

    /// <summary>
    /// A MusicBrainz id is a GUID in its 36-character form, e.g.
    /// "a74b1b7f-71a5-4011-9441-d0b5e4122711".
    /// </summary>
    protected bool IsValidMusicBrainzId(string musicBrainzId)
    {
      return Guid.TryParseExact(musicBrainzId ?? string.Empty, "D", out _);
    }
  }
}
