/*
 * Plain holder for a collection's title and collection type name.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class CollectionViewModel
    {
        public string Title { get; set; }
        public string CollectionTypeName { get; set; }
    }
}
