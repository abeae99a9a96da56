/*
 * Plain data holder for one image: full path, title, origin, size and storage type, where the
 * constructor sets only path and storage type.
 */
namespace VisualizationExtensions
{
	public class ImageInfo
	{
		public string FullFilePath
		{
			get;
			set;
		}
		public string Title
		{
			get;
			set;
		}
		public string Origin
		{
			get;
			set;
		}
		public int Width
		{
			get;
			set;
		}
		public int Height
		{
			get;
			set;
		}
		public ImageStorageType StorageType
		{
			get;
			set;
		}
		public ImageInfo(string fullFilePath, ImageStorageType storageType)
		{
			StorageType = storageType;
			FullFilePath = fullFilePath;
		}
	}
}
