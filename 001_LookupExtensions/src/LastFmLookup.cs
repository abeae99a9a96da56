/*
 * Fills an album record from one Last.fm album.getinfo request, sent by MusicBrainz id when one is
 * given or else by cleaned artist and album name. The first "album" element of the XML reply is
 * walked child by child into a fresh _albumInfo: title, artist, id, release date and mega-sized
 * images. The track list goes through ReadTracksNode, and the tags go through ReadTagsNode, which
 * splits them into moods, a period, a main genre and a tag list. The caller's accepted moods are
 * stored before the request because ReadTagsNode reads them. The result is true only when an album
 * element was found; a missing helper, a reply with no album or any exception gives false.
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
    [Guid("11B51959-8BF2-435d-AC1F-7D717D3487B1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LastFmLookup : AlbumLookup, ILastFmLookup
    {
        /// <summary>
        /// Lower-cased, trimmed mood names for the current call, compared against lower-cased tag
        /// names.
        /// </summary>
        private string[] _acceptedMoods = null;

        public bool AutoLookupAlbumInfo(string artist, string title, string musicBrainzId, string moods)
        {
            // Null or empty input yields a one-item list holding the empty string; "Happy, Sad"
            // yields "happy" and "sad".
            _acceptedMoods = (moods ?? "").Split(',').Select(q => q.Trim().ToLower()).ToArray();

            if (_httpRequestHelper == null) return false;

            Log.Info("LastFmLookup.AutoLookupAlbumInfo(). Artist: " + artist + ", Title: " + title + ", MusicBrainzId: " + musicBrainzId);

            try
            {
                var stringBuilder = new StringBuilder();

                HttpHelper.AddToQueryString(stringBuilder, "method", "album.getinfo");

                // An empty id or "-" means unknown, so the artist and album names are sent
                // instead.
                if (string.IsNullOrEmpty(musicBrainzId) || musicBrainzId == "-")
                {
                    HttpHelper.AddToQueryString(stringBuilder, "artist", CyroTra.CleanUpNameForSearch(artist));
                    HttpHelper.AddToQueryString(stringBuilder, "album", CyroTra.CleanUpNameForSearch(title));
                }
                else
                {
                    HttpHelper.AddToQueryString(stringBuilder, "mbid", musicBrainzId);
                }

                var query = stringBuilder.ToString();

                var stream = _httpRequestHelper.GetLastFmPage($@"{query}&");

                XmlDocument doc = new XmlDocument();
                doc.Load(stream);

                // Created after the reply is loaded, so the caller's artist and title are not
                // carried over, and fields absent from the reply stay at their defaults.
                _albumInfo = new AlbumInfo();

                var albumNodes = doc.GetElementsByTagName("album");

                if (albumNodes != null && albumNodes.Count > 0)
                {
                    // Reads only the direct children of the first "album" element, in document
                    // order; ReadTagsNode below depends on that order.
                    foreach (XmlNode node in albumNodes[0])
                    {
                        switch (node.Name)
                        {
                            case "name":
                                _albumInfo.Title = node.InnerText;
                                break;
                            case "artist":
                                _albumInfo.ArtistName = node.InnerText;
                                break;
                            case "mbid":
                                _albumInfo.MusicBrainzId = node.InnerText;
                                break;
                            case "releasedate":
                                // Keeps the text before the first comma, so "6 Apr 1999, 00:00"
                                // gives "6 Apr 1999".
                                var items = node.InnerText.Split(',');
                                if (items != null && items.Length > 0) _albumInfo.ReleaseDate = items[0].Trim();
                                break;
                            case "image":
                                // Only the "mega" size with a non-empty URL is kept; an image
                                // element without a size attribute throws, and the whole lookup
                                // then returns false.
                                if (node.Attributes["size"].Value == "mega")
                                {
                                    if (node.InnerText != string.Empty)
                                    {
                                        ImageData imageData = new ImageData(node.InnerText, string.Empty, string.Empty);
                                        _albumInfo.AddImageData(imageData);
                                    }
                                }
                                break;
                            case "tracks":
                                ReadTracksNode(node);
                                break;
                            case "tags":
                                ReadTagsNode(node);
                                break;
                            case "wiki":
                                // The wiki summary becomes the comment, with tags stripped and
                                // entities decoded.
                                XmlNode summaryNode = node.SelectSingleNode("summary");
                                if (summaryNode != null)
                                {
                                    _albumInfo.Comment = HttpHelper.StripTagsAndDecode(summaryNode.InnerText);
                                }
                                break;
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Every child of "tracks" becomes one TrackInfo in reply order, and it is added even when
        /// it has no name, duration or artist.
        /// </summary>
        private void ReadTracksNode(XmlNode node)
        {
            if (node.ChildNodes != null)
            {                
                foreach (XmlNode child in node.ChildNodes)
                {
                    TrackInfo trackInfo = new TrackInfo();

                    foreach (XmlNode childNode in child.ChildNodes)
                    {
                        switch (childNode.Name)
                        {
                            case "name":
                                trackInfo.Title = childNode.InnerText;
                                break;
                            case "duration":
                                // Last.fm gives seconds; TrackInfo holds milliseconds, as the other lookups give them.
                                if (int.TryParse(childNode.InnerText, out int duration))
                                {
                                    // 245 seconds become 245000; a value that is not an integer
                                    // leaves Duration at its default.
                                    trackInfo.Duration = duration * 1000;
                                }
                                break;
                            case "artist":
                                // The track artist is the text of the nested "name" element, not
                                // the text of the artist element itself.
                                XmlNode nameNode = childNode.SelectSingleNode("name");
                                if (nameNode != null)
                                {
                                    trackInfo.Artist = nameNode.InnerText;
                                }
                                break;
                        }
                    }

                    _albumInfo.AddTrackInfo(trackInfo);
                }
            }
        }

        /// <summary>
        /// True when the tag has at least two characters, ends in "s" and has a digit just before
        /// it: "80s" and "1990s" qualify, while "s" and "rocks" do not.
        /// </summary>
        private static bool IsPeriod(string tag)
        {
            int len = tag.Length;
            if (len >= 2 && tag[len - 1] == 's')
            {
                return Char.IsDigit(tag[len-2]);
            }
            return false;
        }

        /// <summary>
        /// parse node and transform it to list of unique tags
        /// FIll in moods
        /// </summary>
        /// <param name="node"></param>
        private void ReadTagsNode(XmlNode node)
        {
            List<string> acceptedTags = new List<string>();
            List<string> acceptedMoods = new List<string>();
            
            if (node.ChildNodes != null)
            {

                // Each child of "tags" is one tag, and only its "name" is used. The artist-name
                // check below sees ArtistName only if the "artist" element came before "tags" in
                // the album. Genre and Period each keep the first value set.
                foreach (XmlNode child in node.ChildNodes)
                {
                    foreach (XmlNode childNode in child.ChildNodes)
                    {
                        string tag;
                        switch (childNode.Name)
                        {
                            case "name":
                                tag = childNode.InnerText.ToLower();

                                if (_acceptedMoods.Contains(tag))
                                {
                                    acceptedMoods.Add(tag);
                                    // Inside the switch, continue moves on to the next child node,
                                    // so a mood never becomes the genre or a tag.
                                    continue;
                                }

                                // change last.fm tags => period
                                // 2015 => period 20-10's
                                // 1999 => period 90's
                                if (IsPeriod(tag))
                                {
                                    // tag ends with an s already
                                    if (string.IsNullOrEmpty(_albumInfo.Period)) _albumInfo.Period = tag.Substring(0, tag.Length - 1) + "'s";
                                    // A decade tag keeps its digits and gains an apostrophe: "80s"
                                    // gives "80's" and "1990s" gives "1990's"; only the first
                                    // period found is kept.
                                    continue;
                                }
                                else
                                {
                                    if (int.TryParse(tag, out int year))
                                    {
                                        if (string.IsNullOrEmpty(_albumInfo.Period))
                                        {
                                            // use the decade of the year, but use an extra digit if really in 2000's
                                            int decade = (year / 10) * 10 % 100;
                                            // For example, 1999 gives 1990 % 100 = 90 and "90's";
                                            // 2015 gives 10 and "20-10's"; 2003 gives 0 and
                                            // "20-00's".
                                            if (year < 2000)
                                                _albumInfo.Period = $"{decade:D2}'s";
                                            else
                                                _albumInfo.Period = $"20-{decade:D2}'s";
                                        }
                                        // Any integer tag is used up here even when a period is
                                        // already set, so numeric tags never become the genre or a
                                        // tag.
                                        continue;
                                    }
                                }

                                // the tag is the name of the artist
                                if (string.Equals(tag, _albumInfo.ArtistName, StringComparison.OrdinalIgnoreCase))
                                {
                                    // exclude tag that is the same as artist name, impractical as a genre
                                    continue;
                                }

                                // for now, the first in the tag list is still the main genre.
                                if (string.IsNullOrEmpty(_albumInfo.Genre)) _albumInfo.Genre = tag;

                                // we also keep the other tags
                                acceptedTags.Add(tag);
                                break;

                            // Children other than "name" are ignored.
                            default:
                                continue;
                        }
                    }
                }
            }
            // Both fields are written even when no tag qualifies, so they become empty strings;
            // with "rock" and "britpop" accepted, Tags is "rock,britpop".
            _albumInfo.Tags = string.Join(",", acceptedTags);
            _albumInfo.Moods = string.Join(",", acceptedMoods);
        }

    }
}
