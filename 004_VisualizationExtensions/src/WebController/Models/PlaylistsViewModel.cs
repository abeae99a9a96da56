/*
 * Wraps an array of PlaylistModel entries as a single object.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PlaylistsViewModel
    {
        public PlaylistModel[] Playlists { get; set; }
    }
}
