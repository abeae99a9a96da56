/*
 * Two plain data objects for playlists and collections, each exposed to COM only through the
 * interface it implements, because ClassInterfaceType.None generates no class interface. Both hold
 * an id, a type number, a name and one string of content.
 */
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
  [ComVisible(true)]
  [Guid("7C14F293-60F3-4915-899B-673A5EF30FD4")]
  [ClassInterface(ClassInterfaceType.None)]
  public class PlaylistDto : IPlaylistDto
  {
    public int PlaylistId { get; set; }
    public int PlaylistType { get; set; }
    public string Name { get; set; }
    public string Tracks { get; set; }
  }
  [ComVisible(true)]
  [Guid("1543DAC6-D31A-4BB9-9F9E-4F835B731D5C")]
  [ClassInterface(ClassInterfaceType.None)]
  public class CollectionDto : ICollectionDto
  {
    public int CollectionId { get; set; }
    public int ItemType { get; set; }
    public string Name { get; set; }
    public string Collection { get; set; }
  }
}
