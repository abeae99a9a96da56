/*
 * One track's identity and display data: reference, album id, number, name, artist, album,
 * duration text, thumbnail, comment, playing flag.
 */
namespace VisualizationExtensions.WebController.Models
{
    public class TrackModel
    {
        /// <summary>
        /// Internal setters: only this assembly can assign these values; other assemblies can only
        /// read them.
        /// </summary>
        public string Reference { get; internal set; }
        public int AlbumId { get; internal set; }
        public int Number { get; internal set; }
        public string Name { get; internal set; }
        public string ArtistName { get; internal set; }
        public string AlbumTitle { get; internal set; }
        public string SongDuration { get; internal set; }
        public string ThumbnailFile { get; internal set; }
        public string Comment { get; internal set; }
        public bool IsPlaying { get; internal set; }
    }
}
