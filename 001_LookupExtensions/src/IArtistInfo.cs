/*
 * Defines the artist-or-group kind and a COM-visible, read-only view of an artist's details, web
 * links and images, with images exposed by count and index.
 */
using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// Explicit values fix the number COM clients receive for each kind.
  /// </summary>
  [ComVisible(true)]
  public enum ArtistGroupType
  {
    Artist = 0,
    Group = 1,
    Unknown = 2
  }

  [ComVisible(true)]
  [Guid("6C6BADCA-7A9F-4E85-862F-E968DC76A674")]
  public interface IArtistInfo
  {
    #region Properties

    ArtistGroupType ArtistGroupType { get; }

    string Artist { get; }

    string Genre { get; }

    string Language { get; }

    string Country { get; }

    string Homepage { get; }

    /// <summary>
    /// Life and group dates come as four separate strings, Born, Died, Formed and Disbanded.
    /// </summary>
    string Born { get; }

    string Died { get; }

    string Formed { get; }

    string Disbanded { get; }

    string GroupMembers { get; }

    string Biography { get; }

    string MusicBrainzId { get; }

    string DiscogsId { get; }

    string LastFmUrl { get; }

    string WikipediaUrl { get; }

    string MyspaceUrl { get; }

    string TwitterUrl { get; }

    #endregion

    #region ImageData methods

    int ImageCount { get; }

    ImageData GetImageData(int index);

    #endregion

  }
}
