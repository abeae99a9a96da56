/*
 * Loads the tables of an Access (Jet) database file into static arrays of DTOs and writes single
 * records back, through a COM-visible class. Setup must run first, because it builds the
 * connection string that every read and write uses to open a fresh OleDbConnection. ReadAll fills
 * albums, attaches tracks and images to their owners, and loads artists, categories, collections
 * and playlists; callers page through each set by count and index. Each write checks whether the
 * record's id exists, then updates or inserts through DbWriters, optionally syncing child tracks
 * and images; writes and deletes never change the cached arrays.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;


namespace LookupExtensions.DbAccess
{
  /// <summary>
  /// Registered for COM with a fixed GUID and no generated class interface, so COM clients work
  /// with it through IDbReaderWriter.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  [System.Runtime.InteropServices.Guid("AA525FE5-F4CE-4288-9F7D-B29F67AF48D4")]
  [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
  public class DbReaderWriter : IDbReaderWriter
  {
    #region Private members

    /// <summary>
    /// File name used both in the template folder and in the working folder; Setup copies it from
    /// the one to the other unchanged.
    /// </summary>
    private const string cDbFileName = "ValneVelDb.mdb";

    /// <summary>
    /// Every field here is static, so all instances, including ones COM creates directly, share one
    /// connection string and one loaded data set.
    /// </summary>
    private static string _basePathName;
    
    /// <summary>
    /// Null until Setup runs, and every read and write opens its connection with it, so Setup has
    /// to be called first.
    /// </summary>
    private static string _connectionString;

    /// <summary>
    /// The arrays start empty rather than null so the count properties return 0 before ReadAll and
    /// after CleanAll.
    /// </summary>
    private static AlbumDto[] _albums = new AlbumDto[0];

    private static ArtistDto[] _artists = new ArtistDto[0];

    private static CategoryDto[] _categories = new CategoryDto[0];

    private static CollectionDto[] _collections = new CollectionDto[0];

    private static PlaylistDto[] _playlists = new PlaylistDto[0];

    /// <summary>
    /// Set only by Setup when it copies a fresh database, and cleared only by ImportingFinished.
    /// </summary>
    private static bool _needsImporting = false;

    #endregion

    #region Instance

    private static DbReaderWriter _instance;

    /// <summary>
    /// Created on first access; instances made through the implicit public constructor see the same
    /// static data as this one.
    /// </summary>
    public static DbReaderWriter Instance => _instance ?? (_instance = new DbReaderWriter());

    #endregion
    

    public string ConnectionString => _connectionString;


    #region Albums

    /// <summary>
    /// Count() on an array returns its length; the value is 0 until ReadAlbumData has run.
    /// </summary>
    public int AlbumCount => _albums.Count();

    /// <summary>
    /// Index must lie in 0..AlbumCount-1, otherwise the array access throws
    /// IndexOutOfRangeException.
    /// </summary>
    public IAlbumDto GetAlbum(int index)
    {
      return _albums[index];
    }

    #endregion


    #region Artists

    /// <summary>
    /// Same count-and-index pattern as albums, over the array ReadArtistData fills; the category,
    /// collection and playlist pairs below work the same way.
    /// </summary>
    public int ArtistCount => _artists.Count();

    public IArtistDto GetArtist(int index)
    {
      return _artists[index];
    }

    #endregion


    #region Categories

    public int CategoryCount => _categories.Count();

    public ICategoryDto GetCategory(int index)
    {
      return _categories[index];
    }

    #endregion


    #region Collections

    public int CollectionCount => _collections.Count();

    public ICollectionDto GetCollection(int index)
    {
      return _collections[index];
    }

    #endregion


    #region Playlists

    public int PlaylistCount => _playlists.Count();

    public IPlaylistDto GetPlaylist(int index)
    {
      return _playlists[index];
    }

    #endregion

    public string BasePathName => _basePathName;


    #region Public methods

    /// <summary>
    /// Points the store at ValneVelDb.mdb under basePathName. If that file does not exist yet,
    /// it copies the template of the same name from sourcePathName and flags the data for import.
    /// An existing file is never overwritten. Returns false only when creating the folder or
    /// copying throws; the base path and connection string are set even then.
    /// </summary>
    public bool Setup(string basePathName, string sourcePathName)
    {
      _basePathName = basePathName;
      // For example, basePathName "Lib" gives "Lib\ValneVelDb.mdb".
      string tMdbLocation = Path.Combine(basePathName, cDbFileName);
      // The Jet 4.0 OLE DB provider is the one that opens .mdb files.
      _connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0; Data Source={0};", tMdbLocation);

      try
      {
        if (!File.Exists(tMdbLocation))
        {
          // CreateDirectory does nothing if the folder already exists, and File.Copy needs the
          // target folder to be present.
          Directory.CreateDirectory(Path.GetDirectoryName(tMdbLocation));
          // If the template is missing from sourcePathName, File.Copy throws and _needsImporting
          // stays unchanged.
          File.Copy(Path.Combine(sourcePathName, cDbFileName), tMdbLocation);
          _needsImporting = true;
        }
      }
      catch (Exception ex)
      {
        // Only the exception message is logged, not its stack trace.
        Log.Error("Exception in DbReaderWriter::Setup. Exception: " + ex.Message);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Order matters: ReadTrackData needs albums loaded, and ReadImageData needs albums, artists
    /// and categories, because both build id lookups from those arrays.
    /// </summary>
    public void ReadAll()
    {
      // One try covers all reads, so an exception skips the remaining reads; sets read earlier
      // stay loaded, and later sets keep their previous contents.
      try
      {
        ReadAlbumData();
        ReadTrackData();
        ReadArtistData();
        ReadCategoryData();
        ReadImageData();
        ReadCollectionData();
        ReadPlaylistData();
      }
      catch (Exception ex)
      {
        // The whole exception is logged, and the caller gets no sign that the read failed.
        Log.Error(string.Format("Error reading data from database. Exception: {0}", ex));
      }
    }

    /// <summary>
    /// Tracks and images live inside the album, artist and category objects, so they go with them;
    /// connection string, base path and import flag are untouched.
    /// </summary>
    public void CleanAll()
    {
      _albums = new AlbumDto[0];
      _artists = new ArtistDto[0];
      _categories = new CategoryDto[0];
      _collections = new CollectionDto[0];
      _playlists = new PlaylistDto[0];
    }
    #endregion

    #region Data read/write specific

    public void ReadAlbumData()
    {
      // Get Albums
      List<AlbumDto> tAlbumDataList = new List<AlbumDto>();
      // Each read opens its own connection, reads the whole table, and replaces the cached array
      // only after the last row, so a failure midway leaves the old array in place.
      using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
        OleDbCommand tCommandA = new OleDbCommand("SELECT * FROM Album", tConnection);
        tConnection.Open();
        OleDbDataReader tReaderA = tCommandA.ExecuteReader();
        while (tReaderA.Read())
        {
          // Columns are read by name and cast directly; a DBNull in any of them throws
          // InvalidCastException and ends the read. The casts fix the expected types: Int16 for
          // MediaType and Rating, double for ReplayGain and PeakValue.
          AlbumDto tAlbumData = new AlbumDto {
            AlbumId = (int) tReaderA["AlbumId"],
            Title = (String) tReaderA["Title"],
            Artist = (String) tReaderA["Artist"],
            Composer = (string) tReaderA["Composer"],
            Conductor = (string) tReaderA["Conductor"],
            Orchestra = (string) tReaderA["Orchestra"],
            CachingEnabled = (bool) tReaderA["CachingEnabled"],
            IsTrackCollection = (bool) tReaderA["IsTrackCollection"],
            IsRadio = (bool) tReaderA["IsRadio"],
            DateAdded = (DateTime) tReaderA["DateAdded"],
            DatePlayed = (DateTime) tReaderA["DatePlayed"],
            FrontCover = (string) tReaderA["FrontCover"],
            ReleaseDate = (DateTime) tReaderA["ReleaseDate"],
            MediaType = (Int16) tReaderA["MediaType"],
            AlbumType = (String) tReaderA["AlbumType"],
            Genre = (String) tReaderA["Genre"],
            Period = (String) tReaderA["Period"],
            Language = (String) tReaderA["Language"],
            Rating = (Int16) tReaderA["Rating"],
            Comment = (String) tReaderA["Comment"],
            Tags = (String) tReaderA["Tags"],
            Moods = (String) tReaderA["Moods"],
            Label = (String) tReaderA["Label"],
            CatalogNumber = (String) tReaderA["CatalogNumber"],
            MusicBrainzID = (String) tReaderA["MusicBrainzID"],
            DiscogsID = (string) tReaderA["DiscogsID"],
            UserAlbumID = (string) tReaderA["UserAlbumID"],
            UserArchiveID = (string) tReaderA["UserArchiveID"],
            ReplayGain = (double) tReaderA["ReplayGain"],
            PeakValue = (double) tReaderA["PeakValue"],
            CddbIDs = (string) tReaderA["CddbIDs"]
          };
          tAlbumDataList.Add(tAlbumData);
        }
        tReaderA.Close();
      }
      _albums = tAlbumDataList.ToArray();
    }

    public void ReadTrackData()
    {
      // Built from the albums already in memory; ToDictionary throws ArgumentException if two
      // albums share an AlbumId.
      var tAlbumDict = _albums.ToDictionary(x => x.AlbumId);
      using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
        OleDbCommand tCommandA = new OleDbCommand("SELECT * FROM AlbumTrack", tConnection);
        tConnection.Open();
        OleDbDataReader tReaderA = tCommandA.ExecuteReader();
        while (tReaderA.Read())
        {
          // The same direct casts apply: TrackIndex and CdNr must be Int16, Length and the times
          // Int32.
          TrackDto tTrackData = new TrackDto {
            TrackId = (int) tReaderA["TrackId"],
            AlbumId = (int) tReaderA["AlbumId"],
            TrackIndex = (Int16) tReaderA["TrackIndex"],
            CdNr = (Int16) tReaderA["CdNr"],
            Title = (string) tReaderA["Title"],
            Artist = (string) tReaderA["Artist"],
            Composer = (string) tReaderA["Composer"],
            Conductor = (string) tReaderA["Conductor"],
            Orchestra = (string) tReaderA["Orchestra"],
            Language = (string) tReaderA["Language"],
            Rating = (Int16) tReaderA["Rating"],
            Comment = (string) tReaderA["Comment"],
            FileName = (string) tReaderA["FileName"],
            Length = (int) tReaderA["Length"],
            StartTime = (int) tReaderA["StartTime"],
            EndTime = (int) tReaderA["EndTime"],
            CueFileIndex = (Int16) tReaderA["CueFileIndex"],
            OfficialTrackNr = (Int16) tReaderA["OfficialTrackNr"],
            ReplayGain = (double) tReaderA["ReplayGain"],
            PeakValue = (double) tReaderA["PeakValue"],
            Bitrate = (Int16) tReaderA["Bitrate"],
            DatePlayed = (DateTime) tReaderA["DatePlayed"],
            PlayCount = (int) tReaderA["PlayCount"]
          };

          AlbumDto tAlbum;
          // A track whose AlbumId matches no loaded album is read and then dropped.
          if (tAlbumDict.TryGetValue(tTrackData.AlbumId, out tAlbum)) {
            // Appends to the album's list, so running this twice on the same album objects adds
            // every track twice; ReadAll avoids that by reading albums fresh just before.
            tAlbum.Tracks.Add(tTrackData);
          }
        }
        tReaderA.Close();
      }
      
      // Sort Tracks
      foreach (var tAlbum in tAlbumDict.Values)
      {
        // Orders by disc, then by position on it: tracks (CdNr 2, TrackIndex 1), (1, 3), (1, 1)
        // become (1, 1), (1, 3), (2, 1). OrderBy is stable, so equal keys keep read order.
        tAlbum.Tracks = tAlbum.Tracks.OrderBy(x => x.CdNr).ThenBy(x => x.TrackIndex).ToList();
      }
    }

    public void ReadArtistData()
    {
      // Get Artist
      List<ArtistDto> tArtistDataList = new List<ArtistDto>();
      using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
        OleDbCommand tCommandA = new OleDbCommand("SELECT * FROM Artist", tConnection);
        tConnection.Open();
        OleDbDataReader tReaderA = tCommandA.ExecuteReader();
        while (tReaderA.Read()) {
          // Date columns such as BornFormed and DiedDisbanded are cast to DateTime, so each row
          // needs a value in every one of them.
          ArtistDto tArtistData = new ArtistDto {
            ArtistId = (int) tReaderA["ArtistId"],
            Name = (string) tReaderA["Name"],
            SortName = (string) tReaderA["SortName"],
            ArtistGroupType = (Int16) tReaderA["ArtistGroupType"],
            Language = (string) tReaderA["Language"],
            Country = (string) tReaderA["Country"],
            Genre = (string) tReaderA["Genre"],
            LastFmUrl = (string) tReaderA["LastFmUrl"],
            WikipediaUrl = (string) tReaderA["WikipediaUrl"],
            DateAdded = (DateTime) tReaderA["DateAdded"],
            BornFormed = (DateTime) tReaderA["BornFormed"],
            DiedDisbanded = (DateTime) tReaderA["DiedDisbanded"],
            ImagesUpdated = (DateTime) tReaderA["ImagesUpdated"],
            BiographyUpdated = (DateTime) tReaderA["BiographyUpdated"],
            Biography = (string) tReaderA["Biography"],
            MusicBrainzId = (string) tReaderA["MusicBrainzId"],
            DiscogsId = (string) tReaderA["DiscogsId"]
          };
          tArtistDataList.Add(tArtistData);
        }
        tReaderA.Close();
      }
      _artists = tArtistDataList.ToArray();
    }

    public void ReadCategoryData()
    {
      // Get Categories
      List<CategoryDto> tCategoryDataList = new List<CategoryDto>();
      using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
        OleDbCommand tCommandA = new OleDbCommand("SELECT * FROM Category", tConnection);
        tConnection.Open();
        OleDbDataReader tReaderA = tCommandA.ExecuteReader();
        while (tReaderA.Read()) {
          // Category rows carry no child data at this point; their images are attached later by
          // ReadImageData.
          CategoryDto tCategoryData = new CategoryDto {
            CategoryId = (int) tReaderA["CategoryId"],
            CategoryType = (Int16) tReaderA["CategoryType"],
            Name = (string) tReaderA["Name"],
            DateAdded = (DateTime) tReaderA["DateAdded"],
            Order = (int) tReaderA["Order"]
          };
          tCategoryDataList.Add(tCategoryData);
        }
        tReaderA.Close();
      }
      _categories = tCategoryDataList.ToArray();
    }

    public void ReadImageData()
    {
      // Get Images
      
      var tAlbumDict = _albums.ToDictionary(x => x.AlbumId);
      var tArtistDict = _artists.ToDictionary(x => x.ArtistId);
      var tCategoryDict = _categories.ToDictionary(x => x.CategoryId);

      using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
        OleDbCommand tCommandA = new OleDbCommand("SELECT * FROM [Image]", tConnection);
        tConnection.Open();
        OleDbDataReader tReaderA = tCommandA.ExecuteReader();
        while (tReaderA.Read()) {
          // Images are kept in no array of their own; each exists only on the owner it is attached
          // to.
          ImageDto tImageData = new ImageDto {
            ImageId = (int) tReaderA["ImageId"],
            ItemType = (Int16) tReaderA["ItemType"],
            ItemId = (int) tReaderA["ItemId"],
            FileRef = (string) tReaderA["FileRef"],
            IsDeleted = (bool) tReaderA["IsDeleted"],
            Origin = (string) tReaderA["Origin"],
            Description = (string) tReaderA["Description"]
          };

          // ItemType picks the owner set and ItemId the owner; an image whose type matches none of
          // the three cases, or whose owner was not loaded, is dropped.
          switch (tImageData.ItemType) {
            case (int) ImageDto.ImageItemType.Album: {
              AlbumDto tAlbum;
              if (tAlbumDict.TryGetValue(tImageData.ItemId, out tAlbum)) {
                tAlbum.Images.Add(tImageData);
              }
              break;
            }
            case (int) ImageDto.ImageItemType.Artist: {
              ArtistDto tArtist;
              if (tArtistDict.TryGetValue(tImageData.ItemId, out tArtist)) {
                tArtist.Images.Add(tImageData);
              }
              break;
            }
            case (int) ImageDto.ImageItemType.Category: {
              CategoryDto tCategory;
              if (tCategoryDict.TryGetValue(tImageData.ItemId, out tCategory)) {
                tCategory.Images.Add(tImageData);
              }
              break;
            }
          }
        }
        tReaderA.Close();
      }
    }

    public void ReadCollectionData()
    {
      List<CollectionDto> tCollectionDataList = new List<CollectionDto>();
      using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
        OleDbCommand tCommandA = new OleDbCommand("SELECT * FROM Collection", tConnection);
        tConnection.Open();
        OleDbDataReader tReaderA = tCommandA.ExecuteReader();
        while (tReaderA.Read()) {
          // A collection's contents come from a single string column, not from a child table.
          CollectionDto tCollectionData = new CollectionDto {
            CollectionId = (int) tReaderA["CollectionId"],
            ItemType = (Int16) tReaderA["ItemType"],
            Name = (string) tReaderA["Name"],
            Collection = (string) tReaderA["Collection"]
          };
          tCollectionDataList.Add(tCollectionData);
        }
        tReaderA.Close();
      }
      _collections = tCollectionDataList.ToArray();
    }

    public void ReadPlaylistData()
    {
      List<PlaylistDto> tPlaylistDataList = new List<PlaylistDto>();
      using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
        OleDbCommand tCommandA = new OleDbCommand("SELECT * FROM Playlist", tConnection);
        tConnection.Open();
        OleDbDataReader tReaderA = tCommandA.ExecuteReader();
        while (tReaderA.Read()) {
          // Tracks is one string column here, unlike the track list an album holds.
          PlaylistDto tPlaylistData = new PlaylistDto {
            PlaylistId = (int) tReaderA["PlaylistId"],
            PlaylistType = (Int16) tReaderA["PlaylistType"],
            Name = (string) tReaderA["Name"],
            Tracks = (string) tReaderA["Tracks"]
          };
          tPlaylistDataList.Add(tPlaylistData);
        }
        tReaderA.Close();
      }
      _playlists = tPlaylistDataList.ToArray();
    }

    /// <summary>
    /// Runs all steps on one connection without a transaction, so steps done before an exception
    /// stay written. Any exception is logged with the album's id and title and turns into false.
    /// </summary>
    public bool WriteAlbum(IAlbumDto albumData, bool includeTracks, bool includeImages)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();
          
          // OleDb binds parameters by position, not by name, so the parameter only has to be added
          // in the order its placeholder appears.
          OleDbCommand tCommand = new OleDbCommand("SELECT * FROM Album WHERE AlbumId = @AlbumId", tConnection);
          tCommand.Parameters.AddWithValue("@AlbumId", albumData.AlbumId);
          OleDbDataReader tReader = tCommand.ExecuteReader();
          // Only whether a row exists is used; the reader is closed because the same connection
          // runs the next command.
          var tHasRows = tReader.HasRows;
          tReader.Close();

          if (tHasRows) {
            DbWriters.UpdateAlbum(albumData, tConnection);
          }
          else
          {
            DbWriters.InsertAlbum(albumData, tConnection);
            // Copies albumData.AlbumId, as it stands after InsertAlbum, onto every track and image
            // so the child rows written below point to this album.
            foreach (TrackDto tTrackDto in albumData.Tracks)
            {
              tTrackDto.AlbumId = albumData.AlbumId;
            }
            foreach (ImageDto tImage in albumData.Images)
            {
              tImage.ItemId = albumData.AlbumId;
            }
          }

          if (includeTracks) {
            tCommand = new OleDbCommand("SELECT * FROM AlbumTrack WHERE AlbumId = @AlbumId", tConnection);
            tCommand.Parameters.AddWithValue("@AlbumId", albumData.AlbumId);
            tReader = tCommand.ExecuteReader();
            var tExistingTrackIds = new List<int>();
            while (tReader.Read())
            {
              // Takes the first column of SELECT * as the track id, so this relies on TrackId
              // being the table's first column and an Int32.
              tExistingTrackIds.Add(tReader.GetInt32(0));
            }
            tReader.Close();
            // Example: stored ids 4, 5, 6 and album tracks with ids 5, 6, 9 give deletes {4},
            // updates {5, 6} and inserts {9}.
            var tDeletes = tExistingTrackIds.Where(id => albumData.Tracks.All(q => q.TrackId != id)).ToArray();
            var tUpdates = albumData.Tracks.Where(q => tExistingTrackIds.Contains(q.TrackId)).ToArray();
            var tInserts = albumData.Tracks.Where(q => !tExistingTrackIds.Contains(q.TrackId)).ToArray();

            // Deletes run first, then updates, then inserts.
            foreach (var tId in tDeletes)
            {
              DbWriters.DeleteTrack(tId, tConnection);
            }
            foreach (var tTrackDto in tUpdates)
            {
              DbWriters.UpdateTrack(tTrackDto, tConnection);
            }
            foreach (var tTrackDto in tInserts)
            {
              DbWriters.InsertTrack(tTrackDto, tConnection);
            }
          }
          if (includeImages) {
            // Syncs the album's images under the album item type and the album's id.
            WriteImages((int) ImageDto.ImageItemType.Album, albumData.AlbumId, albumData.Images, tConnection);
          }
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception writing Album. AlbumId: {0}, Title: {1}, IncludeTracks: {2}, IncludeImages: {3}, Exception: {4}", 
          albumData.AlbumId, albumData.Title, includeTracks, includeImages, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Removes through DbWriters only; the cached arrays keep the album until the data is read
    /// again.
    /// </summary>
    public bool DeleteAlbum(int albumId)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();
          DbWriters.DeleteAlbum(albumId, tConnection);
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception deleting Album. AlbumId: {0}, Exception: {1}", albumId, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Same upsert as the album but for one track keyed on TrackId; its AlbumId is written as given
    /// and other tracks are not touched.
    /// </summary>
    public bool WriteTrack(ITrackDto trackData)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();

          // Uses the positional ? placeholder; the name given to the parameter below is not
          // matched against the SQL.
          OleDbCommand tCommand = new OleDbCommand("SELECT * FROM AlbumTrack WHERE TrackId = ?", tConnection);
          tCommand.Parameters.AddWithValue("@TrackId", trackData.TrackId);
          OleDbDataReader tReader = tCommand.ExecuteReader();
          var tHasRows = tReader.HasRows;
          tReader.Close();

          if (tHasRows) {
            DbWriters.UpdateTrack(trackData, tConnection);
          }
          else
          {
            DbWriters.InsertTrack(trackData, tConnection);
          }
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception writing Track. TrackId: {0}, AlbumId: {1}, TrackIndex: {2}, Title: {3}, Exception: {4}", 
          trackData.TrackId, trackData.AlbumId, trackData.TrackIndex, trackData.Title, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Artist form of the album upsert without tracks: after an insert, images take the artist's
    /// id, and they are synced when includeImages is set.
    /// </summary>
    public bool WriteArtist(IArtistDto artistData, bool includeImages)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();

          OleDbCommand tCommand = new OleDbCommand("SELECT * FROM Artist WHERE ArtistId = @ArtistId", tConnection);
          tCommand.Parameters.AddWithValue("@ArtistId", artistData.ArtistId);
          OleDbDataReader tReader = tCommand.ExecuteReader();
          var tHasRows = tReader.HasRows;
          tReader.Close();

          if (tHasRows) {
            DbWriters.UpdateArtist(artistData, tConnection);
          }
          else
          {
            DbWriters.InsertArtist(artistData, tConnection);
            foreach (ImageDto tImage in artistData.Images)
            {
              tImage.ItemId = artistData.ArtistId;
            }
          }
          if (includeImages) {
            WriteImages((int) ImageDto.ImageItemType.Artist, artistData.ArtistId, artistData.Images, tConnection);
          }
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception writing Artist. ArtistId: {0}, Title: {1}, IncludeImages: {2}, Exception: {3}", 
          artistData.ArtistId, artistData.Name, includeImages, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Removes only through DbWriters; cached artists stay as they are.
    /// </summary>
    public bool DeleteArtist(int artistId)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();
          DbWriters.DeleteArtist(artistId, tConnection);
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception deleting Artist. ArtistId: {0}, Exception: {1}", artistId, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Category form of the same upsert: after an insert, images take the category's id, and they
    /// are synced when includeImages is set.
    /// </summary>
    public bool WriteCategory(ICategoryDto categoryData, bool includeImages)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();

          OleDbCommand tCommand = new OleDbCommand("SELECT * FROM Category WHERE CategoryId = @CategoryId", tConnection);
          tCommand.Parameters.AddWithValue("@CategoryId", categoryData.CategoryId);
          OleDbDataReader tReader = tCommand.ExecuteReader();
          var tHasRows = tReader.HasRows;
          tReader.Close();

          if (tHasRows) {
            DbWriters.UpdateCategory(categoryData, tConnection);
          }
          else
          {
            DbWriters.InsertCategory(categoryData, tConnection);
            foreach (ImageDto tImage in categoryData.Images)
            {
              tImage.ItemId = categoryData.CategoryId;
            }
          }
          if (includeImages) {
            WriteImages((int) ImageDto.ImageItemType.Category, categoryData.CategoryId, categoryData.Images, tConnection);
          }
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception writing Category. CategoryId: {0}, IncludeImages: {1}, Exception: {2}", categoryData.CategoryId, includeImages, ex.Message));
      }
      return retVal;
    }

    public bool DeleteCategory(int categoryId)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();
          DbWriters.DeleteCategory(categoryId, tConnection);
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception deleting Category. CategoryId: {0}, Exception: {1}", categoryId, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Makes one owner's stored images match the given list: ids only in the table are deleted, ids
    /// in both are updated, and the rest are inserted. Runs on the caller's open connection and
    /// lets exceptions reach the caller, which logs them and returns false.
    /// </summary>
    private static void WriteImages(int itemType, int itemId, List<ImageDto> images, OleDbConnection connection)
    {
      OleDbCommand tCommand = new OleDbCommand("SELECT * FROM [Image] WHERE ItemType = @ItemType AND ItemId = @ItemId", connection);
      tCommand.Parameters.AddWithValue("@ItemType", itemType);
      tCommand.Parameters.AddWithValue("@ItemId", itemId);
      OleDbDataReader tReader = tCommand.ExecuteReader();
      var tExistingImageIds = new List<int>();
      while (tReader.Read())
      {
        // The first column of SELECT * is taken as the image id, so ImageId has to be the table's
        // first column and an Int32.
        tExistingImageIds.Add(tReader.GetInt32(0));
      }
      tReader.Close();
      // Distinct removes repeats as ImageDto equality defines them; with stored ids 7, 8 and a
      // list with ids 8, 0, this deletes 7, updates 8 and inserts 0.
      var tDeletes = tExistingImageIds.Where(id => !images.Any(q => q.ImageId == id)).Distinct().ToArray();
      var tUpdates = images.Where(q => tExistingImageIds.Contains(q.ImageId)).Distinct().ToArray();
      var tInserts = images.Where(q => !tExistingImageIds.Contains(q.ImageId)).Distinct().ToArray();
      foreach (var tId in tDeletes)
      {
        DbWriters.DeleteImage(tId, connection);
      }
      foreach (var tImageDto in tUpdates)
      {
        // Stamps the owner's type on each image before writing; ItemId is not set here, so it has
        // to hold the owner's id already.
        tImageDto.ItemType = itemType;
        DbWriters.UpdateImage(tImageDto, connection);
      }

      if (tInserts.Any())
      {
        // Logged only when at least one image will be inserted.
        Log.Info($"Going to insert {tInserts.Count()} new images");
      }
      foreach (var tImageDto in tInserts)
      {
        tImageDto.ItemType = itemType;
        DbWriters.InsertImage(tImageDto, connection);
      }
    }

    /// <summary>
    /// Plain upsert keyed on CollectionId, with no child rows to sync.
    /// </summary>
    public bool WriteCollection(ICollectionDto collectionData)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();

          OleDbCommand tCommand = new OleDbCommand("SELECT * FROM Collection WHERE CollectionId = @CollectionId", tConnection);
          tCommand.Parameters.AddWithValue("@CollectionId", collectionData.CollectionId);
          OleDbDataReader tReader = tCommand.ExecuteReader();
          var tHasRows = tReader.HasRows;
          tReader.Close();

          if (tHasRows) {
            DbWriters.UpdateCollection(collectionData, tConnection);
          }
          else
          {
            DbWriters.InsertCollection(collectionData, tConnection);
          }
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception writing Collection. CollectionId: {0}, Exception: {1}", collectionData.CollectionId, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Deletes through DbWriters; the cached collections are left unchanged.
    /// </summary>
    public bool DeleteCollection(int collectionId)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();
          DbWriters.DeleteCollection(collectionId, tConnection);
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception deleting Collection. CollectionId: {0}, Exception: {1}", collectionId, ex.Message));
      }
      return retVal;
    }

    /// <summary>
    /// Plain upsert keyed on PlaylistId; the Tracks string is written as part of the row.
    /// </summary>
    public bool WritePlaylist(IPlaylistDto playlistData)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();

          OleDbCommand tCommand = new OleDbCommand("SELECT * FROM Playlist WHERE PlaylistId = @PlaylistId", tConnection);
          tCommand.Parameters.AddWithValue("@PlaylistId", playlistData.PlaylistId);
          OleDbDataReader tReader = tCommand.ExecuteReader();
          var tHasRows = tReader.HasRows;
          tReader.Close();

          if (tHasRows) {
            DbWriters.UpdatePlaylist(playlistData, tConnection);
          }
          else {
            DbWriters.InsertPlaylist(playlistData, tConnection);
          }
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception writing Playlist. PlaylistId: {0}, Exception: {1}", playlistData.PlaylistId, ex.Message));
      }
      return retVal;
    }

    public bool DeletePlaylist(int playlistId)
    {
      bool retVal = false;
      try
      {
        using (OleDbConnection tConnection = new OleDbConnection(_connectionString)) {
          tConnection.Open();
          DbWriters.DeletePlaylist(playlistId, tConnection);
        }
        retVal = true;
      }
      catch (Exception ex)
      {
        Log.Error(string.Format("Exception deleting Playlist. PlaylistId: {0}, Exception: {1}", playlistId, ex.Message));
      }
      return retVal;
    }

    #endregion


    /// <summary>
    /// True after Setup copied a fresh database, until ImportingFinished runs; shared by all
    /// instances because the field is static.
    /// </summary>
    public bool NeedsImporting => _needsImporting;
    public void ImportingFinished()
    {
      _needsImporting = false;
    }
  }
}
