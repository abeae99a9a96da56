/*
 * Defines COM-visible data-transfer interfaces for the records the database layer reads and
 * writes: playlists, collections, categories, artists, albums, tracks and images. Each record is a
 * set of get/set properties built from ints, strings, doubles, bools and DateTime, which marshal
 * to COM directly. A record that owns child items exposes them twice. One route is a List marked
 * ComVisible(false), because generic types cannot be exposed to COM. The other is a count, an
 * index getter and an add method that COM clients use instead. Albums own both tracks and images,
 * while artists and categories own only images.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
    [ComVisible(true), Guid("4E5CA605-58F9-42EA-8B68-D6F0F4348FE5")]
    public interface IPlaylistDto
    {
        int PlaylistId { get; set; }
        int PlaylistType { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Tracks is a single string, not a list of TrackDto.
        /// </summary>
        string Tracks { get; set; }
    }


    [ComVisible(true), Guid("43E01B4B-D703-4B0F-BC69-65C44C545E9A")]
    public interface ICollectionDto
    {
        int CollectionId { get; set; }
        int ItemType { get; set; }
        string Name { get; set; }
        /// <summary>
        /// As with playlists, the collection contents are held in one string.
        /// </summary>
        string Collection { get; set; }
    }


    [ComVisible(true), Guid("EC07CE70-BE77-49C2-967F-BAA17ABFD123")]
    public interface ICategoryDto
    {
        int CategoryId { get; set; }
        int CategoryType { get; set; }
        string Name { get; set; }
        int Order { get; set; }
        DateTime DateAdded { get; set; }
        int ImageCount { get; }
        ImageDto GetImage(int index);
        void AddImage(ImageDto image);

        /// <summary>
        /// This List is hidden from COM because it is generic. .NET callers can use it directly,
        /// while COM callers go through ImageCount, GetImage and AddImage, so AddImage is their
        /// only way to add an image.
        /// </summary>
        [ComVisible(false)]
        List<ImageDto> Images { get; }
    }


    [ComVisible(true), Guid("951B51B0-FFBE-4FAD-A08A-CACEB782567E")]
    public interface IArtistDto
    {
        int ArtistId { get; set; }
        string Name { get; set; }
        string SortName { get; set; }
        int ArtistGroupType { get; set; }
        string Language { get; set; }
        string Country { get; set; }
        string Genre { get; set; }
        string LastFmUrl { get; set; }
        string WikipediaUrl { get; set; }
        DateTime DateAdded { get; set; }
        /// <summary>
        /// These dates are non-nullable DateTime, so an unknown date cannot be null and has to be
        /// stored as some sentinel DateTime value.
        /// </summary>
        DateTime BornFormed { get; set; }
        DateTime DiedDisbanded { get; set; }
        DateTime ImagesUpdated { get; set; }
        DateTime BiographyUpdated { get; set; }

        string Biography { get; set; }
        /// <summary>
        /// External identifiers are kept as strings on artists.
        /// </summary>
        string DiscogsId { get; set; }
        string MusicBrainzId { get; set; }

        int ImageCount { get; }
        ImageDto GetImage(int index);
        void AddImage(ImageDto image);

        [ComVisible(false)]
        List<ImageDto> Images { get; }
    }


    [ComVisible(true), Guid("A1893678-B9B4-4276-A06C-F8D17D396453")]
    public interface IAlbumDto
    {
        int AlbumId { get; set; }
        string Title { get; set; }
        string Artist { get; set; }
        string Composer { get; set; }
        string Conductor { get; set; }
        string Orchestra { get; set; }
        bool CachingEnabled { get; set; }
        bool IsTrackCollection { get; set; }
        bool IsRadio { get; set; }
        DateTime DateAdded { get; set; }
        DateTime DatePlayed { get; set; }
        string FrontCover { get; set; }
        DateTime ReleaseDate { get; set; }
        int MediaType { get; set; }
        string AlbumType { get; set; }
        string Genre { get; set; }
        string Period { get; set; }       
        string Language { get; set; }
        int Rating { get; set; }
        string Comment { get; set; }
        string Tags { get; set; }
        string Moods { get; set; }
        string Label { get; set; }
        string CatalogNumber { get; set; }
        /// <summary>
        /// These are spelled MusicBrainzID and DiscogsID, unlike IArtistDto's MusicBrainzId and
        /// DiscogsId. Code mapping between the two interfaces must use each interface's own
        /// spelling.
        /// </summary>
        string MusicBrainzID { get; set; }
        string DiscogsID { get; set; }
        string UserAlbumID { get; set; }
        string UserArchiveID { get; set; }
        /// <summary>
        /// ReplayGain and PeakValue are doubles here and on ITrackDto alike.
        /// </summary>
        double ReplayGain { get; set; }
        double PeakValue { get; set; }
        /// <summary>
        /// CddbIDs is plural but is held in one string.
        /// </summary>
        string CddbIDs { get; set; }


        /// <summary>
        /// TrackCount is read-only. COM callers add tracks through AddTrack and read them by index
        /// through GetTrack, because Tracks below is hidden from COM.
        /// </summary>
        int TrackCount { get;  }
        TrackDto GetTrack(int index);
        void AddTrack(TrackDto track);

        [ComVisible(false)]
        List<TrackDto> Tracks { get; }

        int ImageCount { get; }
        ImageDto GetImage(int index);
        void AddImage(ImageDto image);

        [ComVisible(false)]
        List<ImageDto> Images { get; }
    }


    [ComVisible(true), Guid("8BB9E97E-5AD6-41DB-98F2-DDC0ADEC0C5C")]
    public interface ITrackDto
    {
        int TrackId { get; set; }
        /// <summary>
        /// AlbumId ties a track to its album, matching the int type of IAlbumDto.AlbumId.
        /// </summary>
        int AlbumId { get; set; }
        int TrackIndex { get; set; }
        int CdNr { get; set; }
        string Title { get; set; }
        string Artist { get; set; }
        string Composer { get; set; }
        string Conductor { get; set; }
        string Orchestra { get; set; }
        string Language { get; set; }
        int Rating { get; set; }
        string Comment { get; set; }
        string FileName { get; set; }
        int Length { get; set; }
        int StartTime { get; set; }
        int EndTime { get; set; }
        int CueFileIndex { get; set; }
        int OfficialTrackNr { get; set; }
        double ReplayGain { get; set; }
        double PeakValue { get; set; }
        int Bitrate { get; set; }      
        DateTime DatePlayed { get; set; }
        int PlayCount { get; set; }
    }


    [ComVisible(true), Guid("07DDBD14-E4C0-4FA5-8D5C-AC15FD96CE54")]
    public interface IImageDto
    {
        int ImageId { get; set; }
        /// <summary>
        /// An image refers to its owner through the ItemType and ItemId pair rather than through a
        /// typed reference.
        /// </summary>
        int ItemType { get; set; }
        int ItemId { get; set; }
        string FileRef { get; set; }
        string Origin { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Deletion is a flag on the record, so an image marked deleted can still travel in an
        /// owner's image list.
        /// </summary>
        bool IsDeleted { get; set; }
    }


}
