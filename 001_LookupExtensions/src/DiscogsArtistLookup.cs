/*
 * Fills an ArtistInfo and pages of image records from Discogs JSON. AutoLookupArtistInfo stores
 * the request in fields inherited from ArtistLookup, then reads the artist info and then the
 * images. Both reads go through GetArtistPage, which resolves a missing id by a search and keeps
 * the found id in _discogsId, so a later page read in the same lookup skips the search. Failures
 * are logged, their message is kept in _lastLookupFailure, and they are reported as false or -1.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace LookupExtensions
{
    /// <summary>
    /// Artist info and images from Discogs: the artist is searched by name unless its Discogs id
    /// is known, then read from its artist page.
    /// </summary>
    [ComVisible(true)]
    [Guid("5F6C92D3-861A-472F-9BF3-FB56F60C9C11")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DiscogsArtistLookup : ArtistLookup, IDiscogsArtistLookup
    {
        /// <summary>
        /// The fields are reset before the helper check, so even a call that returns false at once
        /// leaves no failure text from an earlier lookup and an ArtistInfo holding only the given
        /// name and id. A maxImageCount of 0 skips images, readAlbumInfo false reads only images,
        /// and a failed info read skips the images.
        /// </summary>
        public bool AutoLookupArtistInfo(string artist, string discogsId, bool readAlbumInfo, int maxImageCount, string imagePath, bool quietLookup)
        {
            Log.Info($"DiscogsArtistLookup.AutoLookupArtistInfo(). Artist: {artist}, DiscogsId: {discogsId}, MaxImageCount: {maxImageCount}");

            _lastLookupFailure = string.Empty;
            _artist = artist;
            _discogsId = discogsId;
            _quietLookup = quietLookup;
            _imagePath = imagePath;
            _artistInfo = new ArtistInfo() { Artist = artist, DiscogsId = discogsId };

            if (_httpRequestHelper == null) return false;

            bool ret = true;
            if (readAlbumInfo)
            {
                ret = GetArtistInfo();
            }

            if (ret && maxImageCount != 0)
            {
                ret = GetArtistImages(maxImageCount);
            }
            return ret;
        }

        private bool GetArtistInfo()
        {
            try
            {
                JObject jObject = GetArtistPage();
                if (jObject == null) return false;

                // Values from the page replace the ones passed in, so a search-found id and the
                // name as Discogs spells it end up in the result; a missing key gives null through
                // the ?. chain.
                _artistInfo.DiscogsId = jObject["id"]?.Value<string>();
                _artistInfo.Artist = jObject["name"]?.Value<string>();
                _artistInfo.Biography = jObject["profile"]?.Value<string>();
                var urls = jObject["urls"]?.Select(url => url.Value<string>()).ToArray() ?? new string[0];
                // The first URL not on wikipedia.org becomes the homepage and the first one on it
                // the Wikipedia link; with no urls array both stay null.
                _artistInfo.Homepage = urls.FirstOrDefault(url => !url.Contains("wikipedia.org"));
                _artistInfo.WikipediaUrl = urls.FirstOrDefault(url => url.Contains("wikipedia.org"));

                // Only groups list members.
                var members = jObject["members"]?.Select(member => member["name"]?.Value<string>()).ToArray();
                // An empty members array still counts as a single artist but sets GroupMembers to
                // an empty string, while a missing array leaves GroupMembers untouched.
                _artistInfo.ArtistGroupType = members != null && members.Any() ? ArtistGroupType.Group : ArtistGroupType.Artist;
                if (members != null)
                    _artistInfo.GroupMembers = string.Join(", ", members);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in DiscogsArtistLookup.GetArtistInfo(). Exception: {ex}");
                _lastLookupFailure = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Discogs returns all images with the artist page; this gives the page'th slice of limit
        /// images. An image's Origin is the file name in its uri, which the ignore list holds.
        /// </summary>
        public override int GetArtistImagesList(int page, int limit, out List<ImageData> imageDataList, bool dontAddKnownPics, ref int total)
        {
            imageDataList = new List<ImageData>();
            try
            {
                Log.Info($"DiscogsArtistLookup.GetArtistImagesList(). Page: {page}, Limit: {limit}");
                JObject jObject = GetArtistPage();
                if (jObject == null) return -1;

                var images = jObject["images"]?.ToArray() ?? new JToken[0];
                // total counts every image on the page, not this slice. Example: 12 images with
                // limit 5 give images 6 to 10 for page 1 and return 5, and images 11 and 12 for
                // page 2 and return 2.
                total = images.Length;
                var pageImages = images.Skip(page * limit).Take(limit).ToArray();
                foreach (var img in pageImages)
                {
                    // resource_url, uri, width and height are read without null checks, so an
                    // image lacking one throws and the call returns -1 with the images added so
                    // far still in imageDataList. In a quiet lookup every image starts with Use
                    // set.
                    ImageData imageData = new ImageData(img["resource_url"].Value<string>(), "Discogs Image", Path.GetFileName(img["uri"].Value<string>()))
                    {
                        ReferenceThumbnail = img["uri150"]?.Value<string>(),
                        OrgWidth = img["width"].Value<int>(),
                        OrgHeight = img["height"].Value<int>(),
                        Use = _quietLookup
                    };
                    imageData.KnownPic = _ignoreList.Contains(imageData.Origin);
                    // A known picture is left out only when dontAddKnownPics is set, yet it still
                    // counts in the returned slice size, which can then exceed
                    // imageDataList.Count.
                    if (!imageData.KnownPic || !dontAddKnownPics)
                        imageDataList.Add(imageData);
                }
                return pageImages.Length;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in DiscogsArtistLookup.GetArtistImagesList(). Exception: {ex}");
                _lastLookupFailure = ex.Message;
            }
            return -1;
        }

        /// <summary>
        /// Reads the artist page, first searching the id when it is unknown ("" or "-"). Null when
        /// the search finds no artist.
        /// </summary>
        private JObject GetArtistPage()
        {
            if (string.IsNullOrEmpty(_discogsId) || _discogsId == "-")
            {
                var stringBuilder = new StringBuilder();
                HttpHelper.AddToQueryString(stringBuilder, "q", CyroTra.CleanUpNameForSearch(_artist));
                HttpHelper.AddToQueryString(stringBuilder, "type", "artist");
                HttpHelper.AddToQueryString(stringBuilder, "per_page", "5");
                JObject search = JObject.Parse(_httpRequestHelper.GetDiscogsPage($@"database/search{stringBuilder}&").ReadToEnd());

                // The first of up to five search results is taken as the artist, and its id is
                // stored so later calls in this lookup go straight to the artist page.
                _discogsId = search["results"]?.FirstOrDefault()?["id"]?.Value<string>();
                if (string.IsNullOrEmpty(_discogsId))
                {
                    _lastLookupFailure = "Artist not found: " + _artist;
                    return null;
                }
            }

            // Any exception from the read or from JObject.Parse is not caught here; it reaches the
            // catch of the calling method.
            return JObject.Parse(_httpRequestHelper.GetDiscogsPage($@"artists/{_discogsId}?").ReadToEnd());
        }
    }
}
