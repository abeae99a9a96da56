/*
 * Downloads one image through an HTTP helper built by Init, which must run before LoadImage, and
 * keeps it for GetImageData; before any load, GetImageData returns null.
 */
using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
    [ComVisible(true)]
    [Guid("339E7DCB-16DD-4168-8A75-36E48B54EC35")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ImageLoader : IImageLoader
    {
        private HttpRequestHelper httpRequestHelper;
        private ImageData imageData;

        public void Init(string host, int port, string username, string password)
        {
            httpRequestHelper = new HttpRequestHelper(host, port, username, password);
        }

        public ImageData GetImageData()
        {
            return imageData;
        }

        public void LoadImage(string url)
        {
            imageData = new ImageData(url, string.Empty, string.Empty);

            try
            {
                var stream = httpRequestHelper.SaveWebImage(imageData.Reference);

                if (stream != null)
                {
                    imageData.ImageStream = stream;
                    // Rewinds the stream so readers start at its first byte.
                    imageData.ImageStream.Position = 0;
                }
            }
            catch (Exception)
            {
                // An empty Reference marks a failed download, including a call made without Init;
                // ImageStream is then left unset.
                imageData.Reference = string.Empty;
            }
        }
    }
}
