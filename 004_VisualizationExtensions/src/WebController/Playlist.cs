/*
 * Holds a playlist's id, name and track count, and tags a playlist as a request list by a fixed
 * name prefix that the static builder adds and the two properties test and strip.
 */
namespace VisualizationExtensions.WebController
{
    public class Playlist
    {
        private const string requestListPrefix = "#requestlist#";

        public int PlaylistId { get; private set; }
        public string PlaylistName { get; private set; }
        public int TrackCount { get; private set; }

        public Playlist(int playlistId, string playlistName, int trackCount)
        {
            this.PlaylistId = playlistId;
            this.PlaylistName = playlistName;
            this.TrackCount = trackCount;
        }

        public bool IsRequestList
        {
            get
            {
                return this.PlaylistName.StartsWith(requestListPrefix);
            }
        }

        public string RequestListId
        {
            get
            {
                if(this.IsRequestList)
                {
                    // A name of "#requestlist#abc" gives "abc"; a name made of just the prefix
                    // gives an empty string.
                    return this.PlaylistName.Substring(requestListPrefix.Length);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// RequestListId on a playlist with this name returns uniqueId again.
        /// </summary>
        public static string CreateRequestListName(string uniqueId)
        {
            return requestListPrefix + uniqueId;
        }
    }
}
