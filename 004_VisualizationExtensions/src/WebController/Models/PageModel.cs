/*
 * Plain property bag for one page within a collection type, with reference, info text and
 * thumbnail image.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PageModel
    {
        public string Reference { get; set; }
        public string CollectionTypeName { get; set; }
        public string PageName { get; set; }
        public string InfoText { get; set; }
        public string ThumbnailImage { get; set; }
    }
}
