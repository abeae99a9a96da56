/*
 * Looks up artist metadata and artist images through the EchoNest artist API, returning the
 * results through state inherited from ArtistLookup. Init stores the API key and builds the HTTP
 * helper. AutoLookupArtistInfo records the artist, MusicBrainz id, image path and quiet flag in
 * shared fields, then requests the profile page and, if that succeeds or is skipped, the images.
 * Every EchoNest request overwrites the request-limit counters from the response. Each request
 * step returns false, null or -1 on failure and stores a reason in _lastLookupFailure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  [ClassInterface(ClassInterfaceType.None), Guid("C5508B15-B9DD-4AE2-9031-D1C4484E7376")]
  public class EchoNestArtistLookup : ArtistLookup, IEchoNestArtistLookup
  {
    #region variables

    /// <summary>
    /// Both counters are filled through out parameters on every GetEchoNestPage call, so they
    /// describe the quota as of the last request.
    /// </summary>
    int requestLimit = 0;
    int requestLimitRemaining = 0;
    string apiKey = null;
    string sizeName = null;

    #endregion

    #region properties

    public int RequestLimit
    {
      get { return requestLimit; }
      set { requestLimit = value; }
    }
    public int RequestLimitRemaining
    {
      get { return requestLimitRemaining; }
      set { requestLimitRemaining = value; }
    }

    #endregion

    public void Init(string host, int port, string username, string password, string apiKey)
    {
      try
      {
        // The key is stored before the helper is built, so it is kept even when helper
        // construction throws.
        this.apiKey = apiKey;
        // A failure here is only logged, leaving _httpRequestHelper null, which makes
        // AutoLookupArtistInfo return false.
        _httpRequestHelper = new HttpRequestHelper(host, port, username, password);
      }
      catch (Exception ex)
      {
        Logger.Log.ErrorFormat("Exception in EchoNestArtistLookup.Init(). Exception: {0}", ex);
      }
    }

    /// <summary>
    /// The inputs are stored in fields because GetArtistInfo, GetEchoNestPage and
    /// GetArtistImagesList read them instead of taking parameters. A new ArtistInfo is created
    /// before the helper check, so a call that fails early still leaves no earlier artist's data
    /// behind.
    /// </summary>
    public bool AutoLookupArtistInfo(string artist, string musicBrainzId, bool readArtistInfo, int maxImageCount, string imagePath, bool quietLookup)
    {
      _lastLookupFailure = string.Empty;
      _artist = artist;
      _musicBrainzId = musicBrainzId;
      _quietLookup = quietLookup;
      _imagePath = imagePath;
      this.sizeName = "original";

      _artistInfo = new ArtistInfo();
      if (_httpRequestHelper == null)
        return false;

      // get all info from the artist page
      bool ret = true;
      // When readArtistInfo is false, the profile request is skipped and ret stays true, so the
      // image step can still run.
      if (readArtistInfo)
      {
        ret = GetArtistInfo();
      }

      // get images
      if (ret && maxImageCount != 0)
      {
        // This runs only when the profile step succeeded or was skipped. Any nonzero
        // maxImageCount, including a negative one, reaches it.
        ret = GetArtistImages(maxImageCount);
      }
      return ret;
    }

    private bool GetArtistInfo()
    {
      /* URL: http://developer.echonest.com/api/v4/artist/profile
      (i.e. http://developer.echonest.com/api/v4/artist/profile?api_key=whatever&name=autechre&format=xml&bucket=terms&bucket=artist_location&bucket=urls&bucket=years_active&bucket=biographies&bucket=id:musicbrainz)
      Parameters:
        api_key: YOUR_API_KEY (valid key is required)
        id: musicbrainz:artist:YyY (can also use 'name' instead of 'id' if MBID is unknown)
        format: XML
        bucket: terms, artist_location, urls, years_active, biographies, id:musicbrainz
      */

      try
      {
        Logger.Log.Info("EchoNestArtistLookup.GetArtistInfo()");
        StringBuilder url = new StringBuilder();
        // A MusicBrainz id accepted by IsValidMusicBrainzId takes priority, and the artist name is
        // used only otherwise. The six bucket entries share one key, so each one asks for a
        // separate profile section.
        if (IsValidMusicBrainzId(_musicBrainzId))
          HttpHelper.AddToQueryString(url, "id", "musicbrainz:artist:" + _musicBrainzId);
        else
          HttpHelper.AddToQueryString(url, "name", _artist);
        HttpHelper.AddToQueryString(url, "bucket", "terms");
        HttpHelper.AddToQueryString(url, "bucket", "artist_location");
        HttpHelper.AddToQueryString(url, "bucket", "urls");
        HttpHelper.AddToQueryString(url, "bucket", "years_active");
        HttpHelper.AddToQueryString(url, "bucket", "biographies");
        HttpHelper.AddToQueryString(url, "bucket", "id:musicbrainz");
        string urlQuery = url.ToString();

        StreamReader reader = _httpRequestHelper.GetEchoNestPage(apiKey, "artist", "profile", urlQuery, out requestLimit, out requestLimitRemaining);

        XmlDocument doc = new XmlDocument();
        doc.Load(reader);
        // Resets the result again, so fields filled below come only from this response.
        _artistInfo = new ArtistInfo();

        // check for error status
        XmlNodeList statusNodes = doc.GetElementsByTagName("status");
        if (statusNodes != null)
        {
          // Only the first status element's children are examined. A message that is not
          // "success", compared case-insensitively, aborts with false and records the service's
          // text.
          foreach (XmlNode node in statusNodes[0]) // status node
          {
            switch (node.Name)
            {
              case "message":
                if (node.InnerText.ToLower() != "success")
                {
                  Logger.Log.ErrorFormat("Error in EchoNestArtistLookup.GetArtistInfo(). Return message is '{0}'", node.InnerText);
                  _lastLookupFailure = string.Format("GetArtistInfo returns: {0}", node.InnerText);
                  return false;
                }
                break;
            }
          }
        }

        XmlNodeList artistNodes = doc.GetElementsByTagName("artist");
        // Only the first artist element is read. If there is none, the method falls through to
        // return false with _lastLookupFailure still empty.
        if (artistNodes != null && artistNodes.Count > 0)
        {
          // collect all results
          foreach (XmlNode node in artistNodes[0].ChildNodes) // artist node
          {
            switch (node.Name)
            {
              case "name":
                _artistInfo.Artist = node.InnerText;
                break;

              case "foreign_ids":
                // Reads a foreign_id element nested inside a foreign_id child. The MusicBrainz
                // prefix is stripped, so "musicbrainz:artist:abc" becomes "abc". Ids with other
                // prefixes are ignored.
                XmlNode foreignIdNode = node.SelectSingleNode("foreign_id/foreign_id");
                if (foreignIdNode != null)
                {
                  if (foreignIdNode.InnerText.StartsWith("musicbrainz:artist:"))
                    _artistInfo.MusicBrainzId = foreignIdNode.InnerText.Substring("musicbrainz:artist:".Length);
                }
                break;

              case "urls":
                // The selected urls element sits inside the urls element matched by this case.
                // Child elements with names not listed below are skipped.
                XmlNode urlsNode = node.SelectSingleNode("urls");
                if (urlsNode != null)
                {
                  foreach (XmlNode nd in urlsNode.ChildNodes)
                  {
                    switch (nd.Name)
                    {
                      case "official_url":
                        _artistInfo.Homepage = nd.InnerText;
                        break;
                      case "lastfm_url":
                        _artistInfo.LastFmUrl = nd.InnerText;
                        break;
                      case "myspace_url":
                        _artistInfo.MyspaceUrl = nd.InnerText;
                        break;
                      case "wikipedia_url":
                        _artistInfo.WikipediaUrl = nd.InnerText;
                        break;
                    }
                  }
                }
                break;

              case "terms":
                //it is possible that terms and genre is already set through bio (wiki infobox) or through user edit
                if (String.IsNullOrEmpty(_artistInfo.Genre))
                {
                  // Only the first name element under terms is used as the genre.
                  XmlNode genreNode = node.SelectSingleNode("name");
                  if (genreNode != null)
                    _artistInfo.Genre = CyroTra.UppercaseFirst(genreNode.InnerText);
                }
                break;

              case "biographies":
                // Each biography whose site is wikipedia overwrites the previous one, so the last
                // matching entry wins. Biographies from other sites are ignored.
                foreach (XmlNode nd in node.ChildNodes)
                {
                  XmlNode siteNode = nd.SelectSingleNode("site");
                  if (siteNode != null && siteNode.InnerText.ToLower() == "wikipedia")
                  {
                    XmlNode txtNode = nd.SelectSingleNode("text");
                    if (txtNode != null)
                      _artistInfo.Biography = txtNode.InnerText;
                  }
                }
                break;

              case "artist_location":
                XmlNode countryNode = node.SelectSingleNode("country");
                if (countryNode != null)
                  _artistInfo.Country = countryNode.InnerText;
                break;

              case "years_active":
                // The start and end values are stored as raw text, and either may be missing
                // independently.
                XmlNode fromNode = node.SelectSingleNode("start");
                if (fromNode != null)
                  _artistInfo.Formed = fromNode.InnerText;
                XmlNode toNode = node.SelectSingleNode("end");
                if (toNode != null)
                  _artistInfo.Disbanded = toNode.InnerText;
                break;
            }
          }

          // now we are done.
          return true;
        }
      }
      catch (Exception ex)
      {
        // Network and XML errors both end here. Their message becomes the failure reason, and the
        // method returns false.
        Logger.Log.ErrorFormat("Exception in EchoNestArtistLookup.GetArtistInfo(). Exception: {0}", ex);
        _lastLookupFailure = ex.Message;
      }
      return false;
    }

    /// <summary>
    /// Returns the artist images list.
    /// </summary>
    /// <returns>the number of images found on the page, -1 on error</returns>
    public override int GetArtistImagesList(int page, int limit, out List<ImageData> imageDataList, bool dontAddKnownPics, ref int total)
    {
      // The list is created before anything can throw, so callers always receive a non-null list,
      // even on -1.
      imageDataList = new List<ImageData>();

      // Requests are capped at 100 images per page; a limit of 250 becomes 100.
      if (limit > 100)
        limit = 100;
      try
      {
        Logger.Log.InfoFormat("EchoNestArtistLookup.GetArtistImagesList(). Page: {0}, Limit: {1}", page, limit);
        XmlDocument doc = null;

        // The MusicBrainz id is tried first. The name query runs when the id is invalid or the id
        // query returned a non-success status. Because GetEchoNestPage clears _lastLookupFailure,
        // a failed name query replaces the id query's reason.
        if (IsValidMusicBrainzId(_musicBrainzId))
          doc = GetEchoNestPage(page, limit, true);
        if (doc == null)
          doc = GetEchoNestPage(page, limit, false);

        if (doc != null)
        {
          XmlNodeList totalNodes = doc.GetElementsByTagName("total");
          if (totalNodes != null && totalNodes.Count > 0)
          {
            // total is updated only if a total element exists. If its text is not numeric,
            // TryParse sets total to 0.
            Int32.TryParse(totalNodes[0].InnerText, out total);
          }

          // collect all results
          XmlNodeList nodes = doc.GetElementsByTagName("image");
          foreach (XmlNode node in nodes)
          {
            string thumbUrl = string.Empty;
            string orgUrl = string.Empty;
            string origin = string.Empty;
            int origWidth = 0;
            int origHeight = 0;

            XmlNode imageNode = node.SelectSingleNode("url");
            if (imageNode != null)
            {
              orgUrl = imageNode.InnerText;
              // EchoNest supplies a single URL, so the thumbnail and the original are the same
              // image.
              thumbUrl = orgUrl;
            }

            imageNode = node.SelectSingleNode("width");
            if (imageNode != null)
              Int32.TryParse(imageNode.InnerText, out origWidth);

            imageNode = node.SelectSingleNode("height");
            if (imageNode != null)
              Int32.TryParse(imageNode.InnerText, out origHeight);

            //ignore the lastfm fallback image
            if (!orgUrl.Contains("last.fm"))
            {
              ImageData imageData = new ImageData(orgUrl, origin, thumbUrl);
              imageData.OrgWidth = origWidth;
              imageData.OrgHeight = origHeight;

              imageData.Use = _quietLookup;
              // Known images are flagged by their URL in the ignore list. They are kept unless
              // dontAddKnownPics is true.
              imageData.KnownPic = _ignoreList.Contains(thumbUrl);
              if (!imageData.KnownPic || !dontAddKnownPics)
                imageDataList.Add(imageData);
            }
          }
          // Counts every image element, including skipped last.fm images and filtered known
          // images, so it can exceed imageDataList.Count.
          return nodes.Count;
        }
      }
      catch (Exception ex)
      {
        Logger.Log.ErrorFormat("Exception in EchoNestArtistLookup.GetArtistImagesList(). Exception: {0}", ex);
        _lastLookupFailure = ex.Message;
      }
      // Reached on an exception, or when both page requests returned null.
      return -1;
    }

    /// <summary>
    /// Fetches one page of the artist's images and returns null when the status message is not
    /// success. Exceptions are not caught here and propagate to GetArtistImagesList.
    /// </summary>
    private XmlDocument GetEchoNestPage(int page, int limit, bool useBrainzId)
    {
      _lastLookupFailure = string.Empty;
      StringBuilder url = new StringBuilder();
      if (useBrainzId)
        HttpHelper.AddToQueryString(url, "id", "musicbrainz:artist:" + _musicBrainzId);
      else
        HttpHelper.AddToQueryString(url, "name", _artist);
      HttpHelper.AddToQueryString(url, "results", limit.ToString());
      // Pages are zero-based. With page 2 and limit 20, the query asks for 20 results starting at
      // offset 40.
      HttpHelper.AddToQueryString(url, "start", (limit * page).ToString());

      string theUrl = url.ToString();

      StreamReader reader = _httpRequestHelper.GetEchoNestPage(apiKey, "artist", "images", theUrl, out requestLimit, out requestLimitRemaining);

      XmlDocument doc = new XmlDocument();
      doc.Load(reader);

      // check for error status
      XmlNodeList statusNodes = doc.GetElementsByTagName("status");
      if (statusNodes != null)
      {
        foreach (XmlNode node in statusNodes[0]) // status node
        {
          switch (node.Name)
          {
            case "message":
              if (node.InnerText.ToLower() != "success")
              {
                Logger.Log.ErrorFormat("Error in EchoNestArtistLookup.GetArtistInfo(). Return message is '{0}'", node.InnerText);
                _lastLookupFailure = string.Format("GetArtistImages returns: {0}", node.InnerText);
                // Null tells the caller to retry by name, or to report the failure stored in
                // _lastLookupFailure.
                return null;
              }
              break;
          }
        }
      }
      return doc;
    }
  }
}
