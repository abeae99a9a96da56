/*
 * Keeps a per-artist cache of artist background images on disk and fetches new ones in the
 * background. ArtistImageCache is a COM-visible entry point holding a static dictionary from
 * artist name to ArtistImageInfoCollection, and Init must run first to create that dictionary and
 * the cache root directory. A lookup request picks or lazily creates the artist's collection,
 * which runs a Discogs lookup on a thread-pool thread and posts the result back to the calling
 * thread's dispatcher. There the image is recorded, images beyond the configured limit are deleted
 * oldest first, and an ArtistImagesAdded event is sent. ExtractArtistImageDataAsString reports
 * each recorded image once, as four text lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using LookupExtensions;

namespace VisualizationExtensions
{
    [ComVisible(true)]
    [Guid("59377E12-2F92-443A-BF29-0D27DDB763D5")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ArtistImageCache : IArtistImageCache
    {
        /// <summary>
        /// Static, so every instance shares it. Keys compare case-insensitively under the current
        /// culture, so differently cased spellings of one artist share a collection. It is null
        /// until Init runs.
        /// </summary>
        public static Dictionary<string, ArtistImageInfoCollection> Collection { get; set; }

        private static string cachePath;
        private static ArtistImageCache instance;

        /// <summary>
        /// Created on first access. The public constructor can make further instances, but they all
        /// use the same static dictionary and path.
        /// </summary>
        public static ArtistImageCache Instance
        {
            get
            {
                if (instance == null)
                    instance = new ArtistImageCache();
                return instance;
            }
        }

        public ArtistImageCache()
        {
        }

        /// <summary>
        /// Replaces the dictionary, so a second call forgets every collection recorded so far.
        /// Failures, such as a directory that cannot be created, are only logged.
        /// </summary>
        public void Init(string _cachePath)
        {
            try
            {
                Collection = new Dictionary<string, ArtistImageInfoCollection>(StringComparer.CurrentCultureIgnoreCase);
                cachePath = _cachePath;
                Directory.CreateDirectory(cachePath);
                Log.Info(string.Format("Init Artist Image Cache with path '{0}'", cachePath));
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("Error initialization of Artist image cache dictionary: {0}. Error: {1}", cachePath, exception));
            }
        }

        /// <summary>
        /// Errors, including use before Init while Collection is null, are logged with the stack
        /// trace and not passed on. A blank or unknown artist leads to no lookup.
        /// </summary>
        public void LookupNewArtistImages(string artist, string musicBrainzId, string discogsId, List<string> excludeList, int minWidth, int minHeight, bool landscape)
        {
            try
            {
                ArtistImageInfoCollection cache = GetArtistImageCollection(artist);
                cache?.LookupNewArtistImage(artist, musicBrainzId, discogsId, excludeList, minWidth, minHeight, landscape);
            }
            catch (Exception exception)
            {
                Log.Error(exception.StackTrace);
            }
        }

        private ArtistImageInfoCollection GetArtistImageCollection(string artist)
        {
            ArtistImageInfoCollection cache = null;

            // Blank names and the literal "<unknown artist>" get no collection, so the caller
            // receives null.
            if (!string.IsNullOrWhiteSpace(artist) && artist != "<unknown artist>")
            {
                if (Collection.ContainsKey(artist))
                {
                    cache = Collection[artist];
                }
                else
                {
                    // The artist's subdirectory under the cache root is named with
                    // CyroTra.ReplaceInvalidChars(artist). This method only records the path and
                    // does not create the directory.
                    string directory = Path.Combine(cachePath, CyroTra.ReplaceInvalidChars(artist));
                    cache = ArtistImageInfoCollection.Create(directory);
                    cache.Artist = artist;
                    Collection.Add(artist, cache);
                }
            }

            return cache;
        }

        /// <summary>
        /// Only images not reported before are included, since each collection marks what it
        /// returns. A second call with no new images returns an empty string.
        /// </summary>
        public string ExtractArtistImageDataAsString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (ArtistImageInfoCollection artistImageInfo in Collection.Values)
            {
                sb.Append(artistImageInfo.ExtractArtistImageDataAsString());
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// One cached image file. FileName is relative to the artist's directory, Origin feeds the
    /// lookup's ignore list, and Extracted marks the entry as already reported.
    /// </summary>
    public class CachedImageInfo
    {
        public string FileName { get; set; }
        public string Title { get; set; }
        public string Origin { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Extracted { get; set; }
    }

    /// <summary>
    /// Per-artist list of cached images in insertion order, oldest first, plus the lookup that
    /// fetches more. Create sets the directory that every file path here is combined with.
    /// </summary>
    public class ArtistImageInfoCollection
    {
        /// <summary>
        /// Set while a background lookup is pending, so further requests for the same artist are
        /// ignored until AddImageToCache runs.
        /// </summary>
        private bool lookupBusy = false;
        private ArtistLookup artistLookup;

        public List<CachedImageInfo> ImageInfoList { get; set; }
        public string Artist { get; set; }
        public string MusicBrainzId { get; set; }

        private string cacheFileDirectory;

        public ArtistImageInfoCollection()
        {
            ImageInfoList = new List<CachedImageInfo>();
        }

        public void AddImage(CachedImageInfo imageInfo)
        {
            ImageInfoList.Add(imageInfo);
            // Past MaxArtistBackgroundsInCache (0: no limit) the oldest images leave the cache.
            int maxImages = PlayerInfo.Instance.Preferences.MaxArtistBackgroundsInCache;
            try
            {
                // Example: with a limit of 3 and three images listed, adding a fourth deletes the
                // file and entry at index 0, leaving 3. A negative limit also means no limit. If a
                // delete throws, the loop stops and the list can stay above the limit.
                while (maxImages > 0 && ImageInfoList.Count > maxImages)
                    DeleteImage(ImageInfoList[0]);
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("Error deleting an image of the artist cache {0}: {1}", cacheFileDirectory, exception.Message));
            }
        }

        /// <summary>
        /// The entry is removed even when its file is already gone. If File.Delete throws, the
        /// entry stays listed.
        /// </summary>
        private void DeleteImage(CachedImageInfo imageInfo)
        {
            string filePath = Path.Combine(cacheFileDirectory, imageInfo.FileName);
            if (File.Exists(filePath))
                File.Delete(filePath);
            ImageInfoList.Remove(imageInfo);
        }

        public void LookupNewArtistImage(
            string artist, string musicBrainzId, string discogsId,
            List<string> externalExcludeList,
            int minWidth, int minHeight, bool landscape)
        {
            if (lookupBusy)
                return;

            try
            {
                Preferences prefs = PlayerInfo.Instance.Preferences;
                // The Discogs lookup is created once per collection, with the proxy settings in
                // force at that time, and saves its images into this artist's directory.
                if (artistLookup == null)
                {
                    DiscogsArtistLookup discogsLookup = new DiscogsArtistLookup();
                    discogsLookup.Init(prefs.ProxyIpAddress, prefs.ProxyPort, prefs.ProxyUser, prefs.ProxyPassword);
                    artistLookup = discogsLookup;
                    artistLookup.ImagePath = cacheFileDirectory;
                }

                lookupBusy = true;

                // The ignore list is rebuilt on each request from the origins of cached images
                // plus the caller's exclusions, so images already held or excluded are not
                // returned again. A null exclusion list throws here and lands in the catch below.
                artistLookup.ClearArtistImageIgnoreList();
                foreach (CachedImageInfo imageInfo in ImageInfoList)
                {
                    artistLookup.AddToArtistImageIgnoreList(imageInfo.Origin);
                }

                foreach (string exclude in externalExcludeList)
                {
                    artistLookup.AddToArtistImageIgnoreList(exclude);
                }

                // The current thread is captured so that the result can be posted back to its
                // dispatcher. This requires the caller to run on a thread that has a Dispatcher,
                // such as the UI thread.
                Thread mainThread = Thread.CurrentThread;
                ThreadPool.QueueUserWorkItem( o =>
                {
                    // imageInfo stays null when the lookup finds nothing, returns no reference or
                    // throws, and the finally block posts it back in each of these cases, so
                    // AddImageToCache still clears lookupBusy. The collection's Artist property,
                    // not the artist argument, travels with the result.
                    ImageInfo imageInfo = null;
                    try
                    {
                        ImageData imageData = artistLookup.LookupArtistImage(artist, musicBrainzId, discogsId, minWidth, minHeight, landscape);
                        if (imageData != null && imageData.Reference != null)
                        {
                            imageInfo = new ImageInfo(imageData.Reference, ImageStorageType.ImageCache)
                            {
                                Origin = imageData.Origin,
                                Width = imageData.OrgWidth,
                                Height = imageData.OrgHeight,
                                Title = imageData.Title
                            };
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Error(string.Format("Error in LookupNewArtistImage. Artist {0}, Exception: {1}", Artist, exception));
                    }
                    finally
                    {
                        // Call the UI Thread
                        Dispatcher.FromThread(mainThread).BeginInvoke(new Action<string, ImageInfo>(AddImageToCache), Artist, imageInfo);
                    }
                } );
            }
            catch (Exception exception)
            {
                // No worker runs, so no AddImageToCache clears the flag.
                lookupBusy = false;
                Log.Error(exception.StackTrace);
            }
        }


        /// <summary>
        /// Runs on the dispatcher thread the lookup was started from. The busy flag is cleared
        /// before anything else, so a lookup that yielded null still allows the next request. Only
        /// the file name is kept, and the full path is rebuilt from the cache directory when
        /// needed.
        /// </summary>
        public void AddImageToCache(string artist, ImageInfo newImageInfo)
        {
            lookupBusy = false;

            if (newImageInfo != null)
            {
                string imageFileName = Path.GetFileName(newImageInfo.FullFilePath);
                CachedImageInfo cachedImageInfo = new CachedImageInfo()
                {
                    FileName = imageFileName,
                    Height = newImageInfo.Height,
                    Origin = newImageInfo.Origin,
                    Title = newImageInfo.Title,
                    Width = newImageInfo.Width
                };

                AddImage(cachedImageInfo);

                // The event goes out only when an image was actually added.
                InteractionEvent evt = new InteractionEvent(InteractionEventType.ArtistImagesAdded);
                PlayerActionManager.SendEvent(evt);
            }
        }

        /// <summary>
        /// Each image is returned only once, because marking it Extracted makes later calls skip
        /// it.
        /// </summary>
        public string ExtractArtistImageDataAsString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (CachedImageInfo imageData in ImageInfoList)
            {
                if (!imageData.Extracted)
                {
                    sb.Append(ImageInfoAsString(imageData));
                    imageData.Extracted = true;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds four lines: the artist, the full file path, the origin (empty if null), and a
        /// label such as "Auto Image (1200x800) Live". Line breaks in the title become spaces so
        /// that the label stays on one line.
        /// </summary>
        private string ImageInfoAsString(CachedImageInfo imageData)
        {
            StringBuilder resultString = new StringBuilder();
            resultString.AppendLine(Artist);
            resultString.AppendLine(Path.Combine(cacheFileDirectory, imageData.FileName));
            resultString.AppendLine(imageData.Origin ?? string.Empty);
            resultString.AppendLine(string.Format("Auto Image ({0}x{1}) {2}", imageData.Width, imageData.Height, (imageData.Title ?? string.Empty).Replace('\r', ' ').Replace('\n', ' ')));

            return resultString.ToString();
        }


        /// <summary>
        /// This is the only place that sets cacheFileDirectory, so a collection made with the
        /// public constructor has no directory.
        /// </summary>
        public static ArtistImageInfoCollection Create(string directory)
        {
            ArtistImageInfoCollection cache = new ArtistImageInfoCollection();

            cache.cacheFileDirectory = directory;

            return cache;
        }
    }
}
