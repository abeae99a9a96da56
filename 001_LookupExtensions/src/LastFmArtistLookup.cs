/*
 * Runs two Last.fm queries and reads their XML replies. LookupSimilarArtists sends one
 * artist.getsimilar request for each ';'-separated input artist, merges the returned names in
 * sorted order without duplicates, and exposes them as one ';'-joined string through
 * SimilarArtists. AutoLookupArtistInfo seeds the inherited _artistInfo with its input;
 * GetArtistInfo builds an artist.getinfo request from it, then replaces it with the name,
 * MusicBrainz id and biography from the reply. Both read an "lfm" error status, store its text in
 * _lastLookupFailure and map its code to a result value in the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace LookupExtensions
{
    [ComVisible(true)]
    [Guid("3D1BFDE4-EDD6-4C2E-9ED3-0F65E0E07B0A")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LastFmArtistLookup : ArtistLookup, ILastFmArtistLookup
    {

        /// <summary>
        /// Holds the merged result of the last LookupSimilarArtists call; it is replaced at the
        /// start of each call and filled only on success.
        /// </summary>
        private StringBuilder similarArtists = new StringBuilder();

        public string SimilarArtists => similarArtists.ToString();


        public LastFmArtistLookupResult LookupSimilarArtists(string orgArtists, int maxSimilarPerArtist)
        {            
            _lastLookupFailure = string.Empty;
            // Cleared before the helper check, so an earlier result never survives a failed call.
            similarArtists = new StringBuilder();

            // Keyed by the name itself, so the joined output comes out sorted by key and each name
            // appears once.
            var allArtists = new SortedList<string, string>();

            if (_httpRequestHelper == null) return LastFmArtistLookupResult.Error;

            try
            {
                // Each segment, empty ones included, makes its own request; "A;B" gives two
                // requests.
                var artists = orgArtists.Split(';');

                Log.Info($"LastFmArtistLookup.LookupSimilarArtists(). Artist Count: {artists.Length}, Max Similar Per Page {maxSimilarPerArtist}");
                foreach (var artist in artists)
                {                    
                    var stringBuilder = new StringBuilder();
                    HttpHelper.AddToQueryString(stringBuilder, "method", "artist.getsimilar");
                    HttpHelper.AddToQueryString(stringBuilder, "artist", artist);
                    HttpHelper.AddToQueryString(stringBuilder, "limit", maxSimilarPerArtist.ToString());

                    var query = stringBuilder.ToString();

                    var stream = _httpRequestHelper.GetLastFmPage($@"{query}&");

                    XmlDocument doc = new XmlDocument();
                    doc.Load(stream);

                    int statusCode = 0;

                    // A root element other than "lfm" leaves the status at 0, and the reply is
                    // then parsed as a success.
                    if (doc.DocumentElement.Name == "lfm")
                    {
                        if (doc.DocumentElement.Attributes["status"].Value != "ok")
                        {
                            // The error element is the root's first child; a missing code
                            // attribute or a non-numeric code throws and ends in Error.
                            var code = doc.DocumentElement.FirstChild.Attributes["code"].Value;
                            _lastLookupFailure = doc.DocumentElement.FirstChild.InnerText;

                            statusCode = int.Parse(code);
                        }
                    }

                    if (statusCode != 0)
                    {                      
                        // Code 6 maps to ArtistNotFound, codes 11, 16 and 29 map to
                        // TemporarilyNotAvailable, and any other code maps to Error.
                        switch (statusCode)
                        {
                            case 6:
                                // Returning here drops the names gathered from earlier artists,
                                // and SimilarArtists stays empty because the join below never
                                // runs.
                                return LastFmArtistLookupResult.ArtistNotFound;
                            case 11:
                            case 29:
                            case 16:
                                return LastFmArtistLookupResult.TemporarilyNotAvailable;
                            default:
                                return LastFmArtistLookupResult.Error;
                        }
                    }

                    // Takes every "artist" element anywhere in the reply. Each one contributes the
                    // text of its last "name" child, and one without a name is skipped.
                    var similarNodes = doc.GetElementsByTagName("artist");

                    foreach (XmlNode similarNode in similarNodes)
                    {
                        var name = string.Empty;
                        foreach (XmlNode child in similarNode.ChildNodes)
                        {
                            if (child.Name == "name") name = child.InnerText;
                        }
                        if (name != string.Empty && !allArtists.ContainsValue(name))
                        {
                            allArtists.Add(name, name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in LastFmArtistLookup.LookupSimilarArtists(). Exception: {ex}");
                return LastFmArtistLookupResult.Error;
            }

            // Joins the names in sorted order, so Blur and Oasis give "Blur;Oasis".
            foreach (var similarArtist in allArtists.Values)
            {
                if (similarArtists.Length != 0) similarArtists.Append(';');
                similarArtists.Append(similarArtist);
            }

            return LastFmArtistLookupResult.Success;
        }


        public LastFmArtistLookupResult AutoLookupArtistInfo(string artist, string musicBrainzId)
        {
            Log.Info("LastFmArtistLookupResult.AutoLookupArtistInfo(). Artist: " + artist + ", MusicBrainzId: " + musicBrainzId);

            _lastLookupFailure = string.Empty;
            // Resets the inherited lookup state before the helper check, so even an Error return
            // leaves it cleared.
            _quietLookup = true;
            _imagePath = null;

            // GetArtistInfo reads the artist name and id from this object to build its query.
            _artistInfo = new ArtistInfo()
            {
                Artist = artist,
                MusicBrainzId = musicBrainzId
            };

            if (_httpRequestHelper == null) return LastFmArtistLookupResult.Error;

            return GetArtistInfo();
        }


        private LastFmArtistLookupResult GetArtistInfo()
        {
            try
            {
                var stringBuilder = new StringBuilder();

                HttpHelper.AddToQueryString(stringBuilder, "method", "artist.getinfo");

                // An empty id or "-" means unknown, so the cleaned name is sent instead of the
                // mbid.
                if (string.IsNullOrEmpty(_artistInfo.MusicBrainzId) || _artistInfo.MusicBrainzId == "-")
                    HttpHelper.AddToQueryString(stringBuilder, "artist", CyroTra.CleanUpNameForSearch(_artistInfo.Artist));
                else
                    HttpHelper.AddToQueryString(stringBuilder, "mbid", _artistInfo.MusicBrainzId);

                var query = stringBuilder.ToString();

                var stream = _httpRequestHelper.GetLastFmPage($@"{query}&");

                XmlDocument doc = new XmlDocument();
                doc.Load(stream);

                // Replaced before parsing, so after any later failure _artistInfo holds none of
                // the caller's values; fields absent from the reply keep their defaults.
                _artistInfo = new ArtistInfo();
                var statusCode = 0;

                if (doc.DocumentElement.Name == "lfm")
                {
                    if (doc.DocumentElement.Attributes["status"].Value != "ok")
                    {
                        var code = doc.DocumentElement.FirstChild.Attributes["code"].Value;

                        _lastLookupFailure = doc.DocumentElement.FirstChild.InnerText;

                        statusCode = int.Parse(code);
                    }
                }

                if (statusCode != 0)
                {
                    // Uses the same code mapping as LookupSimilarArtists.
                    switch (statusCode)
                    {
                        case 6:
                            return LastFmArtistLookupResult.ArtistNotFound;
                        case 11:
                        case 29:
                        case 16:
                            return LastFmArtistLookupResult.TemporarilyNotAvailable;
                        default:
                            return LastFmArtistLookupResult.Error;
                    }
                }

                var artistNodes = doc.GetElementsByTagName("artist");

                if (artistNodes != null && artistNodes.Count > 0)
                {
                    // Reads only the direct children of the first "artist" element in document
                    // order.
                    foreach (XmlNode node in artistNodes[0])
                    {
                        switch (node.Name)
                        {
                            case "name":
                                _artistInfo.Artist = node.InnerText;
                                break;
                            case "mbid":
                                _artistInfo.MusicBrainzId = node.InnerText;
                                break;
                            case "bio":
                                XmlNode summaryNode = node.SelectSingleNode("content");
                                if (summaryNode != null)
                                {
                                    // The biography is the bio content with tags stripped and
                                    // entities decoded, followed by a blank line and "(Updated:
                                    // ...)" holding today's short date.
                                    _artistInfo.Biography = string.Format("{0}\r\n\r\n(Updated: {1})", HttpHelper.StripTagsAndDecode(summaryNode.InnerText), DateTime.Now.ToShortDateString());
                                }

                                break;
                        }
                    }
                }

                return LastFmArtistLookupResult.Success;
            }
            catch (Exception ex)
            {
                Log.Error($"Exception in LastFmArtistLookup.GetArtistInfo(). Exception: {ex}");

                // The exception message becomes the failure text, and Error is returned below.
                _lastLookupFailure = ex.Message;
            }

            return LastFmArtistLookupResult.Error;
        }


        /// <summary>
        /// Always returns -1 with an empty list and leaves total unchanged.
        /// </summary>
        public override int GetArtistImagesList(int page, int limit, out List<ImageData> imageDataList, bool dontAddKnownPics, ref int total)
        {
            imageDataList = new List<ImageData>();
            return -1;
        }

    }
}
