/*
 * Fills an album record from the Discogs API in up to two requests. When no Discogs id is given,
 * it runs a database search on artist and title and keeps the first result's id. It then fetches
 * that master release and copies its id, first artist, title, first genre, year, images and track
 * list into the inherited _albumInfo. AutoLookupAlbumInfo runs the two steps in that order,
 * because the second request is built from the id the first one leaves in _albumInfo. Errors
 * inside either step are logged and swallowed, so the caller gets true even when nothing was
 * found; false comes only without an HTTP helper or on an exception outside those steps.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace LookupExtensions
{
    [ComVisible(true)]
    [Guid("9B6F7C18-EA46-4C1D-8CF2-D581DD9D58C2")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DiscogsLookup : AlbumLookup, IDiscogsLookup
    {

        public bool AutoLookupAlbumInfo(string artist, string title, string discogsId, int imageCount)
        {
            if (_httpRequestHelper == null) return false;

            Log.Info($"DiscogsLookup.AutoLookupAlbumInfo(). Artist: {artist}, Title: {title}, DiscogsId: {discogsId}, ImageCount: {imageCount}");

            try
            {
                _albumInfo = new AlbumInfo()
                {
                    ArtistName = artist,
                    Title = title,
                    DiscogsId = discogsId
                };

                // An empty id or the placeholder "-" both mean unknown and start the search; any
                // other value is used as is and the search is skipped.
                if (string.IsNullOrEmpty(discogsId) || discogsId == "-")
                {
                    SearchAlbumInfo();
                }

                // A search with no results or an exception leaves the id as it was; a first result
                // without an "id" sets it to null, and then the release request is skipped.
                if (!string.IsNullOrEmpty(_albumInfo.DiscogsId))
                {
                    LookupAlbumInfo(imageCount);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void SearchAlbumInfo()
        {
            try
            {
                var s = GetDiscogsSearchPage();

                JObject jObject = JObject.Parse(s);

                // A response with no "results" array makes Select throw, and the catch below logs
                // it.
                var tokens = jObject["results"].Select(rs => rs).ToArray();

                if (tokens.Any())
                {
                    // Up to five matches are requested, but only the first one is used.
                    var token = tokens.FirstOrDefault();
                    _albumInfo.DiscogsId = token?["id"]?.Value<string>();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"DiscogsLookup.SearchAlbumInfo(). Exception: {ex}");
            }
        }

        private void LookupAlbumInfo(int imageCount)
        {
            try
            {                
                var s = GetDiscogsAlbumPage();

                JObject jObject = JObject.Parse(s);

                // Every field is overwritten from the response, including the id and the names the
                // caller gave; a field missing from the response becomes null.
                _albumInfo.DiscogsId = jObject["id"]?.Value<string>();
                _albumInfo.ArtistName = jObject["artists"]?.FirstOrDefault()?["name"]?.Value<string>();
                _albumInfo.Title = jObject["title"]?.Value<string>();
                _albumInfo.Genre = jObject["genres"]?.FirstOrDefault()?.Value<string>();
                _albumInfo.ReleaseDate = jObject["year"]?.Value<string>();

                if (jObject["images"] != null)
                {
                    // Each image must carry resource_url, uri, width and height. If one image
                    // lacks any of them, the exception ends this method before any image or track
                    // is added, while the fields set above stay set.
                    var imgs = jObject["images"].Select(img => new
                    {
                        Url = img["resource_url"].Value<string>(), 
                        Name = Path.GetFileName(img["uri"].Value<string>()),
                        Width = img["width"].Value<int>(),
                        Height = img["height"].Value<int>()
                    }).ToArray();
                    // Takes the first imageCount images in response order; a count of zero or less
                    // adds none.
                    foreach (var img in imgs.Take(imageCount))
                    {
                        ImageData imageData = new ImageData(img.Url, "Discogs Image", img.Name) { OrgWidth = img.Width, OrgHeight = img.Height, Use = true };
                        _albumInfo.ImageDataList.Add(imageData);
                    }
                }

                if(jObject["tracklist"] != null)
                {
                    var tracklist = jObject["tracklist"].Select(track => new
                    {
                        Title = track["title"]?.Value<string>(),
                        Duration = track["duration"]?.Value<string>()

                    }).ToArray();

                    foreach(var track in tracklist)
                    {
                        int milliseconds = 0;
                        // A duration such as "3:45" becomes "0:3:45", read as hours, minutes and
                        // seconds, which gives 225000 ms. An empty or missing duration fails to
                        // parse and leaves 0.
                        if (TimeSpan.TryParse("0:" + track.Duration, out TimeSpan duration))
                        {
                            milliseconds = (int)duration.TotalMilliseconds;
                        }

                        _albumInfo.TrackInfoList.Add(new TrackInfo() { Title=track.Title,Duration=milliseconds});
                    }
                }
                
            }
            catch (Exception ex)
            {
                Log.Error($"DiscogsLookup.LookupAlbumInfo(). Exception: {ex}");
            }
        }

        private string GetDiscogsSearchPage()
        {
            var stringBuilder = new StringBuilder();
            // The search text is the cleaned artist and title joined by ", ", limited to master
            // releases and five results per page.
            HttpHelper.AddToQueryString(stringBuilder,"q",
                 CyroTra.CleanUpNameForSearch(_albumInfo.ArtistName) + ", " +
                CyroTra.CleanUpNameForSearch(_albumInfo.Title));
            HttpHelper.AddToQueryString(stringBuilder,"type", "master");
            HttpHelper.AddToQueryString(stringBuilder,"per_page", "5");
            var query = stringBuilder.ToString();
            var stream = _httpRequestHelper.GetDiscogsPage($@"database/search{query}&");

            return stream.ReadToEnd();
        }

        private string GetDiscogsAlbumPage()
        {
            // Uses whatever id _albumInfo holds at this point, either from the caller or from the
            // search.
            var stream = _httpRequestHelper.GetDiscogsPage($@"masters/{_albumInfo.DiscogsId}?");

            return stream.ReadToEnd();
        }    
    }
}
