/*
 * Implements IAmgLookup for COM clients by building allmusic.com album URLs and requesting them
 * through an HttpRequestHelper. Init must run before any lookup, because the helper starts out
 * null and each lookup calls it directly.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  [ClassInterface(ClassInterfaceType.None), Guid("097FAABE-395D-442e-814F-7D28E75BD5F3")]
  public class AmgLookup : IAmgLookup
  {
    #region variables

    /// <summary>
    /// Created only by Init, from the host, port and credentials passed there.
    /// </summary>
    HttpRequestHelper httpRequestHelper = null;
    AlbumInfo albumInfo;

    #endregion

    public AlbumInfo AlbumInfo
    {
      get { return albumInfo; }
    }

    public void Init(string host, int port, string username, string password)
    {
      httpRequestHelper = new HttpRequestHelper(host, port, username, password);
    }

    public bool AutoLookupByArtistAndTitle(string artist, string title)
    {
      // http://www.allmusic.com/album/albumname-mw0000059492
      // search: http://www.allmusic.com/search/album/is+darkfoto

      string url = "http://www.allmusic.com/search/album/" + WebUtility.UrlEncode(title);
      StreamReader reader = httpRequestHelper.GetPage(url);

      // Replaces any earlier result with an empty AlbumInfo, so the AlbumInfo property reflects
      // only the latest title search.
      albumInfo = new AlbumInfo();

      return true;
    }

    public bool ManualLookupByArtistAndTitle(string artist, string title)
    {
      return true;
    }

    public bool AutoLookupByAmgId(string amgId)
    {
      // The id is appended to the path as given, with no URL encoding.
      string url = "http://www.allmusic.com/album/" + amgId;
      StreamReader reader = httpRequestHelper.GetPage(url);

      return true;
    }
  }
}
