/*
 * Deferred request for one playlist's tracks: the client, playlist id and filter captured at
 * construction go unchanged to WebInfoProvider.RequestPlaylistTrackList when ExecuteTask runs.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class RequestPlaylistTrackListTask : IWebTask
    {
        private IValneVelHub client;
        private int playlistId;
        private string filter;

        public RequestPlaylistTrackListTask(IValneVelHub client, int playlistId, string filter)
        {
            this.client = client;
            this.playlistId = playlistId;
            this.filter = filter;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.RequestPlaylistTrackList(client, playlistId, filter);
        }
    }
}
