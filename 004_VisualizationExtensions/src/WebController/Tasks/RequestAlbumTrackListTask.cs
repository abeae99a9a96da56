/*
 * Deferred request for one album's track list: the stored client, album id and filter string are
 * passed unchanged to WebInfoProvider.RequestAlbumTrackList when ExecuteTask runs.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class RequestAlbumTrackListTask : IWebTask
    {
        private IValneVelHub client;
        private int albumId;
        private string filter;

        public RequestAlbumTrackListTask(IValneVelHub client, int albumId, string filter)
        {
            this.client = client;
            this.albumId = albumId;
            this.filter = filter;
        }

        public void ExecuteTask()
        {
            WebInfoProvider.Instance.RequestAlbumTrackList(client, albumId, filter);
        }
    }
}
