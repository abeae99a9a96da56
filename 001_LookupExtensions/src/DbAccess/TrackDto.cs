/*
 * COM-visible data carrier for one track row, exposed to COM through ITrackDto. AlbumId is a plain
 * property that holds the owning album's id. AlbumDto.AddTrack does not set AlbumId, so callers
 * must fill it in themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace LookupExtensions.DbAccess
{
  /// <summary>
  /// ClassInterfaceType.None means COM callers use only the ITrackDto interface. The fixed Guid
  /// keeps the class identifier stable when the class is registered.
  /// </summary>
  [ComVisible(true)]
	[Guid("FF724CFF-9F4B-4E8C-B38E-7B2B93E86DD5")]
	[ClassInterface(ClassInterfaceType.None)]
	public class TrackDto : ITrackDto
  {
    public int TrackId { get; set; }
    public int AlbumId { get; set; }
    public int TrackIndex { get; set; }
    public int CdNr { get; set; }
    public string Title { get; set; }
    public string Artist { get; set; }
    public string Composer { get; set; }
    public string Conductor { get; set; }
    public string Orchestra { get; set; }
    public string Language { get; set; }
    public int Rating { get; set; }
    public string Comment { get; set; }
    public string FileName { get; set; }
    public int Length { get; set; }
    public int StartTime { get; set; }
    public int EndTime { get; set; }
    public int CueFileIndex { get; set; }
    public int OfficialTrackNr { get; set; }
    public double ReplayGain { get; set; }
    public double PeakValue { get; set; }
    public int Bitrate { get; set; }
    public DateTime DatePlayed { get; set; }
    public int PlayCount { get; set; }
  }
}
