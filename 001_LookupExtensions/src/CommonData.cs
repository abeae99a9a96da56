/*
 * Declares the COM-facing contract for the lookup extensions: result and image-format enums, plus
 * interfaces for preferences, logging, Discogs, Last.fm and MusicBrainz lookups, image loading,
 * request signing and a few helpers. Every type here is marked ComVisible, and each interface
 * carries a fixed Guid, so COM clients bind to it by that identifier rather than by .NET type. The
 * lookup and image-loader interfaces share one shape: an Init taking host, port, username and
 * password, a lookup or load call, and properties or getters that expose what was found as
 * ArtistInfo, AlbumInfo or ImageData.
 */
using System;

using System.Runtime.InteropServices;


namespace LookupExtensions
{
    /// <summary>
    /// Values are explicit because COM callers see this enum as plain integers, so renumbering a
    /// member changes what an existing caller receives. Success is zero, which means a caller
    /// testing for zero is testing for success.
    /// </summary>
    [ComVisible(true)]
    public enum LastFmArtistLookupResult
    {
        Success = 0,
        ArtistNotFound = 1,
        TemporarilyNotAvailable = 2,
        Error = 3
    }

    /// <summary>
    /// Unknown is zero, the default value of any enum field or variable of this type, so a format
    /// that was never assigned reads as Unknown.
    /// </summary>
    [ComVisible(true)]
    public enum ImageFileFormatType
    {
        Unknown = 0,
        Jpg = 1,
        Png = 2
    }




    /// <summary>
    /// The Guid is the identifier COM clients compile against, so changing it breaks existing
    /// callers. Position, size and minimum image dimensions are plain ints and the hide flag is a
    /// bool, so all of them marshal across COM without custom types.
    /// </summary>
    [ComVisible(true), Guid("96D76726-325D-419B-BDDE-2E009ABFC65C")]
    public interface ILookupPreferences
    {
        int FormSettingFilter { get; set; }
        int FormSettingMinImageWidth { get; set; }
        int FormSettingMinImageHeight { get; set; }
        int FormSettingLeft { get; set; }
        int FormSettingTop { get; set; }
        int FormSettingWidth { get; set; }
        int FormSettingHeight { get; set; }
        bool FormSettingHideWhenInCollection { get; set; }
    };


    [ComVisible(true), Guid("9C349D1E-3EB8-4F88-B55B-ED2E3CD5B029")]
    public interface ILogger
    {
        /// <summary>
        /// LogInfo and LogError take only text, so any directory or base name has to come through
        /// SetupLogging.
        /// </summary>
        void SetupLogging(string _logDirectory, string _baseName);
        void LogInfo(string logText);
        void LogError(string logText);
    };


    [ComVisible(true), Guid("F5C89BFB-1FEE-4887-AE54-1F346F47D07B")]
    public interface IDiscogsArtistLookup
    {
        void Init(string host, int port, string username, string password);
        /// <summary>
        /// The bool carries no detail about the outcome. LastLookupFailure and ArtistInfo are this
        /// interface's only other outputs.
        /// </summary>
        bool AutoLookupArtistInfo(string artist, string discogsId, bool readAlbumInfo, int maxImageCount, string imagePath, bool quietLookup);
        void ClearArtistImageIgnoreList();
        void AddToArtistImageIgnoreList(string imageOrigin);
        string LastLookupFailure { get; }
        ArtistInfo ArtistInfo { get; }
    };


    [ComVisible(true), Guid("52621036-D003-44D6-8B96-6C9C9B378B7E")]
    public interface IDiscogsLookup
    {
        void Init(string host, int port, string username, string password);
        AlbumInfo AlbumInfo { get; }
        bool AutoLookupAlbumInfo(string artist, string title, string discogsId, int imageCount);
        void LoadImages();
    };

    [ComVisible(true), Guid("B7A98F69-CCF2-41A5-BF66-5AD5D0CE0C4A")]
    public interface ILastFmArtistLookup
    {
        void Init(string host, int port, string username, string password);

        /// <summary>
        /// The similar-artist list comes back as one string through SimilarArtists rather than as
        /// an array. That keeps the COM signature to simple types.
        /// </summary>
        LastFmArtistLookupResult LookupSimilarArtists(string orgArtists, int maxSimilarPerArtist);
        string SimilarArtists { get; }
        /// <summary>
        /// Unlike the Discogs variant, this returns LastFmArtistLookupResult instead of a bool. A
        /// caller can therefore tell ArtistNotFound apart from TemporarilyNotAvailable and Error.
        /// </summary>
        LastFmArtistLookupResult AutoLookupArtistInfo(string artist, string musicBrainzId);
        void ClearArtistImageIgnoreList();
        void AddToArtistImageIgnoreList(string imageOrigin);
        string LastLookupFailure { get; }
        ArtistInfo ArtistInfo { get; }
    };


    [ComVisible(true), Guid("021908EB-8353-4d00-9002-13AFD942869D")]
    public interface ILastFmLookup
    {
        void Init(string host, int port, string username, string password);
        AlbumInfo AlbumInfo { get; }
        bool AutoLookupAlbumInfo(string artist, string title, string musicBrainzId, string moods);
        void LoadImages();
    };


    [ComVisible(true), Guid("B568D1E1-D7B0-4D27-9A7F-D5C42546A0BC")]
    public interface ILogFile
    {
        void Init(string path);
        void WriteLog(string text);
    };


    [ComVisible(true), Guid("A4E3A0FB-5126-49EA-8411-64BCAD5A674F")]
    public interface ISendKeysHelper
    {
        void SendKeys(string keys, IntPtr wnd);
    };


    [ComVisible(true), Guid("3B9BF83A-23CC-418b-A290-FD94AECA2388")]
    public interface IImageData
    {
        string Reference { get; }
        string Title { get; }
        string Origin { get; }
        /// <summary>
        /// Image holds raw bytes, and ImageFileFormat says whether they are Jpg or Png, or Unknown
        /// otherwise.
        /// </summary>
        byte[] Image { get; }
        ImageFileFormatType ImageFileFormat { get; }
    };


    [ComVisible(true), Guid("2A2BC189-CA04-4CA1-93CA-C281F51105CD")]
    public interface IImageLoader
    {
        void Init(string host, int port, string username, string password);
        void LoadImage(string url);
        /// <summary>
        /// GetImageData takes no argument, so whatever it returns comes from state held by the
        /// loader, such as an earlier LoadImage. It returns the concrete ImageData class, not
        /// IImageData.
        /// </summary>
        ImageData GetImageData();
    };


    [ComVisible(true), Guid("0FFD9EF7-D9C0-482d-B341-87F33113C515")]
    public interface ITrackInfo
    {
        int CdIndex { get; }
        string Title { get; }
        string Artist { get; }
        string Composer { get; }
        string Conductor { get; }
        string Orchestra { get; }
        string Moods { get; }
        string Comment { get; }
        string Language { get; }
        int Rating { get; }
        int Duration { get; }
    };


    [ComVisible(true), Guid("002D820F-C49C-4866-A66B-46851C08DA44")]
    public interface IMusicBrainzLookup
    {
        void Init(string host, int port, string username, string password);
        AlbumInfo AlbumInfo { get; }
        bool AutoLookupAlbumInfo(string artist, string title, string musicBrainzId, int imageCount, bool infoAndTrackRequested);
        void LoadImages();
    };





    [ComVisible(true), Guid("A3D70192-6897-4ee5-8A68-6E8DF004929F")]
    public interface ISignedRequestHelper
    {
        void Init(string awsAccessKeyId, string awsSecretKey);
        /// <summary>
        /// Init is the only member through which this interface receives the key pair. Sign takes
        /// the destination and the query string separately.
        /// </summary>
        string Sign(string destination, string queryString);
    };

    [ComVisible(true), Guid("400CC6A9-33B4-4C90-AB55-2CAC712D33E0")]
    public interface ICyroTra
    {
        string SanitizeCategoryString(string src, bool allowMultipleItems);
    }

    [ComVisible(true), Guid("8E8E6CAC-FC59-475C-8A32-A4FDA891B8E7")]
    public interface IFileDragHelper
    {
        /// <summary>
        /// Files are added one call at a time, and Execute takes no arguments, so it acts on
        /// whatever was added before it.
        /// </summary>
        void AddFile(string file);
        void Execute();
    }

}
