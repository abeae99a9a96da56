/*
 * Looks up album data on MusicBrainz and the Cover Art Archive and fills the inherited _albumInfo
 * with a release id, front cover images and release details with tracks. AutoLookupAlbumInfo
 * replaces _albumInfo with the given artist, title and id. When the id is empty or "-", it first
 * searches for one, because the later lookups read their id from _albumInfo. The private helpers
 * build sub URLs with HttpHelper and read replies through the inherited _httpRequestHelper. Errors
 * inside the helpers are logged and turned into false, and AutoLookupAlbumInfo does not check that
 * result.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace LookupExtensions
{
  [ComVisible(true)]
  [Guid("5634565E-F0F7-45C1-B595-D58BEBEFEAEE")]
  [ClassInterface(ClassInterfaceType.None)]
  public class MusicBrainzLookup : AlbumLookup, IMusicBrainzLookup
  {
    #region IMusicBrainzLookup implementation

    /// <summary>
    /// Auto lookup album information 
    /// </summary>
    public bool AutoLookupAlbumInfo(string artist, string title, string musicBrainzId, int imageCount, bool infoAndTrackRequested)
    {
      // Without a request helper, false is returned before _albumInfo is replaced, so the previous
      // result stays in place.
      if (_httpRequestHelper == null)
        return false;

      Log.Info(string.Format("MusicBrainzLookup.AutoLookupAlbumInfo(). Artist: {0}, Title: {1}, MusicBrainzId: {2}, ImageCount: {3}, InfoAndTrackRequested: {4}", artist, title, musicBrainzId, imageCount, infoAndTrackRequested));
      try
      {
        // Store the info we already have in AlbumInfo 
        _albumInfo = new AlbumInfo
        {
          ArtistName = artist,
          Title = title,
          MusicBrainzId = musicBrainzId
        };

        // "-" is handled the same way as an empty id, both here and in the check before the
        // lookups.
        if (string.IsNullOrEmpty(musicBrainzId) || musicBrainzId == "-")
        {
          // Try to find a musicbrainz id by searching...
          SearchAlbumInfo();
        }

        // Now do the real lookups that we can only do if we have a musicbrainz id
        if (!string.IsNullOrEmpty(_albumInfo.MusicBrainzId) && _albumInfo.MusicBrainzId != "-")
        {
          // This is checked again after the search, because the search may have found no release
          // and left the id empty or "-".
          LookupAlbumInfo(imageCount, infoAndTrackRequested);
        }

        // True means only that no exception escaped; a failed search or lookup has already logged
        // its error and returned false, which is ignored here.
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Search the albuminfo on MusicBrainz. Be careful with this method because of the risk
    /// of selecting the wrong album. So only use this method if you are certain about it.
    /// The method expects the album title and artist to be present in the AlbumInfo.
    /// </summary>
    private bool SearchAlbumInfo()
    {
      try
      {
        string musicBrainzRequestData = GetMusicBrainzSearchPage();

        // If the reply has no "releases" array, Select is called on null and throws; the catch
        // logs that error and returns false.
        var json = JObject.Parse(musicBrainzRequestData);

        var releases = json["releases"].Select(rs => rs).ToArray();
        if (releases.Any())
        {
          // Takes the first of at most five results (limit=5), with no check that its title or
          // artist match.
          var rs = releases.First();
          _albumInfo.MusicBrainzId = rs["id"].Value<string>();
        }

        return true; // All done...
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("MusicBrainzLookup.SearchAlbumInfo(). Exception: {0}", ex));
      }
      return false;
    }

    /// <summary>
    /// LookupAlbumInfo looks up the release on MusicBrainz and returns false when an error occurs
    /// </summary>
    private bool LookupAlbumInfo(int imageCount, bool infoAndTrackRequested)
    {
      try
      {
        if (imageCount > 0)
        {
          string coverArtPage = GetCoverArtPage();
          // GetPage returns error bodies as text, so a reply that is an HTML page is skipped here
          // instead of being parsed. Other non-JSON text throws in Parse and is caught below.
          if (!coverArtPage.StartsWith("<!DOCTYPE")) // Here cat be redirect page...
          {
            var json = JObject.Parse(coverArtPage);

            if (json["images"] != null)
            {
              // Only images marked as front covers are kept, in the order the reply lists them, up
              // to imageCount.
              var imageUrls = json["images"].Where(img => img["front"].Value<bool>()).Select(img => img["image"].Value<string>()).Take(imageCount).ToArray();
              foreach (string image in imageUrls)
              {
                int iDot = image.LastIndexOf('.');
                // The thumbnail suffix goes before the last dot: ".../123.jpg" becomes
                // ".../123-500.jpg", which matches the 500 x 500 size recorded below. A URL with
                // no dot makes Insert throw, and the catch below then ends the whole lookup.
                string thumbUrl = image.Insert(iDot, "-500");

                var imageData = new ImageData(thumbUrl, "Cover Art Archive Image", Path.GetFileName(thumbUrl))
                {
                  OrgWidth = 500,
                  OrgHeight = 500,
                  Use = true
                };
                _albumInfo.ImageDataList.Add(imageData);
              }
            }
          }
        }

        if (infoAndTrackRequested)
        {
          string albumPage = GetMusicBrainzAlbumPage();
          var json = JObject.Parse(albumPage);

          // The release's own id and title overwrite the ones given. Any field absent from the
          // reply becomes null through the ?. chain rather than throwing.
          _albumInfo.MusicBrainzId = json["id"]?.Value<string>();
          _albumInfo.Title = json["title"]?.Value<string>();
          _albumInfo.ReleaseDate = json["release-events"]?.FirstOrDefault()?["date"]?.Value<string>();
          var label = json["label-info"]?.FirstOrDefault()?["label"];
          _albumInfo.Label = label?["name"]?.Value<string>();
          var artistCredit = json["artist-credit"]?.FirstOrDefault();
          var artist = artistCredit?["artist"];
          _albumInfo.ArtistName = artistCredit?["name"]?.Value<string>();
          _albumInfo.ArtistSortName = artist?["sort-name"]?.Value<string>();
          _albumInfo.ArtistMusicBrainzId = artist?["id"]?.Value<string>();

          // Children()["tracks"] collects the track arrays of every medium, and Children()
          // flattens them, so multi-disc releases give one list in medium order.
          var tracks = json["media"]?.Children()["tracks"]?.Children();
          if (tracks != null)
          {
            var trackData = tracks.Select(
                track => new
                {
                  Title = track["title"]?.Value<string>(),
                  Duration = track["length"]?.Value<string>(),
                }).ToArray();

            foreach (var item in trackData)
            {
              // A missing or non-integer length leaves a duration of 0.
              _ = int.TryParse(item.Duration, out int duration);

              _albumInfo.TrackInfoList.Add(new TrackInfo
              {
                Title = item.Title,
                Duration = duration
              });
            }
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("MusicBrainzLookup.LookupAlbumInfo(). Exception: {0}", ex));
      }
      return false;
    }

    private string GetMusicBrainzSearchPage()
    {
      var subUrl = new StringBuilder();
      // Title "Unearthed" and artist "E.S. Posthumus" give the query "\"Unearthed\" AND artist:E S
      // Posthumus" before URL encoding.
      HttpHelper.AddToQueryString(subUrl, "query", "\"" + CyroTra.CleanUpNameForSearch(_albumInfo.Title) + "\" AND artist:" + CyroTra.CleanUpNameForSearch(_albumInfo.ArtistName));
      HttpHelper.AddToQueryString(subUrl, "limit", "5");
      HttpHelper.AddToQueryString(subUrl, "offset", "0");
      // The trailing "&" lets GetMusicBrainzPage append "fmt=json" straight after "offset=0&".
      var sr = _httpRequestHelper.GetMusicBrainzPage($"release{subUrl}&");
      return sr.ReadToEnd();
    }

    private string GetMusicBrainzAlbumPage()
    {
      var subUrl = new StringBuilder();
      HttpHelper.AddToQueryString(subUrl, "inc", "artist-credits+labels+recordings");
      // This gives "release/<id>?inc=...&", requesting the artist, label and recording data that
      // LookupAlbumInfo reads.
      var sr = _httpRequestHelper.GetMusicBrainzPage($"release/{_albumInfo.MusicBrainzId}{subUrl}&");
      return sr.ReadToEnd();
    }

    private string GetCoverArtPage()
    {
      // Unlike the MusicBrainz requests, this path has no throttling.
      var sr = _httpRequestHelper.GetCoverArtArchivePage(_albumInfo.MusicBrainzId ?? "");
      return sr.ReadToEnd();
    }
    #endregion
  }
}
