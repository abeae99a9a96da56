using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// COM interface identity; changing this Guid or the member order breaks existing COM clients.
  /// </summary>
  [Guid("658B1EBD-6AFE-4b9c-9E02-15D5A10BF319")]
  public interface IAmgLookup
  {
    /// <summary>
    /// Must be called before any lookup method, which use the HTTP helper created here.
    /// </summary>
    void Init(string host, int port, string username, string password);
    /// <summary>
    /// Holds the result of the most recent automatic lookup by artist and title; it stays null
    /// until one has run.
    /// </summary>
    AlbumInfo AlbumInfo { get; }

    /// <summary>
    /// Performs a AMG album automatic lookup for a given artist and title.
    /// </summary>
    /// <param name="artist"></param>
    /// <param name="title"></param>
    /// <returns></returns>
    bool AutoLookupByArtistAndTitle(string artist, string title);

    /// <summary>
    /// Returna a number of result titles for a given artist and title for manual selection.
    /// </summary>
    /// <param name="artist"></param>
    /// <param name="title"></param>
    /// <returns></returns>
    bool ManualLookupByArtistAndTitle(string artist, string title);

    /// <summary>
    /// Performs an automatic lookup of an album by its AMG id.
    /// </summary>
    /// <param name="amgId"></param>
    /// <returns></returns>
    bool AutoLookupByAmgId(string amgId);


  }
}
