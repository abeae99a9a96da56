namespace VisualizationExtensions.WebController.Models
{
    /// <summary>
    /// Like CollectionOverviewModel, with the name of the currently loaded page added.
    /// </summary>
    public class PageOverviewModel
    {
        /// <summary>
        /// Title of current collection.
        /// </summary>
        public string Title { get; set; }
        
        /// <summary>
        /// Collection type name
        /// </summary>
        public string CollectionTypeName { get; set; }

        /// <summary>
        /// Current loaded page name
        /// </summary>
        public string PageName { get; set; }
    }
}
