/*
 * Plain property bag for a collection: its title, collection type name, page name and reference
 * string.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class CollectionModel
    {
        public string CollectionTitle { get; set; }
        public string CollectionTypeName { get; set; }
        public string PageName { get; set; }
        public string Reference { get; set; }
    }
}
