/*
 * Declares the COM-visible database layer. It has a Setup taking a base path and a source path, an
 * import flag with a completion call, ReadAll and CleanAll, and a count plus an index getter for
 * each record type instead of collections. Each record type also has Write and Delete methods, and
 * every one of them reports success as a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
    [ComVisible(true), Guid("71EFB14B-26AE-4F0F-BB45-2AF2849AAF5D")]
    public interface IDbReaderWriter
    {
        bool Setup(string basePathName, string sourcePathName);
        bool NeedsImporting { get; }
        void ImportingFinished();


        void ReadAll();
        void CleanAll();
        int AlbumCount { get; }
        IAlbumDto GetAlbum(int index);
        int ArtistCount { get; }
        IArtistDto GetArtist(int index);
        int CategoryCount { get; }
        ICategoryDto GetCategory(int index);
        int CollectionCount { get; }
        ICollectionDto GetCollection(int index);
        int PlaylistCount { get; }
        IPlaylistDto GetPlaylist(int index);



        /// <summary>
        /// includeTracks and includeImages choose whether the album's child lists are written along
        /// with it. WriteArtist and WriteCategory offer the same choice for images, while
        /// WriteTrack writes one track on its own.
        /// </summary>
        bool WriteAlbum(IAlbumDto albumData, bool includeTracks, bool includeImages);
        /// <summary>
        /// Deletes take only the integer id, not the record.
        /// </summary>
        bool DeleteAlbum(int albumId);
        bool WriteTrack(ITrackDto trackData);

        bool WriteArtist(IArtistDto artistData, bool includeImages);
        bool DeleteArtist(int artistId);

        bool WriteCategory(ICategoryDto categoryData, bool includeImages);
        bool DeleteCategory(int categoryId);

        bool WriteCollection(ICollectionDto collectionData);
        bool DeleteCollection(int collectionId);

        bool WritePlaylist(IPlaylistDto playlistData);
        bool DeletePlaylist(int playlistId);

    }



}
