namespace VisualizationExtensions
{
    /// <summary>
    /// An image shown in the pictures views, handed as the tag of the image-art actions: Delete
    /// marks it deleted, Set As Main makes it the item's main database image.
    /// </summary>
    public class ImageContent
    {
        public string FileName { get; set; }
        public ImageStorageType ImageStorageType { get; set; }
        public bool IsDeleted { get; set; }
    }
}
