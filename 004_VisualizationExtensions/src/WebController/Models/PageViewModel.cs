/*
 * Plain holder for a page's title, collection type name, page name and thumbnail file.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PageViewModel
    {
        public string Title { get; set; }
        public string CollectionTypeName { get; set; }
        public string PageName { get; set; }
        public string ThumbnailFile { get; set; }
    }
}
