/*
 * Declares an empty class with no members; it carries no data.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class PlayerViewModel
    {
    }
}
