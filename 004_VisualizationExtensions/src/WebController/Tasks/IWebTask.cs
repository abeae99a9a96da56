/*
 * Declares a single-method contract for running a web task.
 */
namespace VisualizationExtensions.WebController.Tasks
{
	public interface IWebTask
	{
		void ExecuteTask();
	}
}
