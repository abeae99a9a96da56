/*
 * Data-only album record carrying a reference, title, artist, thumbnail file name, album type and
 * a header-insertion flag.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class AlbumModel
    {
        public string Reference { get; set; }
        public string AlbumTitle { get; set; }
        public string ArtistName { get; set; }
        public string ThumbnailFile { get; set; }
        public string AlbumType { get; set; }
        public bool InsertHeader { get; set; }
    }
}
