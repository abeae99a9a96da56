/*
 * Wraps an array of CollectionModel entries; CollectionList stays null until assigned.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class MainOverviewModel
    {
        public CollectionModel[] CollectionList { get; set; }
    }
}
