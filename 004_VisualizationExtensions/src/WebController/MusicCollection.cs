using System.Web;

namespace VisualizationExtensions.WebController
{
    /// <summary>
    /// Describes one browsable item and builds the relative URL to open it, with the route chosen
    /// by ItemType and each value URL-encoded.
    /// </summary>
    public class MusicCollection
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public CollectionType CollectionType { get; set; }
        public string CollectionTypeName { get; set; }
        public string PageName { get; set; }

        public ItemType ItemType { get; set; }
        /// <summary>
        /// A Song item whose id was never set links to "/Playlist/-1".
        /// </summary>
        public int PlaylistId { get; set; } = -1;

        public string GetCollectionUrl()
        {
            switch (ItemType)
            {
                case ItemType.Page:
                    return $"/Collection/{HttpUtility.UrlEncode(CollectionTypeName)}";
                case ItemType.Album:
                    // For example, CollectionTypeName "Rock Pop" and PageName "A" give
                    // "/Page/Rock+Pop?page=A".
                    return $"/Page/{HttpUtility.UrlEncode(CollectionTypeName)}?page={HttpUtility.UrlEncode(PageName)}";
                case ItemType.Song:
                    return $"/Playlist/{HttpUtility.UrlEncode(PlaylistId.ToString())}";

            }

            // Any other ItemType yields an empty string.
            return string.Empty;
        }
    }
}
