using System;
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
  /// <summary>
  /// The GUID is the COM class identity; changing it breaks clients that create or look up this
  /// class by it. With ClassInterfaceType.None, COM callers only see members declared on IImageDto.
  /// </summary>
  [ComVisible(true)]
	[Guid("FF45F9DC-0F0F-4540-9544-D7CD21CA0489")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ImageDto : IImageDto
  {
    /// <summary>
    /// The kind of item an image row belongs to, stored in ItemType.
    /// </summary>
    public enum ImageItemType
    {
      Album = 0,
      Artist = 1,
      Category = 2
    }

    public int ImageId { get; set; }
    public int ItemType { get; set; }
    public int ItemId { get; set; }
    public string FileRef { get; set; }
    public string Origin { get; set; }
    public string Description { get; set; }
    public bool IsDeleted { get; set; }
	}
}
