/*
 * COM-visible, read-only view of one album's descriptive fields, with tracks and images exposed as
 * a count plus an index accessor rather than a collection.
 */
using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  [ComVisible(true)]
  [Guid("BEB8DFFB-4AC2-442c-8282-26143CE982EE")]
  public interface IAlbumInfo
  {
    #region Properties

    string ArtistName { get; }

    string ArtistSortName { get; }

    string ArtistMusicBrainzId { get; }

    string Title { get; }

    string Composer { get; }

    string Conductor { get; }

    string Orchestra { get; }

    /// <summary>
    /// Release date is returned as a string, not a DateTime.
    /// </summary>
    string ReleaseDate { get; }

    string Period { get; }

    string Genre { get; }

    string Moods { get; }

    string Tags { get; }

    string Comment { get; }

    string Language { get; }

    /// <summary>
    /// Rating is the only numeric field among the album properties.
    /// </summary>
    int Rating { get; }

    string Label { get; }

    string CatalogNumber { get; }

    string DiscogsId { get; }

    string MusicBrainzId { get; }

    #endregion

    #region TrackData methods

    int TrackCount { get; }

    /// <summary>
    /// Expected to pair with TrackCount when iterating.
    /// </summary>
    TrackInfo GetTrackInfo(int index);
    
    #endregion

    #region ImageData methods

    int ImageCount { get; }

    ImageData GetImageData(int index);

    #endregion
  }
}
