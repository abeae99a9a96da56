/*
 * Holds plain enums for remote-control permission levels and remote command kinds, each member
 * pinned to an explicit integer value.
 */
namespace VisualizationExtensions.RemoteControl
{
	public enum Permission
	{
		Everyone = 0,
		One = 1,
		Nobody = 2,
	}

	public enum ValneVelCommandType
	{
		Notification = 0,
		GetNowPlayingInfo = 1,
		GetAlbumList = 2,
		GetPageList = 3,
		GetAlbumTrackList = 4,
		GetAlbumInfo = 5,
		GetPlaylistNameList = 6,
		GetPlaylist = 7,
		AddPlaylist = 8,
		AddToPlaylist = 9,
		Play = 10,
		PlayNext = 11,
		PlayPlaylist = 12,
		NowPlayingPlay = 13,
		NowPlayingPlayNext = 14,
		RemoveFromPlaylist = 15,
		QueryDatabase = 16
	}
}
