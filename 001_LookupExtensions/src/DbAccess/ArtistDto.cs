/*
 * Plain data object describing an artist, exposed to COM only through the interface it implements,
 * since ClassInterfaceType.None generates no class interface. The Images list starts empty, so
 * ImageCount is 0 and AddImage works before any list is assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
  [ComVisible(true)]
  [Guid("EAC1848D-2120-44FC-A7AC-4E3EBBABA6BD")]
  [ClassInterface(ClassInterfaceType.None)]
  public class ArtistDto : IArtistDto
  {
    public int ArtistId { get; set; }
    public string Name { get; set; }
    public string SortName { get; set; }
    public int ArtistGroupType { get; set; }
    public string Language { get; set; }
    public string Country { get; set; }
    public string Genre { get; set; }
    public string LastFmUrl { get; set; }
    public string WikipediaUrl { get; set; }
    public DateTime DateAdded { get; set; }
    public DateTime BornFormed { get; set; }
    public DateTime DiedDisbanded { get; set; }
    public DateTime ImagesUpdated { get; set; }
    public DateTime BiographyUpdated { get; set; }
    public string Biography { get; set; }
    public string DiscogsId { get; set; }
    public string MusicBrainzId { get; set; }
    /// <summary>
    /// A generic List&lt;T&gt; is not visible to COM, so ImageCount, GetImage and AddImage give COM
    /// callers count, indexed read and append access to it. GetImage throws
    /// ArgumentOutOfRangeException for an index outside 0 to ImageCount - 1.
    /// </summary>
    public List<ImageDto> Images { get; set; } = new List<ImageDto>();
    public int ImageCount => Images.Count;
    public ImageDto GetImage(int index) => Images[index];

    public void AddImage(ImageDto image)
    {
      Images.Add(image);
    }
  }
}
