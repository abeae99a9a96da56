using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// Base of the album lookups. Init must run first: without it every lookup returns false.
  /// </summary>
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public abstract class AlbumLookup
  {
    protected HttpRequestHelper _httpRequestHelper;
    protected AlbumInfo _albumInfo;

    public AlbumInfo AlbumInfo
    {
      get { return _albumInfo; }
    }

    public void Init(string host, int port, string username, string password)
    {
      _httpRequestHelper = new HttpRequestHelper(host, port, username, password);
    }

    /// <summary>
    /// Downloads every image the last lookup found, so that IImageData.Image holds its bytes. An
    /// image that fails to load keeps no stream.
    /// </summary>
    public void LoadImages()
    {
      if (_httpRequestHelper == null || _albumInfo == null)
        return;

      foreach (ImageData imageData in _albumInfo.ImageDataList)
      {
        imageData.ImageStream = _httpRequestHelper.SaveWebImage(imageData.Reference);
        if (imageData.ImageStream != null)
          imageData.ImageStream.Position = 0;
      }
    }
  }
}
