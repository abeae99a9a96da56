/*
 * Plain data model carrying an album's numeric id, title and artist display name.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class AlbumOverviewModel
    {
        public int AlbumId { get; set; }

        public string AlbumTitle { get; set; }

        public string ArtistDisplayName { get; set; }
    }
}
