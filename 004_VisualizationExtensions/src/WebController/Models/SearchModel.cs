/*
 * Groups search results into three arrays: category pages, albums and tracks.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class SearchModel
    {
        public PageModel[] CategoryList { get; set; }
        public AlbumModel[] AlbumList { get; set; }
        public TrackModel[] TrackList { get; set; }
    }
}
