/*
 * Maps a collection type, id and file name to a file path under the player's images folder, and
 * produces 64x64 thumbnails cached in a per-kind folder under the cache base path. Covers live
 * under an "Albums" subfolder and pass true as the last argument to ThumbnailManager, while
 * general images pass false.
 */
using System;
using System.IO;
using System.Windows;

namespace VisualizationExtensions.WebController
{
    static class ImageProvider
    {
        public static string GetImageThumbnailFileName(string collectionType, string id, string fileName)
        {
            var width = 64;
            var height = 64;
            // The source path is resolved and checked first, so a path outside the images folder
            // throws before any cache folder is created.
            var sourceFileName = GetImageFileName(collectionType, id, fileName);
            // For example, a cache base of "C:\cache" gives "C:\cache\Images64x64\".
            var thumbCachePath = Path.Combine(PlayerInfo.Instance.CacheBasePath, $"Images{width}x{height}\\");
            if (!Directory.Exists(thumbCachePath))
                Directory.CreateDirectory(thumbCachePath);

            return ThumbnailManager.GetCacheImage(sourceFileName, thumbCachePath, width, height, false);
        }

        public static string GetImageFileName(string collectionType, string id, string fileName)
        {
            return EnsureInsideImagesBase(Path.Combine(PlayerInfo.Instance.ImagesBasePath, collectionType, id, fileName));
        }

        public static string GetCoverThumbnailFileName(string id, string fileName)
        {
            var width = 64;
            var height = 64;
            var sourceFileName = GetCoverFileName(id, fileName);
            var thumbCachePath = Path.Combine(PlayerInfo.Instance.CacheBasePath, $"Covers{width}x{height}\\");
            if (!Directory.Exists(thumbCachePath))
                Directory.CreateDirectory(thumbCachePath);

            return ThumbnailManager.GetCacheImage(sourceFileName, thumbCachePath, width, height, true);
        }

        public static string GetCoverFileName(string id, string fileName)
        {
            return EnsureInsideImagesBase(Path.Combine(PlayerInfo.Instance.ImagesBasePath, "Albums", id, fileName));
        }

        /// <summary>
        /// Both paths go through GetFullPath, so ".." segments are resolved before comparing. The
        /// base gets exactly one trailing separator, so a sibling such as "ImagesOld" does not pass
        /// as "Images". Example: base "C:\Images" and path "C:\Images\..\x.txt" give full
        /// "C:\x.txt", which does not start with "C:\Images\" and throws. An empty base means the
        /// current directory, and the unnormalized input path is what is returned.
        /// </summary>
        private static string EnsureInsideImagesBase(string path)
        {
            var basePath = PlayerInfo.Instance.ImagesBasePath;
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Path lies outside the images folder.");
            return path;
        }

    }
}
