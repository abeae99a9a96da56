/*
 * Applies an album-level PlaylistAction for one IValneVelHub client by forwarding to the
 * WebInfoProvider singleton. The constructor captures the client, action and album id, and nothing
 * happens until ExecuteTask picks the matching WebInfoProvider call from the stored action.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class AlbumActionTask : IWebTask
    {
        private IValneVelHub client;
        private PlaylistAction albumAction;
        private int albumId;

        public AlbumActionTask(IValneVelHub client, PlaylistAction albumAction, int albumId)
        {
            this.client = client;
            this.albumAction = albumAction;
            this.albumId = albumId;
        }

        public void ExecuteTask()
        {
            // Play, PlayNext and Add each pass the stored client and album id to WebInfoProvider.
            switch (albumAction)
            {
                case PlaylistAction.Request:
                    break;

                case PlaylistAction.Play:
                    WebInfoProvider.Instance.PlayAlbum(client, albumId);
                    break;

                case PlaylistAction.PlayNext:
                    WebInfoProvider.Instance.PlayAlbumNext(client, albumId);
                    break;

                case PlaylistAction.Add:
                    WebInfoProvider.Instance.AddAlbum(client, albumId);
                    break;

                case PlaylistAction.CancelRequest:
                    break;
            }
        }
    }
}
