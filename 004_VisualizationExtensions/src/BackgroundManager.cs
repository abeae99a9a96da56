using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using LookupExtensions;

namespace VisualizationExtensions
{
  /// <summary>
  /// Chooses the backgrounds of a window: the user's folder images when there are any, else the
  /// now-playing artist's images when artist backgrounds are enabled. The host picks the folder
  /// (ImagePath) and calls UpdateFolderImages; with tagged folder images the manager shows those
  /// tagged with the now-playing genre or moods.
  /// </summary>
  [ComVisible(true)]
  [Guid("3D518F71-07CC-4F90-B2AB-E7C4A35D55AC")]
  [ClassInterface(ClassInterfaceType.None)]
  public class BackgroundManager : IBackgroundManager
  {
    private static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

    private List<string> userImages = new List<string>();
    private int userImageIndex = 0;

    public BackgroundManager()
    {
      BackgroundDuration = 30;
      BackgroundCrossfadeDuration = 3;
      Stretch = StretchType.UniformToFill;
    }

    public bool ArtistBackgroundsEnabled { get; set; }

    public bool FolderImagesEnabled { get; set; }

    public bool FolderImagesAreTagged { get; set; }

    public bool UseGenreForTag { get; set; }

    public bool UseMoodsForTag { get; set; }

    public int MinImageWidth { get; set; }

    public int MinImageHeight { get; set; }

    public bool LandscapeOnly { get; set; }

    public StretchType Stretch { get; set; }

    public string ImagePath { get; set; }

    /// <summary>
    /// Seconds each background stays when the trigger is Interval.
    /// </summary>
    public double BackgroundDuration { get; set; }

    public double BackgroundCrossfadeDuration { get; set; }

    public BackgroundChangeTriggerType BackgroundChangeTrigger { get; set; }

    /// <summary>
    /// True once a folder image is shown; the window keeps switching until then.
    /// </summary>
    public bool UserBackgroundActive { get; private set; }

    /// <summary>
    /// True while an artist image is shown, so a new artist replaces it at once.
    /// </summary>
    public bool ArtistBackgroundActive { get; private set; }

    public bool HasUserImages
    {
      get { return userImages.Count > 0; }
    }

    public void UpdateFolderImages()
    {
      List<string> images = new List<string>();
      try
      {
        if (FolderImagesEnabled && !string.IsNullOrEmpty(ImagePath) && Directory.Exists(ImagePath))
        {
          foreach (string file in Directory.GetFiles(ImagePath))
          {
            if (Array.IndexOf(imageExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0 &&
              (MinImageWidth <= 0 && MinImageHeight <= 0 && !LandscapeOnly || FitsSize(file)))
              images.Add(file);
          }
          images.Sort(StringComparer.OrdinalIgnoreCase);
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("BackgroundManager UpdateFolderImages Error. Path: {0}. Exception: {1}", ImagePath, ex));
      }
      userImages = images;
      userImageIndex = 0;
      UserBackgroundActive = false;
      Log.Info(string.Format("BackgroundManager found {0} folder images in {1}", images.Count, ImagePath));
    }

    /// <summary>
    /// The file of the next background, or null when there is none to show.
    /// </summary>
    public string GetNextBackground()
    {
      if (HasUserImages)
      {
        List<string> images = GetTaggedImages();
        if (userImageIndex >= images.Count)
          userImageIndex = 0;
        UserBackgroundActive = true;
        ArtistBackgroundActive = false;
        return images[userImageIndex++];
      }

      UserBackgroundActive = false;
      ArtistBackgroundActive = false;
      VisualCategory artist = PlayerInfo.Instance.NowPlayingArtist;
      if (ArtistBackgroundsEnabled && artist != null)
      {
        ImageStorageType imageStorageType;
        string fileName = artist.GetNextImageFile(out imageStorageType);
        if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
        {
          ArtistBackgroundActive = true;
          return fileName;
        }
      }
      return null;
    }

    /// <summary>
    /// With tagged folder images, those whose file name begins with a tag of the now-playing album:
    /// the text of its "Genre" and (or) "Moods" info component, split at commas and semicolons.
    /// Example: the genre Rock picks "Rock.jpg" and "Rock 2.jpg", not "Rockabilly.jpg". All folder
    /// images when none matches.
    /// </summary>
    private List<string> GetTaggedImages()
    {
      List<string> tags = new List<string>();
      ComponentList infoList = PlayerInfo.Instance.NowPlayingAlbum.InfoComponentList;
      if (FolderImagesAreTagged && infoList != null)
      {
        foreach (VisualComponent component in infoList.Components)
        {
          VisualText info = component as VisualText;
          if (info != null && info.Text != null &&
            ((UseGenreForTag && string.Equals(info.Name, "Genre", StringComparison.OrdinalIgnoreCase)) ||
             (UseMoodsForTag && string.Equals(info.Name, "Moods", StringComparison.OrdinalIgnoreCase))))
          {
            foreach (string tag in info.Text.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
              tags.Add(tag.Trim());
          }
        }
      }
      List<string> images = userImages.FindAll(file => tags.Exists(tag => HasTag(Path.GetFileNameWithoutExtension(file), tag)));
      return images.Count > 0 ? images : userImages;
    }

    private static bool HasTag(string name, string tag)
    {
      return tag.Length > 0 && name.StartsWith(tag, StringComparison.OrdinalIgnoreCase) &&
        (name.Length == tag.Length || !char.IsLetter(name[tag.Length]));
    }

    /// <summary>
    /// Reads the image's size (WPF imaging); called only when a size or landscape rule applies.
    /// </summary>
    private bool FitsSize(string file)
    {
      try
      {
        using (FileStream stream = File.OpenRead(file))
        {
          BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
          int width = frame.PixelWidth;
          int height = frame.PixelHeight;
          return width >= MinImageWidth && height >= MinImageHeight && (!LandscapeOnly || width > height);
        }
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("BackgroundManager cannot read image {0}. Exception: {1}", file, ex.Message));
        return false;
      }
    }
  }
}
