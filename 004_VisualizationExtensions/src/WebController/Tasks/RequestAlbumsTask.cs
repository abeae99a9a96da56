/*
 * Deferred album listing request that stores a client, collection type name, page name, filter and
 * page index, then hands them to WebInfoProvider.RequestAlbums when ExecuteTask runs.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class RequestAlbumsTask : IWebTask
    {
        private IValneVelHub client;
        private string collectionTypeName;
        private string pageName;
        private string filter;
        /// <summary>
        /// Passed through unchecked; this class applies no range or base to it.
        /// </summary>
        private int pageIndex;

        public RequestAlbumsTask(IValneVelHub client, string collectionTypeName, string pageName, string filter, int pageIndex)
        {
            this.client = client;
            this.collectionTypeName = collectionTypeName;
            this.pageIndex = pageIndex;
            this.pageName = pageName;
            this.filter = filter;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.RequestAlbums(client, collectionTypeName, pageName, filter, pageIndex);
        }
    }
}
