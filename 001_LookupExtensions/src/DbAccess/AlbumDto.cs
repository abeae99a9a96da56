/*
 * COM-visible data carrier for one album record, holding its tracks and images in lists. COM
 * clients reach it only through IAlbumDto. Tracks and Images start as empty lists, so the counts
 * read 0 and the Add methods work on a new instance without setup. The Get methods index those
 * lists directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
  /// <summary>
  /// ClassInterfaceType.None generates no class interface, so COM callers see only the members
  /// IAlbumDto exposes. The fixed Guid keeps the class identifier the same across builds.
  /// </summary>
  [ComVisible(true)]
	[Guid("E87572FD-D88E-4A24-BBEA-8F53D65EA2E2")]
	[ClassInterface(ClassInterfaceType.None)]
	public class AlbumDto : IAlbumDto
  {
    public int AlbumId { get; set; }
    public string Title { get; set; }
    public string Artist { get; set; }
    public string Composer { get; set; }
    public string Conductor { get; set; }
    public string Orchestra { get; set; }
    public bool CachingEnabled { get; set; }
    public bool IsTrackCollection { get; set; }
    public bool IsRadio { get; set; }
    public DateTime DateAdded { get; set; }
    public DateTime DatePlayed { get; set; }
    public string FrontCover { get; set; }
    public DateTime ReleaseDate { get; set; }
    public int MediaType { get; set; }
    public string AlbumType { get; set; }
    public string Genre { get; set; }
    public string Period { get; set; }
    public string Language { get; set; }
    public int Rating { get; set; }
    public string Comment { get; set; }
    public string Tags { get; set; }
    public string Moods { get; set; }
    public string Label { get; set; }
    public string CatalogNumber { get; set; }
    public string MusicBrainzID { get; set; }
    public string DiscogsID { get; set; }
    public string UserAlbumID { get; set; }
    public string UserArchiveID { get; set; }
    public double ReplayGain { get; set; }
    public double PeakValue { get; set; }
    public string CddbIDs { get; set; }
    /// <summary>
    /// Starting with an empty list lets TrackCount and AddTrack work immediately. Assigning null to
    /// this property makes both throw NullReferenceException.
    /// </summary>
    public List<TrackDto> Tracks { get; set; } = new List<TrackDto>();
    /// <summary>
    /// Recomputed from the list on each read rather than stored separately.
    /// </summary>
    public int TrackCount => Tracks.Count;
    /// <summary>
    /// The index is zero-based. With 3 tracks, indexes 0 to 2 are valid, and index 3 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public TrackDto GetTrack(int index)
    {
      return Tracks[index];
    }
    /// <summary>
    /// Appends as given, without checking for null or duplicates and without setting the track's
    /// AlbumId.
    /// </summary>
    public void AddTrack(TrackDto track)
    {
      Tracks.Add(track);
    }
    public List<ImageDto> Images { get; set; } = new List<ImageDto>();
    public int ImageCount => Images.Count;
    public ImageDto GetImage(int index)
    {
      return Images[index];
    }
    public void AddImage(ImageDto image)
    {
      Images.Add(image);
    }
  }
}
