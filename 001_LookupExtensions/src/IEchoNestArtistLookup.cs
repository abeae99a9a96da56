using System;
using System.Runtime.InteropServices;

namespace LookupExtensions
{
  /// <summary>
  /// COM interface identity; changing this Guid or the member order breaks existing COM clients.
  /// </summary>
  [Guid("05FDAB4B-8D2A-4FAB-A948-EA2869CE5FA7")]
  public interface IEchoNestArtistLookup
  {
    /// <summary>
    /// Must be called first; the apiKey is sent with every service request.
    /// </summary>
    void Init(string host, int port, string username, string password, string apiKey);

    /// <summary>
    /// Initializes ArtistInfo.
    /// Query EchoNest metadata API.
    /// Fills ArtistInfo structure with name, MusicBrainz id, urls, genre, biography, country and years active if the artist could be found.
    /// 
    /// For more info see: http://developer.echonest.com/
    /// 
    /// Note: AutoLookupArtistInfo gets info from single artist page (all available information);
    /// GetArtistImages gets  images from images gallery page (many pic results)
    /// 
    /// </summary>
    /// <returns>returns true if successfull, otherwise false.</returns>
    bool AutoLookupArtistInfo(string artist, string musicBrainzId, bool readArtistInfo, int maxImageCount, string imagePath, bool quietLookup);

    void ClearArtistImageIgnoreList();
    void AddToArtistImageIgnoreList(string imageOrigin);

    /// <summary>
    /// Empty after a successful lookup; otherwise holds the service status message or the exception
    /// text.
    /// </summary>
    string LastLookupFailure { get; }

    /// <summary>
    /// Both values are refreshed from each service response, so they are meaningful only after a
    /// request.
    /// </summary>
    int RequestLimit { get; }
    int RequestLimitRemaining { get; }
    ArtistInfo ArtistInfo { get; }
  }
}
