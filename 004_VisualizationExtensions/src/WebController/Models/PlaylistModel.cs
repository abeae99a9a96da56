/*
 * Describes a playlist by reference and name, flags whether it is a request list or the
 * now-playing list, and holds its tracks.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PlaylistModel
    {
        public string Reference { get; set; }
        public string PlaylistName { get; set; }
        public bool IsRequestList { get; set; }
        public bool IsNowPlayingPlaylist { get; set; }
        public string RequestListId { get; set; }
        public int TrackCount { get; set; }
        public TrackModel[] TrackList { get; set; }
    }
}
