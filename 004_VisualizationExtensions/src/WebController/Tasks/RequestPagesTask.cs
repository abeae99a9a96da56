/*
 * Deferred page-list request: captures a client, collection type name and page index, and
 * ExecuteTask forwards them unchanged to WebInfoProvider.RequestPages.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class RequestPagesTask : IWebTask
    {
        private IValneVelHub client;
        private string collectionTypeName;
        /// <summary>
        /// Forwarded without any range check in this class.
        /// </summary>
        private int pageIndex;

        public RequestPagesTask(IValneVelHub client, string collectionTypeName, int pageIndex)
        {
            this.client = client;
            this.collectionTypeName = collectionTypeName;
            this.pageIndex = pageIndex;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.RequestPages(client, collectionTypeName, pageIndex);
        }
    }
}
