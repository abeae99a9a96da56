/*
 * Holds a client, search text and result count, and on ExecuteTask passes all three unchanged to
 * WebInfoProvider.ExecuteSearch.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class ExecuteSearchTask : IWebTask
    {
        private IValneVelHub client;
        private string searchText;
        /// <summary>
        /// Passed through as given; no bound is applied here.
        /// </summary>
        private int searchCount;

        public ExecuteSearchTask(IValneVelHub client, string searchText, int searchCount)
        {
            this.client = client;
            this.searchText = searchText;
            this.searchCount = searchCount;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.ExecuteSearch(client, searchText, searchCount);
        }
    }
}
