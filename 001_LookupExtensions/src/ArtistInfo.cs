using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// The artist the artist lookups fill and the host reads through IArtistInfo. ImageDataList
  /// holds the images found or chosen; after a lookup with an image path each Reference is the
  /// saved file.
  /// </summary>
  [ComVisible(true)]
  [Guid("B9B7A3BA-BE1A-4543-B832-7BDDAB40606B")]
  [ClassInterface(ClassInterfaceType.None)]
  public class ArtistInfo : IArtistInfo
  {
    private List<ImageData> imageDataList = new List<ImageData>();

    public ArtistGroupType ArtistGroupType { get; set; } = ArtistGroupType.Unknown;
    public string Artist { get; set; }
    public string Genre { get; set; }
    public string Language { get; set; }
    public string Country { get; set; }
    public string Homepage { get; set; }
    public string Born { get; set; }
    public string Died { get; set; }
    public string Formed { get; set; }
    public string Disbanded { get; set; }
    public string GroupMembers { get; set; }
    public string Biography { get; set; }
    public string MusicBrainzId { get; set; }
    public string DiscogsId { get; set; }
    public string LastFmUrl { get; set; }
    public string WikipediaUrl { get; set; }
    public string MyspaceUrl { get; set; }
    public string TwitterUrl { get; set; }

    public List<ImageData> ImageDataList
    {
      get { return imageDataList; }
    }

    public int ImageCount
    {
      get { return imageDataList.Count; }
    }

    public ImageData GetImageData(int index)
    {
      return imageDataList[index];
    }
  }
}
