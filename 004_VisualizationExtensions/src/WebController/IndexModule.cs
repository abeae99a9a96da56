using Nancy;
using Nancy.Responses;
using System;
using System.IO;

namespace VisualizationExtensions.WebController
{
    /// <summary>
    /// The web remote's page at "/", the address the web-remote dialog's QR code opens; the view
    /// is found through the Bootstrapper's view location (WebController/Views/Index). Beside it
    /// the player's playlists (a PlaylistsViewModel as JSON) and the images of the player's image
    /// folder through ImageProvider: covers at /Cover, other images (e.g. a page's) at /Image,
    /// and their thumbnails at /CoverThumbnail and /ImageThumbnail.
    /// </summary>
    public class IndexModule : NancyModule
    {
        public IndexModule()
        {
            Get["/"] = _ => View["Index"];
            Get["/Playlists"] = _ => Response.AsJson(WebInfoProvider.Instance.GetPlaylistsView());
            Get["/Cover"] = _ => ImageFile(() => ImageProvider.GetCoverFileName(Request.Query["id"], Request.Query["file"]));
            Get["/CoverThumbnail"] = _ => ImageFile(() => ImageProvider.GetCoverThumbnailFileName(Request.Query["id"], Request.Query["file"]));
            Get["/Image"] = _ => ImageFile(() => ImageProvider.GetImageFileName(Request.Query["type"], Request.Query["id"], Request.Query["file"]));
            Get["/ImageThumbnail"] = _ => ImageFile(() => ImageProvider.GetImageThumbnailFileName(Request.Query["type"], Request.Query["id"], Request.Query["file"]));
        }

        /// <summary>
        /// The address of an album's cover thumbnail, the file as the player names it (its
        /// FrontCover); null when it names none.
        /// </summary>
        public static string CoverThumbnailAddress(string albumId, string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? null : $"/CoverThumbnail?id={albumId}&file={Helper.UrlEncode(fileName)}";
        }

        /// <summary>
        /// A path outside the images folder is refused, a missing file is not found.
        /// </summary>
        private static Response ImageFile(Func<string> getFileName)
        {
            string fileName;
            try
            {
                fileName = getFileName();
            }
            catch (ArgumentException)
            {
                return HttpStatusCode.Forbidden;
            }
            if (fileName == null || !File.Exists(fileName))
                return HttpStatusCode.NotFound;
            return new StreamResponse(() => File.OpenRead(fileName), MimeTypes.GetMimeType(fileName));
        }
    }
}
