/*
 * A plain data holder of eleven auto-properties with no checks: strings stay null and numbers zero
 * until set. ClassInterfaceType.None exposes it to COM only through ITrackInfo, so the host sees
 * just that interface's members.
 */
using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// One track of an album lookup, read by the host through ITrackInfo.
  /// </summary>
  [ComVisible(true)]
  [Guid("DE70B544-54A2-4C1E-9026-A0A9E241F212")]
  [ClassInterface(ClassInterfaceType.None)]
  public class TrackInfo : ITrackInfo
  {
    public int CdIndex { get; set; }
    public string Title { get; set; }
    public string Artist { get; set; }
    public string Composer { get; set; }
    public string Conductor { get; set; }
    public string Orchestra { get; set; }
    public string Moods { get; set; }
    public string Comment { get; set; }
    public string Language { get; set; }
    public int Rating { get; set; }
    public int Duration { get; set; }
  }
}
