/*
 * A SignalR hub that turns browser calls into task objects queued on the shared WebInfoProvider
 * singleton. Queries, and the track, album and playlist actions, pass Clients.Caller so the task
 * can answer the calling connection alone. The transport controls pass no caller. The static
 * ValneVelHubClients property gives code outside a hub call a way to reach connected clients.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows;
using VisualizationExtensions.WebController.Tasks;

namespace VisualizationExtensions.WebController {
    /// <summary>
    /// Every hub method only enqueues work and returns at once; results reach the browser later
    /// through the IValneVelHub callbacks.
    /// </summary>
    [ComVisible(false)]
    [HubName("ValneVelHub")]
    public class ValneVelHub : Hub<IValneVelHub> {
        /// <summary>
        /// The hub's own Clients is only usable inside a hub invocation, so this reaches the client
        /// set through the global connection manager instead, fetching the hub context again on
        /// each get.
        /// </summary>
        public static IHubConnectionContext<IValneVelHub> ValneVelHubClients {
            get { return GlobalHost.ConnectionManager.GetHubContext<ValneVelHub, IValneVelHub>().Clients; }
        }

        public void RequestCurrentStatus() {
            WebInfoProvider.Instance.EnqueueTask(new RequestCurrentStatusTask(Clients.Caller));
        }

        public void RequestRequestList(string requestListId) {
            WebInfoProvider.Instance.EnqueueTask(new RequestRequestListTask(Clients.Caller, requestListId));
        }

        public void RequestAlbums(string collectionTypeName, string pageName, string filter, int pageIndex) {
            // Only the collection type and page names are URL-decoded, so the browser must encode
            // them; for example "Box%20Sets" becomes "Box Sets". The filter is passed through
            // unchanged.
            WebInfoProvider.Instance.EnqueueTask(new RequestAlbumsTask(Clients.Caller, HttpUtility.UrlDecode(collectionTypeName), HttpUtility.UrlDecode(pageName), filter, pageIndex));
        }

        public void RequestPages(string collectionTypeName, int pageIndex) {
            WebInfoProvider.Instance.EnqueueTask(new RequestPagesTask(Clients.Caller, HttpUtility.UrlDecode(collectionTypeName), pageIndex));
        }

        public void RequestAlbumTracks(int albumId, string filter) {
            WebInfoProvider.Instance.EnqueueTask(new RequestAlbumTrackListTask(Clients.Caller, albumId, filter));
        }

        public void RequestPlaylistTracks(int playlistId, string filter) {
            WebInfoProvider.Instance.EnqueueTask(new RequestPlaylistTrackListTask(Clients.Caller, playlistId, filter));
        }

        public void ExecuteSearch(string search, int resultCount) {
            WebInfoProvider.Instance.EnqueueTask(new ExecuteSearchTask(Clients.Caller, search, resultCount));
        }

        /// <summary>
        /// Control actions carry no caller, so the queued task has no handle for replying to this
        /// connection directly.
        /// </summary>
        public void PlayPauseTrack() {
            WebInfoProvider.Instance.EnqueueTask(new ControlActionTask(ControlAction.PlayPause));
        }

        public void NextTrack() {
            WebInfoProvider.Instance.EnqueueTask(new ControlActionTask(ControlAction.NextTrack));
        }
        public void PrevTrack() {
            WebInfoProvider.Instance.EnqueueTask(new ControlActionTask(ControlAction.PrevTrack));
        }
        /// <summary>
        /// The position is forwarded as received, with no range check at this point.
        /// </summary>
        public void Reposition(double pos) {
            WebInfoProvider.Instance.EnqueueTask(new ControlActionTask(ControlAction.Reposition, pos));
        }

        public void ShuffleToggle() {
            WebInfoProvider.Instance.EnqueueTask(new ControlActionTask(ControlAction.ShuffleToggle));
        }

        public void RepeatToggle() {
            WebInfoProvider.Instance.EnqueueTask(new ControlActionTask(ControlAction.RepeatToggle));
        }

        public void SkipNext() {
            WebInfoProvider.Instance.EnqueueTask(new ControlActionTask(ControlAction.SkipNext));
        }


        /// <summary>
        /// Identifies the track by album id and track number, together with a request list id,
        /// using the caller-aware TrackActionTask constructor.
        /// </summary>
        public void DoTrackAction(PlaylistAction action, int albumId, int trackNumber, string requestListId) {
            WebInfoProvider.Instance.EnqueueTask(new TrackActionTask(Clients.Caller, action, albumId, trackNumber, requestListId));
        }

        /// <summary>
        /// Uses the other TrackActionTask constructor, which identifies the track only by its index
        /// in the playlist.
        /// </summary>
        public void DoPlaylistTrackAction(PlaylistAction action, int playlistIndex) {
            WebInfoProvider.Instance.EnqueueTask(new TrackActionTask(Clients.Caller, action, playlistIndex));
        }

        public void DoAlbumAction(PlaylistAction action, int albumId) {
            WebInfoProvider.Instance.EnqueueTask(new AlbumActionTask(Clients.Caller, action, albumId));
        }

        public void DoPlaylistAction(PlaylistAction action, int playlistId) {
            WebInfoProvider.Instance.EnqueueTask(new PlaylistActionTask(Clients.Caller, action, playlistId));
        }
    }
}
