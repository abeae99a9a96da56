using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// Holds the info of the images to store or display...
  /// </summary>
  [ComVisible(true)]
  [Guid("4C7BF608-CE31-455a-BF2D-0CA390C7E7E5")]
  [ClassInterface(ClassInterfaceType.None)]
  public class ImageData : IImageData
  {
    /// <summary>
    /// Reference also decides ImageFileFormat through its file extension.
    /// </summary>
    private string reference; // The Picture URL - make sure it and ReferenceThumbnail are not swapped
    private string referenceThumbnail; // The thumbnail URL 
    private string title; // Will be included with coverart
    private string origin; // Used as default name for image...
    private int orgWidth; // Save original size...
    private int orgHeight;
    private MemoryStream imageStream;
    private bool use; // Set to true when this image should be used...
    private bool knownPic; // true when this picture is one of the thousands of stock images...

    public ImageData(string url, string title, string origin)
    {
      reference = url;
      this.title = title;
      this.origin = origin;
      use = true;
    }

    public string Reference
    {
      get { return reference; }
      set { reference = value; }
    }

    public string ReferenceThumbnail
    {
      get { return referenceThumbnail; }
      set { referenceThumbnail = value; }
    }

    public string Title
    {
      get { return title; }
    }

    public string Origin
    {
      get { return origin; }
    }

    public MemoryStream ImageStream
    {
      get { return imageStream; }
      set { imageStream = value; }
    }

    public byte[] Image
    {
      // Throws when no stream was set.
      get { return imageStream.ToArray(); }
    }

    public int OrgWidth
    {
      get { return orgWidth; }
      set { orgWidth = value; }
    }

    public int OrgHeight
    {
      get { return orgHeight; }
      set { orgHeight = value; }
    }

    public bool Use
    {
      get { return use; }
      set { use = value; }
    }

    public bool KnownPic
    {
      get { return knownPic; }
      set { knownPic = value; }
    }

    public ImageFileFormatType ImageFileFormat
    {
      get
      {
        if (reference != null && reference != string.Empty)
        {
          // Query strings or unusual extensions give Unknown; the check ignores case.
          string ext = Path.GetExtension(reference).ToLower();
          switch (ext)
          {
            case ".png":
              {
                return ImageFileFormatType.Png;
              }
            case ".jpg":
            case ".jpeg":
              {
                return ImageFileFormatType.Jpg;
              }
          }
        }
        return ImageFileFormatType.Unknown;
      }
    }

    public static bool IsLandscape(double width, double height)
    {
      // Counts as landscape only when the width is more than 10 percent above the height, e.g.
      // 1100 by 1000 is not, 1101 by 1000 is.
      return width > height * 1.1;
    }
  }
}
