/*
 * Deferred request for a request list identified by a string id; ExecuteTask passes the stored
 * client and id to WebInfoProvider.RequestRequestList.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class RequestRequestListTask : IWebTask
    {
        private IValneVelHub client;
        private string requestListId;

        public RequestRequestListTask(IValneVelHub client, string requestListId)
        {
            this.client = client;
            this.requestListId = requestListId;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.RequestRequestList(client, requestListId);
        }
    }
}
