/*
 * Deferred status request: ExecuteTask calls WebInfoProvider.RequestCurrentStatus with the client
 * captured at construction.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class RequestCurrentStatusTask : IWebTask
    {
        private IValneVelHub client;

        public RequestCurrentStatusTask(IValneVelHub client)
        {
            this.client = client;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.RequestCurrentStatus(client);
        }
    }
}
