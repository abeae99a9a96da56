/*
 * Plain holder for a playlist's numeric id, name and a category filter string.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PlaylistViewModel
    {
        public int PlaylistId { get; set; }
        public string PlaylistName { get; set; }
        public string CategoryFilter { get; set; }
    }
}
