/*
 * Declares the contracts for a web remote: IValneVelHub has methods that carry player position,
 * track info, button and play state, playlists and paged album, page and track lists, while the
 * COM-visible IWebInfoProvider takes remote notifications as XML strings and exposes the current
 * remote command. The enums name control actions, item kinds, list-result kinds and playlist
 * actions.
 */
using System;
using System.Runtime.InteropServices;
using VisualizationExtensions.WebController.Models;

namespace VisualizationExtensions.WebController
{
	public enum ControlAction
	{
		PlayPause = 0,
		NextTrack = 1,
		PrevTrack = 2,
		RepeatToggle = 3,
		ShuffleToggle = 4,
		SkipNext = 5,
		Reposition = 6
	}

	/// <summary>
	/// ComVisible(false) keeps this interface from COM clients, unlike IWebInfoProvider below.
	/// </summary>
	[ComVisible(false)]
	public interface IValneVelHub
	{
		void Position(double position, string positionText);
		void SongInfo(TrackModel model);
		void NextSongInfo(TrackModel model);
		void UpdateButtonState(bool prevButtonEnabled, bool nextButtonEnabled, bool playPauseButtonEnabled);
		void UpdatePlayState(PlayerStateModel model);
		void UpdatePlaylist(PlaylistModel model);
		void UpdateRequestList(PlaylistModel model);

		void ShowAlbums(int pageIndex, AlbumModel[] albumList);
		void ShowPages(int pageIndex, PageModel[] pageList);
		void ShowTracks(int pageIndex, TrackModel[] trackList, ListResultType listResult);
		void ShowSearchResults(SearchModel searchResults);

		void ShowFeedback(string text);
	}

	[Guid("89560ECC-C436-44DC-A2B0-A6CC197E8886")]
	[ComVisible(true)]
	public interface IWebInfoProvider
	{
		void RefreshCollections();
		/// <summary>
		/// The notification arrives as a raw XML string, so parsing it is left to the
		/// implementation.
		/// </summary>
		void HandleRemoteNotification(string receivedXmlString); 
		string CurrentRemoteCommand { get; }
		bool RequestsOnly { get; set; }
	}

	public enum ItemType
	{
		Page = 0,
		Album = 1,
		Song = 2
	}

	public enum ListResultType
	{
		Full = 0,
		Partial = 1,
		Remainder = 2,
	}

	public enum PlaylistAction
	{
		Add = 0,
		Request = 1,
		Play = 2,
		PlayNext = 3,
		CancelRequest = 4,
		NowPlayingPlay = 5,
		NowPlayingPlayNext = 6,
		NowPlayingRemove = 7
	}
}
