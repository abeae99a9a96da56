/*
 * Carries a client, playlist action and playlist id, and on ExecuteTask forwards a Play action to
 * WebInfoProvider.PlayPlaylist.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class PlaylistActionTask : IWebTask
    {
        private IValneVelHub client;
        private PlaylistAction playlistAction;
        private int playlistId;

        public PlaylistActionTask(IValneVelHub client, PlaylistAction playlistAction, int playlistId)
        {
            this.client = client;
            this.playlistAction = playlistAction;
            this.playlistId = playlistId;
        }

        public void ExecuteTask()
        {
            // Only Play has a case; any other PlaylistAction value leaves ExecuteTask without
            // calling anything.
            switch(playlistAction)
            {
                case PlaylistAction.Play:
                    WebInfoProvider.Instance.PlayPlaylist(client, playlistId);
                    break;
            }
        }
    }
}
