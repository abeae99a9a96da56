/*
 * Plain data model holding a playlist's id, name and category filter text, with no validation.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PlaylistOverviewModel
    {
        public int PlaylistId { get; set; }
        public string PlaylistName { get; set; }
        public string CategoryFilter { get; set; }
    }
}
