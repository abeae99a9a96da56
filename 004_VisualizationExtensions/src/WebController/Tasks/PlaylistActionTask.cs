namespace VisualizationExtensions.WebController.Tasks
{
    internal class PlaylistActionTask : IWebTask
    {
        /// <summary>
        /// Sends a playlist action to the player on behalf of one browser client; only Play is
        /// handled, and any other action does nothing.
        /// </summary>
        private IValneVelHub client;
        private PlaylistAction playlistAction;
        private int albumId;

        public PlaylistActionTask(IValneVelHub client, PlaylistAction albumAction, int albumId)
        {
            this.client = client;
            this.playlistAction = albumAction;
            this.albumId = albumId;
        }

        public void ExecuteTask()
        {
            switch(playlistAction)
            {
                case PlaylistAction.Play:
                    WebInfoProvider.Instance.PlayPlaylist(client, albumId);
                    break;
            }
        }
    }
}
