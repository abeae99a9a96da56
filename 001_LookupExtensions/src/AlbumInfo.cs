/*
 * Holds one album's tag fields together with ordered lists of its tracks and images. Lookups fill
 * it by setting fields and appending items, and the host reads them back by count and position, so
 * the order of the Add calls is the order the host sees.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// The album the lookups fill and the host reads through IAlbumInfo, tracks and images by index.
  /// </summary>
  [ComVisible(true)]
  [Guid("498DEDA8-54F6-43E3-9CBF-26AC8F537303")]
  [ClassInterface(ClassInterfaceType.None)]
  public class AlbumInfo : IAlbumInfo
  {
    /// <summary>
    /// Both lists are created with the object and never replaced, so the list properties, the Add
    /// methods and the index readers always act on the same instances.
    /// </summary>
    private List<ImageData> imageDataList = new List<ImageData>();
    private List<TrackInfo> trackInfoList = new List<TrackInfo>();

    public string ArtistName { get; set; }
    public string ArtistSortName { get; set; }
    public string ArtistMusicBrainzId { get; set; }
    public string Title { get; set; }
    public string Composer { get; set; }
    public string Conductor { get; set; }
    public string Orchestra { get; set; }
    public string ReleaseDate { get; set; }
    public string Period { get; set; }
    public string Genre { get; set; }
    public string Moods { get; set; }
    public string Tags { get; set; }
    public string Comment { get; set; }
    public string Language { get; set; }
    public int Rating { get; set; }
    public string Label { get; set; }
    public string CatalogNumber { get; set; }
    public string DiscogsId { get; set; }
    public string MusicBrainzId { get; set; }

    public List<ImageData> ImageDataList
    {
      get { return imageDataList; }
    }

    public List<TrackInfo> TrackInfoList
    {
      get { return trackInfoList; }
    }

    public int TrackCount
    {
      get { return trackInfoList.Count; }
    }

    /// <summary>
    /// Indexes are zero-based in insertion order; an index outside 0..TrackCount-1 throws from the
    /// list indexer, since nothing is checked here.
    /// </summary>
    public TrackInfo GetTrackInfo(int index)
    {
      return trackInfoList[index];
    }

    public void AddTrackInfo(TrackInfo trackInfo)
    {
      trackInfoList.Add(trackInfo);
    }

    public int ImageCount
    {
      get { return imageDataList.Count; }
    }

    /// <summary>
    /// Same rule as for tracks: valid indexes run from 0 to ImageCount-1 in the order images were
    /// added.
    /// </summary>
    public ImageData GetImageData(int index)
    {
      return imageDataList[index];
    }

    public void AddImageData(ImageData imageData)
    {
      imageDataList.Add(imageData);
    }
  }
}
