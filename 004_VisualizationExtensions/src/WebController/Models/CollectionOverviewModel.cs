namespace VisualizationExtensions.WebController.Models
{
    /// <summary>
    /// Model representing the current loaded collection.
    /// </summary>
    public class CollectionOverviewModel
    {
        /// <summary>
        /// Title of current collection.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Collection type name
        /// </summary>
        public string CollectionTypeName { get; set; }
    }
}
