/*
 * Applies one track-level PlaylistAction for a client through WebInfoProvider. Two constructors
 * fill different fields: one identifies a track by album id and track number plus a request list
 * id, the other by its index in the now-playing playlist. ExecuteTask then reads only the fields
 * its action needs.
 */
namespace VisualizationExtensions.WebController.Tasks
{
    internal class TrackActionTask : IWebTask
    {
        private IValneVelHub _client;
        private string _requestListId;
        private PlaylistAction _trackAction;
        private int _albumId;
        private int _trackNumber;
        private int _playlistIndex;

        /// <summary>
        /// For album-track actions; _playlistIndex keeps its default of 0.
        /// </summary>
        public TrackActionTask(IValneVelHub client, PlaylistAction trackAction, int albumId, int trackNumber, string requestListId)
        {
            _client = client;
            _requestListId = requestListId;
            _trackAction = trackAction;
            _albumId = albumId;
            _trackNumber = trackNumber;
        }

        /// <summary>
        /// For NowPlaying actions; _albumId and _trackNumber stay 0 and _requestListId stays null.
        /// </summary>
        public TrackActionTask(IValneVelHub client, PlaylistAction trackAction, int playlistIndex)
        {
            _client = client;
            _trackAction = trackAction;
            _playlistIndex = playlistIndex;
        }

        public void ExecuteTask()
        {
            switch (_trackAction)
            {
                // Request and CancelRequest are the only cases that use _requestListId.
                case PlaylistAction.Request:
                    WebInfoProvider.Instance.AddRequestTrack(_client, _albumId, _trackNumber, _requestListId);
                    break;

                // Play, PlayNext and Add identify the track by album id and number alone.
                case PlaylistAction.Play:
                    WebInfoProvider.Instance.PlayTrack(_client, _albumId, _trackNumber);
                    break;

                case PlaylistAction.PlayNext:
                    WebInfoProvider.Instance.PlayTrackNext(_client, _albumId, _trackNumber);
                    break;

                case PlaylistAction.Add:
                    WebInfoProvider.Instance.AddTrack(_client, _albumId, _trackNumber);
                    break;

                case PlaylistAction.CancelRequest:
                    WebInfoProvider.Instance.CancelRequestTrack(_client, _albumId, _trackNumber, _requestListId);
                    break;

                // The NowPlaying cases use only _playlistIndex, so they pair with the
                // three-argument constructor.
                case PlaylistAction.NowPlayingPlay:
                    WebInfoProvider.Instance.NowPlayingPlayTrack(_client, _playlistIndex);
                    break;

                case PlaylistAction.NowPlayingPlayNext:
                    WebInfoProvider.Instance.NowPlayingPlayTrackNext(_client, _playlistIndex);
                    break;

                case PlaylistAction.NowPlayingRemove:
                    WebInfoProvider.Instance.NowPlayingRemoveTrack(_client,_playlistIndex);
                    break;
            }
        }
    }
}
