/*
 * Plain property bag describing an album by numeric id, title, artist display name and thumbnail.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class AlbumViewModel
    {
        public int AlbumId { get; set; }
        public string AlbumTitle { get; set; }
        public string ArtistDisplayName { get; set; }
        public string ThumbnailFile { get; set; }
    }
}
