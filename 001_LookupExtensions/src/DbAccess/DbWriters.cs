/*
 * Writes album, track, image, artist, category, collection and playlist rows into an OLE DB
 * database through insert, update and delete methods, each using a connection the caller supplies
 * and leaves open. An insert whose id is zero or less gets an id from a per-table counter held
 * under one shared lock. The counter is reseeded from the table's MAX id once it has gone unused
 * for more than 10 seconds, and otherwise is incremented in memory, so parallel inserts within
 * that window get distinct ids. Parameters use positional placeholders and are added in exact
 * column order, with text values null-coalesced or clipped to 40 or 120 characters. Any failure,
 * including zero affected rows on an insert or update, is raised as a new Exception naming the
 * method and the id.
 */
using System;
using System.Data.OleDb;
using System.Threading;

namespace LookupExtensions.DbAccess
{
    /// <summary>
    /// Functions for writing to the LookUp db.
    /// DB is not ACID compliant, so to support multi-threading these funcitons maintain a global last-taken ID to plug parallelism holes.
    /// </summary>
    internal static class DbWriters
    {
        #region private variables

        /// <summary>
        /// One lock object shared by all seven id allocators, so allocating an artist id waits
        /// while an album id is being allocated, including any MAX query run inside the lock. The
        /// INSERT statements themselves run after the lock is released.
        /// </summary>
        private static object dbgate = new object();
        /// <summary>
        /// UTC time of the last album id allocation. Starting at DateTime.MinValue makes the first
        /// allocation always count as older than 10 seconds, so it always reads MAX from the table.
        /// </summary>
        private static DateTime _albumIdUsed = DateTime.MinValue;
        /// <summary>
        /// The same timestamp rule as the album field applies to tracks, and to each of the
        /// following per-table timestamps.
        /// </summary>
        private static DateTime _trackIdUsed = DateTime.MinValue;
        private static DateTime _imageIdUsed = DateTime.MinValue;
        private static DateTime _artistIdUsed = DateTime.MinValue;
        private static DateTime _categoryIdUsed = DateTime.MinValue;
        private static DateTime _collectionIdUsed = DateTime.MinValue;
        private static DateTime _playlistIdUsed = DateTime.MinValue;
        /// <summary>
        /// Last album id handed out. Its start value of 0, and the -1 of the fields below, is never
        /// read before a first allocation, because the MinValue timestamps force the database
        /// branch on the first call.
        /// </summary>
        private static int _albumIdMax;
        private static int _trackIdMax = -1;
        private static int _imageIdMax = -1;
        private static int _artistIdMax = -1;
        private static int _categoryIdMax = -1;
        private static int _collectionIdMax = -1;
        private static int _playlistIdMax = -1;

        /// <summary>
        /// Null becomes empty, then the text is cut to at most 40 characters. A 55-character label
        /// keeps its first 40 characters, and a 12-character one passes unchanged. Math.Min keeps
        /// Substring from throwing on short strings.
        /// </summary>
        private static string LimitToSmall(this string s)
        {
            string s1 = s ?? "";
            return s1.Substring(0, Math.Min(s1.Length, 40));
        }

        /// <summary>
        /// Same as LimitToSmall but with a 120-character cap. A 150-character title keeps its first
        /// 120 characters, and null becomes an empty string.
        /// </summary>
        private static string LimitToLarge(this string s)
        {
            string s1 = s ?? "";
            return s1.Substring(0, Math.Min(s1.Length, 120));
        }

        #endregion

        #region Album

        /// <summary>
        /// Assigns an AlbumId when needed, writes it back into albumData so the caller sees it
        /// after return, and inserts all 31 album columns in one statement.
        /// </summary>
        public static void InsertAlbum(IAlbumDto albumData, OleDbConnection connection)
        {
            try
            {
                // Only non-positive ids are allocated. A positive id is inserted as given and
                // leaves _albumIdMax and _albumIdUsed unchanged.
                if (albumData.AlbumId <= 0)
                {
                    lock (dbgate)
                    {
                        // True when no album id has been allocated in the last 10 seconds. For
                        // example, a last allocation 12 s ago triggers a fresh MAX query, while
                        // one 3 s ago reuses the in-memory counter.
                        if (_albumIdUsed < DateTime.UtcNow.AddSeconds(-10))
                        {
                            var cmd = new OleDbCommand("SELECT MAX(AlbumId) FROM Album", connection);
                            // ExecuteScalar returns the first column of the first row. On an empty
                            // table MAX yields DBNull, which fails the int test and leads to id 1,
                            // as does any other non-int result.
                            var o = cmd.ExecuteScalar();
                            if (o is int)
                            {
                                // A stored maximum of 41 gives this album id 42.
                                albumData.AlbumId = (int) o + 1;
                                Log.Info($"InsertAlbum, next AlbumId determined from DB = {albumData.AlbumId}");
                            }
                            else
                                albumData.AlbumId = 1;
                        }
                        else
                        {
                            // Inside the window the database is not queried. After 42 was handed
                            // out, the next caller gets 43 even if 42 has not been inserted yet.
                            albumData.AlbumId = _albumIdMax + 1;
                        }
                        // Both values are refreshed on every allocation, so the 10-second window
                        // slides: as long as allocations arrive less than 10 s apart, MAX is never
                        // re-read.
                        _albumIdMax = albumData.AlbumId;
                        _albumIdUsed = DateTime.UtcNow;
                    }
                }

                // Runs outside the lock. The thread id helps match interleaved parallel inserts in
                // the log.
                Log.Info($"InsertAlbum, Id: {albumData.AlbumId}, ThreadId: {Thread.CurrentThread.ManagedThreadId}, Album: {albumData.Artist} - {albumData.Title}");

                // Thirty-one columns and thirty-one placeholders. The parameters below must be
                // added in this same order.
                var db = new OleDbCommand(@"INSERT INTO Album (AlbumId,Title,Artist,Composer,Conductor,Orchestra,CachingEnabled,IsTrackCollection,IsRadio,
                                                                        DateAdded, DatePlayed, FrontCover, ReleaseDate, MediaType, AlbumType, Genre, Period,
                                                                        [Language], Rating, Comment, Tags, Moods, Label, CatalogNumber, MusicBrainzID, DiscogsID,
                                                                        UserAlbumID, UserArchiveID, ReplayGain, PeakValue, CddbIDs) VALUES 
                        (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", connection);

                // OleDbCommand binds "?" markers by position, not by name, so these parameter
                // names only label the values. Reordering any Add call shifts every later value
                // into the wrong column.
                db.Parameters.AddWithValue("@AlbumId", albumData.AlbumId);
                db.Parameters.AddWithValue("@Title", albumData.Title.LimitToLarge());
                db.Parameters.AddWithValue("@Artist", albumData.Artist.LimitToLarge());
                db.Parameters.AddWithValue("@Composer", albumData.Composer.LimitToLarge());
                db.Parameters.AddWithValue("@Conductor", albumData.Conductor.LimitToLarge());
                db.Parameters.AddWithValue("@Orchestra", albumData.Orchestra.LimitToLarge());
                db.Parameters.AddWithValue("@CachingEnabled", albumData.CachingEnabled);
                db.Parameters.AddWithValue("@IsTrackCollection", albumData.IsTrackCollection);
                db.Parameters.AddWithValue("@IsRadio", albumData.IsRadio);
                // The type is set explicitly to OleDbType.Date, the OLE Automation date type,
                // instead of being inferred by AddWithValue from the DateTime value.
                db.Parameters.Add(new OleDbParameter("@DateAdded", OleDbType.Date){Value = albumData.DateAdded});
                db.Parameters.Add(new OleDbParameter("@DatePlayed", OleDbType.Date) { Value = albumData.DatePlayed });
                // Free-text fields such as FrontCover, Genre, Comment, Tags and Moods are only
                // null-coalesced, never clipped, unlike the fields passed through LimitToSmall or
                // LimitToLarge.
                db.Parameters.AddWithValue("@FrontCover", albumData.FrontCover ?? "");
                db.Parameters.Add(new OleDbParameter("@ReleaseDate", OleDbType.Date){Value = albumData.ReleaseDate});
                // The value is bound as a 16-bit integer. In the default unchecked context an int
                // above 32767 wraps, so 40000 becomes -25536.
                db.Parameters.AddWithValue("@MediaType", (short)albumData.MediaType);
                db.Parameters.AddWithValue("@AlbumType", albumData.AlbumType.LimitToSmall());
                db.Parameters.AddWithValue("@Genre", albumData.Genre ?? "");
                db.Parameters.AddWithValue("@Period", albumData.Period.LimitToSmall());
                db.Parameters.AddWithValue("@Language", albumData.Language.LimitToSmall());
                db.Parameters.AddWithValue("@Rating", (short)albumData.Rating);
                db.Parameters.AddWithValue("@Comment", albumData.Comment ?? "");
                db.Parameters.AddWithValue("@Tags", albumData.Tags ?? "");
                db.Parameters.AddWithValue("@Moods", albumData.Moods ?? "");
                db.Parameters.AddWithValue("@Label", albumData.Label.LimitToSmall());
                db.Parameters.AddWithValue("@CatalogNumber", albumData.CatalogNumber.LimitToSmall());
                db.Parameters.AddWithValue("@MusicBrainzID", albumData.MusicBrainzID.LimitToSmall());
                db.Parameters.AddWithValue("@DiscogsID", albumData.DiscogsID.LimitToSmall());
                db.Parameters.AddWithValue("@UserAlbumID", albumData.UserAlbumID.LimitToSmall());
                db.Parameters.AddWithValue("@UserArchiveID", albumData.UserArchiveID.LimitToSmall());
                db.Parameters.AddWithValue("@ReplayGain", albumData.ReplayGain);
                db.Parameters.AddWithValue("@PeakValue", albumData.PeakValue);
                db.Parameters.AddWithValue("@CddbIDs", albumData.CddbIDs ?? "");

                // Zero affected rows is turned into an exception. That exception is caught just
                // below and wrapped again, so the final message reads "Exception in InsertAlbum.
                // AlbumId: 42, Message: InsertAlbum failed. AlbumId: 42".
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ... 
                    throw new Exception($"InsertAlbum failed. AlbumId: {albumData.AlbumId}");

            }
            catch (Exception e)
            {
                   // Only the original message text is carried over. The original exception is not
                   // attached as the inner exception, so its type and stack trace are lost. If an
                   // id was allocated before the failure, the counter has still advanced past it.
                   throw new Exception(
                       $"Exception in InsertAlbum. AlbumId: {albumData.AlbumId}, Message: {e.Message}");
             }
        }

        /// <summary>
        /// Overwrites every non-key album column of the row whose AlbumId matches, and fails if no
        /// such row exists.
        /// </summary>
        public static void UpdateAlbum(IAlbumDto albumData, OleDbConnection connection)
        {
            try
            {
                var db = new OleDbCommand(@"UPDATE Album SET   Title=?, Artist=?, Composer=?, Conductor=?, Orchestra=?, CachingEnabled=?, IsTrackCollection=?, IsRadio=?,
                                                            DateAdded=?, DatePlayed=?, FrontCover=?, ReleaseDate=?, MediaType=?, AlbumType=?, Genre=?, Period=?,
                                                            [Language]=?, Rating=?, Comment=?, Tags=?, Moods=?, Label=?, CatalogNumber=?, MusicBrainzID=?, DiscogsID=?,
                                                            UserAlbumID=?, UserArchiveID=?, ReplayGain=@ReplayGain, PeakValue=@PeakValue, CddbIDs=?
                                                     WHERE AlbumId=?", connection);

                // Parameters follow the SET list order, with the key added last to match the WHERE
                // clause.
                db.Parameters.AddWithValue("@Title", albumData.Title.LimitToLarge());
                db.Parameters.AddWithValue("@Artist", albumData.Artist.LimitToLarge());
                db.Parameters.AddWithValue("@Composer", albumData.Composer.LimitToLarge());
                db.Parameters.AddWithValue("@Conductor", albumData.Conductor.LimitToLarge());
                db.Parameters.AddWithValue("@Orchestra", albumData.Orchestra.LimitToLarge());
                db.Parameters.AddWithValue("@CachingEnabled", albumData.CachingEnabled);
                db.Parameters.AddWithValue("@IsTrackCollection", albumData.IsTrackCollection);
                db.Parameters.AddWithValue("@IsRadio", albumData.IsRadio);
                db.Parameters.Add(new OleDbParameter("@DateAdded", OleDbType.Date) { Value = albumData.DateAdded });
                db.Parameters.Add(new OleDbParameter("@DatePlayed", OleDbType.Date) {Value = albumData.DatePlayed });
                db.Parameters.AddWithValue("@FrontCover", albumData.FrontCover ?? "");
                db.Parameters.Add(new OleDbParameter("@ReleaseDate", OleDbType.Date) { Value = albumData.ReleaseDate });
                db.Parameters.AddWithValue("@MediaType", (short)albumData.MediaType);
                db.Parameters.AddWithValue("@AlbumType", albumData.AlbumType.LimitToSmall());
                db.Parameters.AddWithValue("@Genre", albumData.Genre ?? "");
                db.Parameters.AddWithValue("@Period", albumData.Period.LimitToSmall());
                db.Parameters.AddWithValue("@Language", albumData.Language.LimitToSmall());
                db.Parameters.AddWithValue("@Rating", (short)albumData.Rating);
                db.Parameters.AddWithValue("@Comment", albumData.Comment ?? "");
                db.Parameters.AddWithValue("@Tags", albumData.Tags ?? "");
                db.Parameters.AddWithValue("@Moods", albumData.Moods ?? "");
                db.Parameters.AddWithValue("@Label", albumData.Label.LimitToSmall());
                db.Parameters.AddWithValue("@CatalogNumber", albumData.CatalogNumber.LimitToSmall());
                db.Parameters.AddWithValue("@MusicBrainzID", albumData.MusicBrainzID.LimitToSmall());
                db.Parameters.AddWithValue("@DiscogsID", albumData.DiscogsID.LimitToSmall());
                db.Parameters.AddWithValue("@UserAlbumID", albumData.UserAlbumID.LimitToSmall());
                db.Parameters.AddWithValue("@UserArchiveID", albumData.UserArchiveID.LimitToSmall());
                db.Parameters.AddWithValue("@ReplayGain", albumData.ReplayGain);
                db.Parameters.AddWithValue("@PeakValue", albumData.PeakValue);
                db.Parameters.AddWithValue("@CddbIDs", albumData.CddbIDs ?? "");
                // Must stay the final parameter because WHERE AlbumId=? is the last placeholder in
                // the statement.
                db.Parameters.AddWithValue("@AlbumId", albumData.AlbumId);

                // Zero rows means no album has this id, and the method reports it as a failure
                // rather than inserting the album.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ... 
                    throw new Exception($"UpdateAlbum failed. AlbumId: {albumData.AlbumId}");
            }
            catch (Exception e)
            {
                throw new Exception($"Exception in UpdateAlbum. AlbumId: {albumData.AlbumId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Removes the album row, its tracks and its album-type images with three separate
        /// statements on the same connection. No transaction is used here, so if a later statement
        /// throws, the earlier deletes stay in effect.
        /// </summary>
        public static void DeleteAlbum(int albumId, OleDbConnection connection)
        {
            try
            {
                var cmd = new OleDbCommand("DELETE FROM Album WHERE AlbumId=?", connection);
                cmd.Parameters.AddWithValue("@AlbumId", albumId);
                // The affected-row count is ignored, so deleting an id that does not exist
                // completes silently, unlike the update methods.
                cmd.ExecuteNonQuery();

                // Tracks are matched by their AlbumId, which removes every track of the album
                // whatever its TrackId.
                cmd = new OleDbCommand("DELETE FROM AlbumTrack WHERE AlbumId=?", connection);
                cmd.Parameters.AddWithValue("@AlbumId", albumId);
                cmd.ExecuteNonQuery();

                // An image row points at its owner through the pair ItemId and ItemType, so the
                // type filter keeps an artist or category with the same numeric id from losing its
                // images.
                cmd = new OleDbCommand("DELETE FROM [Image] WHERE ItemId=? AND ItemType=?", connection);
                cmd.Parameters.AddWithValue("@ItemId", albumId);
                cmd.Parameters.AddWithValue("@ItemType", (short)ImageDto.ImageItemType.Album);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception($"Exception in DeleteAlbum. AlbumId: {albumId}, Message: {e.Message}");
            }
        }
        #endregion

        #region AlbumTrack

        /// <summary>
        /// Allocates a TrackId when needed, using the same windowed counter scheme as InsertAlbum
        /// with its own counter, and inserts the 23 track columns.
        /// </summary>
        public static void InsertTrack(ITrackDto trackData, OleDbConnection connection)
        {
            try
            {
                // A positive TrackId supplied by the caller is used as is and does not move
                // _trackIdMax.
                if (trackData.TrackId <= 0)
                {
                    lock (dbgate)
                    {
                        // The 10-second window is tracked separately per table, so album activity
                        // does not keep the track counter from being reseeded.
                        if (_trackIdUsed < DateTime.UtcNow.AddSeconds(-10))
                        {
                            // The maximum is read from AlbumTrack because tracks are stored in
                            // that table.
                            var cmd = new OleDbCommand("SELECT MAX(TrackId) FROM AlbumTrack", connection);
                            var o = cmd.ExecuteScalar();
                            // An empty table gives DBNull here, so the first track ever inserted
                            // gets id 1.
                            if (o is int)
                            {
                                trackData.TrackId = (int) o + 1;
                                Log.Info($"InsertTrack, next TrackId determined from DB = {trackData.TrackId}");
                            }
                            else
                                trackData.TrackId = 1;
                        }
                        else
                        { 
                            // For example, right after id 500 was handed out within the window,
                            // this caller gets 501 without a query.
                            trackData.TrackId = _trackIdMax + 1;
                        }
                        // Recording both the id and the time keeps the next call inside the window
                        // for another 10 seconds.
                        _trackIdMax = trackData.TrackId;
                        _trackIdUsed = DateTime.UtcNow;
                    }
                }

                Log.Info($"InsertTrack, Id: {trackData.TrackId}, ThreadId: {Thread.CurrentThread.ManagedThreadId}, Track: {trackData.Artist} - {trackData.Title}");

                // Twenty-three columns matched by twenty-three placeholders, bound in the order
                // the parameters are added below.
                var db = new OleDbCommand(
                    @"INSERT INTO AlbumTrack (TrackId, AlbumId, TrackIndex, CdNr, Title, Artist, Composer, Conductor, Orchestra, [Language], Rating, 
                                                                 Comment, FileName, Length, StartTime, EndTime, CueFileIndex, OfficialTrackNr, ReplayGain, PeakValue, Bitrate, DatePlayed, PlayCount) VALUES 
                                                                 (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", connection);

                db.Parameters.AddWithValue("@TrackId", trackData.TrackId);
                // The AlbumId is written as given, and this method does not check it against the
                // Album table.
                db.Parameters.AddWithValue("@AlbumId", trackData.AlbumId);
                db.Parameters.AddWithValue("@TrackIndex", trackData.TrackIndex);
                // CdNr, CueFileIndex, OfficialTrackNr and Bitrate are all narrowed to short.
                // Values above 32767 wrap around rather than fail.
                db.Parameters.AddWithValue("@CdNr", (short) trackData.CdNr);
                db.Parameters.AddWithValue("@Title", trackData.Title.LimitToLarge());
                db.Parameters.AddWithValue("@Artist", trackData.Artist.LimitToLarge());
                db.Parameters.AddWithValue("@Composer", trackData.Composer.LimitToLarge());
                db.Parameters.AddWithValue("@Conductor", trackData.Conductor.LimitToLarge());
                db.Parameters.AddWithValue("@Orchestra", trackData.Orchestra.LimitToLarge());
                db.Parameters.AddWithValue("@Language", trackData.Language.LimitToSmall());
                db.Parameters.AddWithValue("@Rating", (short) trackData.Rating);
                db.Parameters.AddWithValue("@Comment", trackData.Comment ?? "");
                db.Parameters.AddWithValue("@FileName", trackData.FileName ?? "");
                // Length, StartTime and EndTime are bound with the OleDb type that AddWithValue
                // infers from their runtime values.
                db.Parameters.AddWithValue("@Length", trackData.Length);
                db.Parameters.AddWithValue("@StartTime", trackData.StartTime);
                db.Parameters.AddWithValue("@EndTime", trackData.EndTime);
                db.Parameters.AddWithValue("@CueFileIndex", (short) trackData.CueFileIndex);
                db.Parameters.AddWithValue("@OfficialTrackNr", (short) trackData.OfficialTrackNr);
                db.Parameters.AddWithValue("@ReplayGain", trackData.ReplayGain);
                db.Parameters.AddWithValue("@PeakValue", trackData.PeakValue);
                db.Parameters.AddWithValue("@Bitrate", (short) trackData.Bitrate);
                // DatePlayed is bound explicitly as OleDbType.Date, as in the album and artist
                // methods.
                db.Parameters.Add(new OleDbParameter("@DatePlayed", OleDbType.Date) {Value = trackData.DatePlayed});
                db.Parameters.AddWithValue("@PlayCount", trackData.PlayCount);

                // Zero affected rows raises an error, which the catch below rewraps together with
                // the track and album ids.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ... 
                    throw new Exception($"InsertTrack failed. TrackId: {trackData.TrackId}, AlbumId: {trackData.AlbumId}");
            }
            catch (Exception e)
            {
                    // The wrapped message keeps only the original text, for example "Exception in
                    // InsertTrack. TrackId: 501, AlbumId: 42, Message: ...".
                    throw new Exception(
                        $"Exception in InsertTrack. TrackId: {trackData.TrackId}, AlbumId: {trackData.AlbumId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Rewrites every non-key column of one track. Passing a different AlbumId moves the track
        /// to that album.
        /// </summary>
        public static void UpdateTrack(ITrackDto trackData, OleDbConnection connection)
        {
            try
            {
                var db = new OleDbCommand(@"UPDATE AlbumTrack SET AlbumId=?, TrackIndex=?, CdNr=?, Title=?, Artist=?, Composer=?, Conductor=?, Orchestra=?, [Language]=?, Rating=?, Comment=?, 
                                                                   FileName=?, Length=?, StartTime=?, EndTime=?, CueFileIndex=?, OfficialTrackNr=?, ReplayGain=?, PeakValue=?, Bitrate=?, DatePlayed=?, PlayCount=?
                                                         WHERE TrackId=?", connection);

                db.Parameters.AddWithValue("@AlbumId", trackData.AlbumId);
                db.Parameters.AddWithValue("@TrackIndex", trackData.TrackIndex);
                db.Parameters.AddWithValue("@CdNr", (short) trackData.CdNr);
                db.Parameters.AddWithValue("@Title", trackData.Title.LimitToLarge());
                db.Parameters.AddWithValue("@Artist", trackData.Artist.LimitToLarge());
                db.Parameters.AddWithValue("@Composer", trackData.Composer.LimitToLarge());
                db.Parameters.AddWithValue("@Conductor", trackData.Conductor.LimitToLarge());
                db.Parameters.AddWithValue("@Orchestra", trackData.Orchestra.LimitToLarge());
                db.Parameters.AddWithValue("@Language", trackData.Language.LimitToSmall());
                db.Parameters.AddWithValue("@Rating", (short) trackData.Rating);
                db.Parameters.AddWithValue("@Comment", trackData.Comment ?? "");
                db.Parameters.AddWithValue("@FileName", trackData.FileName ?? "");
                db.Parameters.AddWithValue("@Length", trackData.Length);
                db.Parameters.AddWithValue("@StartTime", trackData.StartTime);
                db.Parameters.AddWithValue("@EndTime", trackData.EndTime);
                db.Parameters.AddWithValue("@CueFileIndex", (short) trackData.CueFileIndex);
                db.Parameters.AddWithValue("@OfficialTrackNr", (short) trackData.OfficialTrackNr);
                db.Parameters.AddWithValue("@ReplayGain", trackData.ReplayGain);
                db.Parameters.AddWithValue("@PeakValue", trackData.PeakValue);
                db.Parameters.AddWithValue("@Bitrate", (short) trackData.Bitrate);
                db.Parameters.Add(new OleDbParameter("@DatePlayed", OleDbType.Date) {Value = trackData.DatePlayed});
                db.Parameters.AddWithValue("@PlayCount", trackData.PlayCount);
                // TrackId is added last to line up with the WHERE placeholder at the end of the
                // statement.
                db.Parameters.AddWithValue("@TrackId", trackData.TrackId);

                // Zero updated rows means no track has this id, and it is reported as a failure.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ... 
                    throw new Exception(
                        $"UpdateTrack failed. TrackId: {trackData.TrackId}, AlbumId: {trackData.AlbumId}");
            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Exception in UpdateTrack. TrackId: {trackData.TrackId}, AlbumId: {trackData.AlbumId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Deletes only the single AlbumTrack row with this id. A missing id is not reported
        /// because the row count is ignored.
        /// </summary>
        public static void DeleteTrack(int id, OleDbConnection connection)
        {
            try
            {
                var cmd = new OleDbCommand("DELETE FROM AlbumTrack WHERE TrackId=?", connection);
                cmd.Parameters.AddWithValue("@TrackId", id);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception($"Exception in DeleteTrack. TrackId: {id}, Message: {e.Message}");
            }
        }
        #endregion

        #region Image


        /// <summary>
        /// Same allocation scheme as the other inserts, except that the counter field itself is
        /// advanced first and then copied into the DTO.
        /// </summary>
        public static void InsertImage(IImageDto imageData, OleDbConnection connection)
        {
            try
            {
                // Only ids of zero or less are allocated. A caller-supplied id skips the counter
                // and is just logged.
                if (imageData.ImageId <= 0)
                {
                    lock (dbgate)
                    {
                        // The image counter is reseeded from the database when it has been idle
                        // for more than 10 seconds.
                        if (_imageIdUsed < DateTime.UtcNow.AddSeconds(-10))
                        {
                            var cmd = new OleDbCommand("SELECT MAX(ImageId) FROM [Image]", connection);
                            var o = cmd.ExecuteScalar();
                            if (o is int)
                            {
                                // Here the counter holds the new id itself: a stored maximum of 7
                                // sets _imageIdMax to 8, and the image gets 8.
                                _imageIdMax = (int) o + 1;
                                Log.Info($"InsertImage, next ImageId determined from DB = {_imageIdMax}");
                            }
                            else
                            {
                                // An empty Image table yields DBNull, so numbering starts at 1.
                                _imageIdMax = 1;
                            }
                        }
                        else
                        {
                            // Within the window each call takes the next number, so 8 is followed
                            // by 9.
                            _imageIdMax++;
                        }
                        // The id is copied into the DTO while the lock is still held, so no other
                        // thread can take the same value first.
                        imageData.ImageId = _imageIdMax;
                        _imageIdUsed = DateTime.UtcNow;
                    }
                }
                else
                {
                    // A positive incoming id is logged and kept, and the image counter is left
                    // unchanged.
                    Log.Info($"InsertImage, ImageId already known = {imageData.ImageId}");
                }

                Log.Info($"InsertImage, Id: {imageData.ImageId}, ThreadId: {Thread.CurrentThread.ManagedThreadId}, ItemType: {imageData.ItemType}, Image: {imageData.Description}, FileRef: {imageData.FileRef}");

                // Seven columns. The image table is bracketed in the SQL, consistently with the
                // other statements that reference it.
                var db = new OleDbCommand(
                    @"INSERT INTO [Image] (ImageId, ItemType, ItemId, FileRef, Origin, Description, IsDeleted) VALUES 
                                                                 (?,?,?,?,?,?,?)", connection);

                db.Parameters.AddWithValue("@ImageId", imageData.ImageId);
                // ItemType and ItemId together identify the owning album, artist or category, as
                // the delete methods rely on.
                db.Parameters.AddWithValue("@ItemType", (short) imageData.ItemType);
                db.Parameters.AddWithValue("@ItemId", imageData.ItemId);
                // FileRef and Description are clipped to 120 characters, while Origin below is
                // stored at full length.
                db.Parameters.AddWithValue("@FileRef", imageData.FileRef.LimitToLarge());
                db.Parameters.AddWithValue("@Origin", imageData.Origin ?? "");
                db.Parameters.AddWithValue("@Description", imageData.Description.LimitToLarge());
                // IsDeleted is stored as a flag on the row. DeleteImage removes rows outright
                // whatever this value is.
                db.Parameters.AddWithValue("@IsDeleted", imageData.IsDeleted);

                // A zero row count raises the failure message, which the catch then wraps with the
                // image's type and owner id.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception(
                        $"InsertImage failed. ImageId: {imageData.ImageId}, ItemType: {imageData.ItemType}, ItemId: {imageData.ItemId}");
            }
            catch (Exception e)
            {
                    // The final message repeats the image id, item type and item id, followed by
                    // the inner message text.
                    throw new Exception(
                        $"Exception in InsertImage. ImageId: {imageData.ImageId}, ItemType: {imageData.ItemType}, ItemId: {imageData.ItemId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Rewrites the owner, file reference, origin, description and deleted flag of one image
        /// row.
        /// </summary>
        public static void UpdateImage(IImageDto imageData, OleDbConnection connection)
        {
            try
            {
                var db = new OleDbCommand(@"UPDATE [Image] SET ItemType=?, ItemId=?, FileRef=?, Origin=?, Description=?, IsDeleted=?
                                                         WHERE ImageId=?", connection);

                db.Parameters.AddWithValue("@ItemType", (short) imageData.ItemType);
                db.Parameters.AddWithValue("@ItemId", imageData.ItemId);
                db.Parameters.AddWithValue("@FileRef", imageData.FileRef.LimitToLarge());
                db.Parameters.AddWithValue("@Origin", imageData.Origin ?? "");
                db.Parameters.AddWithValue("@Description", imageData.Description.LimitToLarge());
                db.Parameters.AddWithValue("@IsDeleted", imageData.IsDeleted);
                // ImageId goes last because the WHERE placeholder follows the six SET
                // placeholders.
                db.Parameters.AddWithValue("@ImageId", imageData.ImageId);

                // No image row with this id leads to a failure here rather than an insert.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception(
                        $"UpdateImage failed. ImageId: {imageData.ImageId}, ItemType: {imageData.ItemType}, ItemId: {imageData.ItemId}");

            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Exception in UpdateImage. ImageId: {imageData.ImageId}, ItemType: {imageData.ItemType}, ItemId: {imageData.ItemId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Physically removes the row regardless of its IsDeleted flag. A missing id completes
        /// silently.
        /// </summary>
        public static void DeleteImage(int id, OleDbConnection connection)
        {
            try
            {
                var cmd = new OleDbCommand("DELETE FROM [Image] WHERE ImageId=?", connection);
                cmd.Parameters.AddWithValue("@ImageId", id);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception($"Exception in DeleteImage. ImageId: {id}, Message: {e.Message}");
            }
        }
        #endregion

        #region Artist
        /// <summary>
        /// Allocates an ArtistId through the shared lock and the artist counter, then inserts the
        /// 17 artist columns.
        /// </summary>
        public static void InsertArtist(IArtistDto artistData, OleDbConnection connection)
        {
            try
            {
                // Only non-positive ids are allocated. A positive id is inserted unchanged and
                // does not affect the counter.
                if (artistData.ArtistId <= 0)
                {
                    lock (dbgate)
                    {
                        // The artist counter reseeds from the table after more than 10 seconds
                        // without an allocation.
                        if (_artistIdUsed < DateTime.UtcNow.AddSeconds(-10))
                        {
                            var cmd = new OleDbCommand("SELECT MAX(ArtistId) FROM Artist", connection);
                            // DBNull from an empty Artist table fails the int test, so the first
                            // artist gets id 1.
                            var o = cmd.ExecuteScalar();
                            if (o is int)
                            {
                                artistData.ArtistId = (int) o + 1;
                                Log.Info($"InsertArtist, next ArtistId determined from DB = {artistData.ArtistId}");
                            }
                            else
                                artistData.ArtistId = 1;
                        }
                        else
                        {
                            // Inside the window ids follow one another in memory, for example 17
                            // and then 18, even before the row for 17 exists.
                            artistData.ArtistId = _artistIdMax + 1;
                        }
                        // Storing the id and the time keeps the window open for the next caller.
                        _artistIdMax = artistData.ArtistId;
                        _artistIdUsed = DateTime.UtcNow;
                    }
                }

                Log.Info($"InsertArtist, Id: {artistData.ArtistId}, ThreadId: {Thread.CurrentThread.ManagedThreadId}, Artist: {artistData.Name}");

                // Seventeen columns and placeholders. The parameter order below must match this
                // column list exactly.
                var db = new OleDbCommand(@"INSERT INTO Artist (ArtistId, Name, SortName, ArtistGroupType, [Language], Country, Genre, LastFmUrl, WikipediaUrl,
                                                                 DateAdded, BornFormed, DiedDisbanded, ImagesUpdated, BiographyUpdated, Biography, MusicBrainzId, DiscogsId) VALUES 
                                             (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)", connection);

                db.Parameters.AddWithValue("@ArtistId", artistData.ArtistId);
                db.Parameters.AddWithValue("@Name", artistData.Name.LimitToLarge());
                db.Parameters.AddWithValue("@SortName", artistData.SortName.LimitToLarge());
                // ArtistGroupType is passed without a cast, so its OleDb type is inferred from its
                // runtime type, unlike the short casts used for other enum-like fields.
                db.Parameters.AddWithValue("@ArtistGroupType", artistData.ArtistGroupType);
                db.Parameters.AddWithValue("@Language", artistData.Language.LimitToSmall());
                db.Parameters.AddWithValue("@Country", artistData.Country.LimitToSmall());
                db.Parameters.AddWithValue("@Genre", artistData.Genre ?? "");
                db.Parameters.AddWithValue("@LastFmUrl", artistData.LastFmUrl ?? "");
                db.Parameters.AddWithValue("@WikipediaUrl", artistData.WikipediaUrl ?? "");
                // Five date columns, all bound explicitly as OleDbType.Date.
                db.Parameters.Add(new OleDbParameter("@DateAdded", OleDbType.Date) {Value = artistData.DateAdded});
                db.Parameters.Add(new OleDbParameter("@BornFormed", OleDbType.Date) {Value = artistData.BornFormed});
                db.Parameters.Add(new OleDbParameter("@DiedDisbanded", OleDbType.Date) {Value = artistData.DiedDisbanded});
                db.Parameters.Add(new OleDbParameter("@ImagesUpdated", OleDbType.Date) {Value = artistData.ImagesUpdated});
                db.Parameters.Add(new OleDbParameter("@BiographyUpdated", OleDbType.Date) {Value = artistData.BiographyUpdated});
                // Biography, Genre and the two URLs are stored at full length, with null replaced
                // by an empty string.
                db.Parameters.AddWithValue("@Biography", artistData.Biography ?? "");
                db.Parameters.AddWithValue("@MusicBrainzId", artistData.MusicBrainzId.LimitToSmall());
                db.Parameters.AddWithValue("@DiscogsId", artistData.DiscogsId.LimitToSmall());

                // Zero rows inserted is raised as a failure and then wrapped by the catch below.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"InsertArtist failed. ArtistId: {artistData.ArtistId}");

            }
            catch (Exception e)
            {
                    // The wrapped message adds the ArtistId that was inserted or allocated before
                    // the failure.
                    throw new Exception(
                        $"Exception in InsertArtist. ArtistId: {artistData.ArtistId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Rewrites all non-key artist columns of the row with the given ArtistId.
        /// </summary>
        public static void UpdateArtist(IArtistDto artistData, OleDbConnection connection)
        {
            try
            {
                var db = new OleDbCommand(@"UPDATE Artist SET  Name=?, SortName=?, ArtistGroupType=?, [Language]=?, Country=?, Genre=?, LastFmUrl=?, WikipediaUrl=?, 
                                                                DateAdded=?, BornFormed=?, DiedDisbanded=?, ImagesUpdated=?, BiographyUpdated=?, 
                                                                Biography=?, MusicBrainzId=?, DiscogsId=? 
                                                     WHERE ArtistId=?", connection);

                db.Parameters.AddWithValue("@Name", artistData.Name.LimitToLarge());
                db.Parameters.AddWithValue("@SortName", artistData.SortName.LimitToLarge());
                db.Parameters.AddWithValue("@ArtistGroupType", artistData.ArtistGroupType);
                db.Parameters.AddWithValue("@Language", artistData.Language.LimitToSmall());
                db.Parameters.AddWithValue("@Country", artistData.Country.LimitToSmall());
                db.Parameters.AddWithValue("@Genre", artistData.Genre ?? "");
                db.Parameters.AddWithValue("@LastFmUrl", artistData.LastFmUrl ?? "");
                db.Parameters.AddWithValue("@WikipediaUrl", artistData.WikipediaUrl ?? "");
                db.Parameters.Add(new OleDbParameter("@DateAdded", OleDbType.Date) {Value = artistData.DateAdded});
                db.Parameters.Add(new OleDbParameter("@BornFormed", OleDbType.Date) {Value = artistData.BornFormed});
                db.Parameters.Add(new OleDbParameter("@DiedDisbanded", OleDbType.Date) {Value = artistData.DiedDisbanded});
                db.Parameters.Add(new OleDbParameter("@ImagesUpdated", OleDbType.Date) {Value = artistData.ImagesUpdated});
                db.Parameters.Add(new OleDbParameter("@BiographyUpdated", OleDbType.Date) {Value = artistData.BiographyUpdated});
                db.Parameters.AddWithValue("@Biography", artistData.Biography ?? "");
                db.Parameters.AddWithValue("@MusicBrainzId", artistData.MusicBrainzId.LimitToSmall());
                db.Parameters.AddWithValue("@DiscogsId", artistData.DiscogsId.LimitToSmall());

                // The key comes after the sixteen SET values because WHERE ArtistId=? is the last
                // placeholder.
                db.Parameters.AddWithValue("@ArtistId", artistData.ArtistId);

                // Zero updated rows means no artist with this id exists, which is treated as an
                // error.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"UpdateArtist failed. ArtistId: {artistData.ArtistId}");

            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Exception in UpdateArtist. ArtistId: {artistData.ArtistId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Removes the artist row and then its artist-type images. A failure in the second
        /// statement leaves the first delete in effect.
        /// </summary>
        public static void DeleteArtist(int artistId, OleDbConnection connection)
        {
            try
            {
                // This statement uses named markers, but the values are still bound by the order
                // in which they are added, so the Add calls must follow the order of the markers.
                var cmd = new OleDbCommand("DELETE FROM Artist WHERE ArtistId = @ArtistId", connection);
                cmd.Parameters.AddWithValue("@ArtistId", artistId);
                cmd.ExecuteNonQuery();

                // Images are matched by owner id and the Artist item type, so images of an album
                // with the same numeric id are kept.
                cmd = new OleDbCommand("DELETE FROM [Image] WHERE ItemId = @ItemId AND ItemType = @ItemType", connection);
                cmd.Parameters.AddWithValue("@ItemId", artistId);
                cmd.Parameters.AddWithValue("@ItemType", (short)ImageDto.ImageItemType.Artist);
                cmd.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                throw new Exception($"Exception in DeleteArtist. ArtistId: {artistId}, Message: {e.Message}");
            }
        }
        #endregion

        #region Category

        /// <summary>
        /// Allocates a CategoryId with the category counter under the shared lock, then inserts the
        /// five category columns.
        /// </summary>
        public static void InsertCategory(ICategoryDto categoryData, OleDbConnection connection)
        {
            try
            {
                // Only ids of zero or less are allocated. A positive id is used as is and does not
                // change the counter.
                if (categoryData.CategoryId <= 0)
                {
                    lock (dbgate)
                    {
                        // More than 10 seconds without a category allocation makes the next one
                        // re-read MAX from the table.
                        if (_categoryIdUsed < DateTime.UtcNow.AddSeconds(-10))
                        {
                            var cmd = new OleDbCommand("SELECT MAX(CategoryId) FROM Category", connection);
                            var o = cmd.ExecuteScalar();
                            // An empty Category table gives DBNull, so numbering starts at 1.
                            if (o is int)
                            {
                                categoryData.CategoryId = (int) o + 1;
                                Log.Info($"InsertCategory, next CategoryId determined from DB = {categoryData.CategoryId}");
                            }
                            else
                                categoryData.CategoryId = 1;
                        }
                        else
                        {
                            // Within the window the next id is the previous one plus one, with no
                            // database read.
                            categoryData.CategoryId = _categoryIdMax + 1;
                        }
                        // Updating both fields keeps later callers within the 10-second window on
                        // the in-memory counter.
                        _categoryIdMax = categoryData.CategoryId;
                        _categoryIdUsed = DateTime.UtcNow;
                    }
                }

                Log.Info($"InsertCategory, Id: {categoryData.CategoryId}, ThreadId: {Thread.CurrentThread.ManagedThreadId}, Category: {categoryData.Name}");

                // The Order column is bracketed because ORDER is an SQL keyword.
                var db = new OleDbCommand(@"INSERT INTO Category (CategoryId, CategoryType, Name, [Order], DateAdded) VALUES 
                                             (?,?,?,?,?)", connection);

                db.Parameters.AddWithValue("@CategoryId", categoryData.CategoryId);
                // CategoryType is bound as a 16-bit integer, while Order is bound with its
                // inferred type.
                db.Parameters.AddWithValue("@CategoryType", (short) categoryData.CategoryType);
                db.Parameters.AddWithValue("@Name", categoryData.Name.LimitToLarge());
                db.Parameters.AddWithValue("@Order", categoryData.Order);
                // DateAdded is bound explicitly as OleDbType.Date.
                db.Parameters.Add(new OleDbParameter("@DateAdded", OleDbType.Date) {Value = categoryData.DateAdded});

                // An insert affecting no rows is raised as a failure, which the catch below wraps
                // again.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"InsertCategory failed. CategoryId: {categoryData.CategoryId}");

            }
            catch (Exception e)
            {
                    // Only the inner message text survives in the final exception, prefixed with
                    // the CategoryId.
                    throw new Exception(
                        $"Exception in InsertCategory. CategoryId: {categoryData.CategoryId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Rewrites type, name, order and date of the category with the given id.
        /// </summary>
        public static void UpdateCategory(ICategoryDto categoryData, OleDbConnection connection)
        {
            try
            {
                var db = new OleDbCommand(@"UPDATE Category SET  CategoryType=?, Name=?, [Order]=?, DateAdded=?
                                             WHERE CategoryId =? ", connection);

                db.Parameters.AddWithValue("@CategoryType", (short) categoryData.CategoryType);
                db.Parameters.AddWithValue("@Name", categoryData.Name.LimitToLarge());
                db.Parameters.AddWithValue("@Order", categoryData.Order);
                db.Parameters.Add(new OleDbParameter("@DateAdded", OleDbType.Date) {Value = categoryData.DateAdded});
                // CategoryId is added last to line up with the trailing WHERE placeholder.
                db.Parameters.AddWithValue("@CategoryId", categoryData.CategoryId);

                // Zero updated rows means the category does not exist, which is reported as an
                // error.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"UpdateCategory failed. CategoryId: {categoryData.CategoryId}");

            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Exception in UpdateCategory. CategoryId: {categoryData.CategoryId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Removes the category row and its category-type images as two independent statements,
        /// with no transaction.
        /// </summary>
        public static void DeleteCategory(int categoryId, OleDbConnection connection)
        {
            try
            {
                var cmd = new OleDbCommand("DELETE FROM Category WHERE CategoryId=?", connection);
                cmd.Parameters.AddWithValue("@CategoryId", categoryId);
                cmd.ExecuteNonQuery();

                // Images are matched on the Category item type as well as the id, so images
                // belonging to other kinds of items are kept.
                cmd = new OleDbCommand("DELETE FROM [Image] WHERE ItemId=? AND ItemType=?", connection);
                cmd.Parameters.AddWithValue("@ItemId", categoryId);
                cmd.Parameters.AddWithValue("@ItemType", (short) ImageDto.ImageItemType.Category);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception($"Exception in DeleteCategory. CategoryId: {categoryId}, Message: {e.Message}");
            }
        }
        #endregion

        #region Collection

        /// <summary>
        /// Allocates a CollectionId with the collection counter under the shared lock, then inserts
        /// four columns.
        /// </summary>
        public static void InsertCollection(ICollectionDto collectionData, OleDbConnection connection)
        {
            try
            {
                // A caller-supplied positive id is inserted unchanged and leaves the counter
                // alone.
                if (collectionData.CollectionId <= 0)
                {
                    lock (dbgate)
                    {
                        // The collection counter is reseeded from MAX when it has been idle for
                        // more than 10 seconds.
                        if (_collectionIdUsed < DateTime.UtcNow.AddSeconds(-10))
                        {
                            var cmd = new OleDbCommand("SELECT MAX(CollectionId) FROM Collection", connection);
                            var o = cmd.ExecuteScalar();
                            // DBNull from an empty Collection table leads to id 1.
                            if (o is int)
                            {
                                collectionData.CollectionId = (int) o + 1;
                                Log.Info($"InsertCollection, next CollectionId determined from DB = {collectionData.CollectionId}");
                            }
                            else
                                collectionData.CollectionId = 1;
                        }
                        else
                        {
                            // Inside the window the counter just advances by one, for example from
                            // 3 to 4.
                            collectionData.CollectionId = _collectionIdMax + 1;
                        }
                        // Recording the id and the time extends the window for the next collection
                        // insert.
                        _collectionIdMax = collectionData.CollectionId;
                        _collectionIdUsed = DateTime.UtcNow;
                    }
                }

                Log.Info($"InsertCollection, Id: {collectionData.CollectionId}, ThreadId: {Thread.CurrentThread.ManagedThreadId}, ItemType: {collectionData.ItemType}, Collection: {collectionData.Name}");

                // The Collection column has the same name as its table. The four values are bound
                // in this order.
                var db = new OleDbCommand(@"INSERT INTO Collection (CollectionId, ItemType, Name, Collection) VALUES 
                                             (?,?,?,?)", connection);

                db.Parameters.AddWithValue("@CollectionId", collectionData.CollectionId);
                db.Parameters.AddWithValue("@ItemType", (short) collectionData.ItemType);
                db.Parameters.AddWithValue("@Name", collectionData.Name.LimitToLarge());
                // The Collection text is stored at full length, with only null replaced by an
                // empty string.
                db.Parameters.AddWithValue("@Collection", collectionData.Collection ?? "");

                // Zero inserted rows are reported as a failure and wrapped by the catch below.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"InsertCollection failed. CollectionId: {collectionData.CollectionId}");

            }
            catch (Exception e)
            {
                    // The final message carries the CollectionId and the inner message text only.
                    throw new Exception(
                        $"Exception in InsertCollection. CollectionId: {collectionData.CollectionId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Rewrites item type, name and collection text of one collection row.
        /// </summary>
        public static void UpdateCollection(ICollectionDto collectionData, OleDbConnection connection)
        {
            try
            {
                var db = new OleDbCommand(@"UPDATE Collection SET  ItemType=?, Name=?, Collection=?
                                             WHERE CollectionId =? ", connection);

                db.Parameters.AddWithValue("@ItemType", (short) collectionData.ItemType);
                db.Parameters.AddWithValue("@Name", collectionData.Name.LimitToLarge());
                db.Parameters.AddWithValue("@Collection", collectionData.Collection ?? "");
                // CollectionId is bound last for the WHERE clause.
                db.Parameters.AddWithValue("@CollectionId", collectionData.CollectionId);

                // No matching collection row raises an error instead of being ignored.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"UpdateCollection failed. CollectionId: {collectionData.CollectionId}");
            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Exception in UpdateCollection. CollectionId: {collectionData.CollectionId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Deletes only the Collection row, and no image rows, unlike DeleteAlbum, DeleteArtist and
        /// DeleteCategory. A missing id completes silently.
        /// </summary>
        public static void DeleteCollection(int collectionId, OleDbConnection connection)
        {
            try
            {
                var cmd = new OleDbCommand("DELETE FROM Collection WHERE CollectionId=?", connection);
                cmd.Parameters.AddWithValue("@CollectionId", collectionId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception($"Exception in DeleteCollection. CollectionId: {collectionId}, Message: {e.Message}");
            }
        }
        #endregion

        #region Playlist

        /// <summary>
        /// Allocates a PlaylistId with the playlist counter under the shared lock, then inserts
        /// four columns.
        /// </summary>
        public static void InsertPlaylist(IPlaylistDto playlistData, OleDbConnection connection)
        {
            try
            {
                // Only non-positive ids are allocated. A positive id goes straight to the insert.
                if (playlistData.PlaylistId <= 0)
                {
                    lock (dbgate)
                    {
                        // After more than 10 seconds without a playlist allocation, the next id
                        // comes from MAX in the table.
                        if (_playlistIdUsed < DateTime.UtcNow.AddSeconds(-10))
                        {
                            var cmd = new OleDbCommand("SELECT MAX(PlaylistId) FROM Playlist", connection);
                            var o = cmd.ExecuteScalar();
                            // An empty Playlist table yields DBNull, so the first playlist gets id
                            // 1.
                            if (o is int)
                            {
                                playlistData.PlaylistId = (int) o + 1;
                                Log.Info($"InsertPlaylist, next PlaylistId determined from DB = {playlistData.PlaylistId}");
                            }
                            else
                                playlistData.PlaylistId = 1;
                        }
                        else
                        {
                            // Within the window, for example, 12 is followed by 13 without a
                            // database read.
                            playlistData.PlaylistId = _playlistIdMax + 1;
                        }
                        // Both fields are refreshed so that later calls stay on the in-memory
                        // counter.
                        _playlistIdMax = playlistData.PlaylistId;
                        _playlistIdUsed = DateTime.UtcNow;
                    }
                }

                Log.Info($"InsertPlaylist, Id: {playlistData.PlaylistId}, ThreadId: {Thread.CurrentThread.ManagedThreadId}, Playlist: {playlistData.Name}");

                // Four columns bound positionally in the order listed.
                var db = new OleDbCommand(@"INSERT INTO Playlist (PlaylistId, PlaylistType, Name, Tracks) VALUES 
                                             (?,?,?,?)", connection);

                db.Parameters.AddWithValue("@PlaylistId", playlistData.PlaylistId);
                db.Parameters.AddWithValue("@PlaylistType", (short) playlistData.PlaylistType);
                db.Parameters.AddWithValue("@Name", playlistData.Name.LimitToLarge());
                // Tracks is stored whole, with null replaced by an empty string and no clipping.
                db.Parameters.AddWithValue("@Tracks", playlistData.Tracks ?? "");

                // An insert that affects no rows is reported as a failure and wrapped below.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"InsertPlaylist failed. PlaylistId: {playlistData.PlaylistId}");

            }
            catch (Exception e)
            {
                    // The wrapped message includes the PlaylistId, which has already been written
                    // back to the DTO.
                    throw new Exception(
                        $"Exception in InsertPlaylist. PlaylistId: {playlistData.PlaylistId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Rewrites type, name and track text of the playlist with the given id.
        /// </summary>
        public static void UpdatePlaylist(IPlaylistDto playlistData, OleDbConnection connection)
        {
            try
            {
                var db = new OleDbCommand(
                    "UPDATE Playlist SET PlaylistType=?, Name=?, Tracks=? WHERE PlaylistId=?", connection);

                db.Parameters.AddWithValue("@PlaylistType", (short) playlistData.PlaylistType);
                db.Parameters.AddWithValue("@Name", playlistData.Name.LimitToLarge());
                db.Parameters.AddWithValue("@Tracks", playlistData.Tracks ?? "");
                // PlaylistId is added last to match the final placeholder in the WHERE clause.
                db.Parameters.AddWithValue("@PlaylistId", playlistData.PlaylistId);

                // Zero updated rows means no such playlist exists, which is treated as an error.
                if (db.ExecuteNonQuery() == 0)
                    // If something goes wrong ...
                    throw new Exception($"UpdatePlaylist failed. PlaylistId: {playlistData.PlaylistId}");

            }
            catch (Exception e)
            {
                throw new Exception(
                    $"Exception in UpdatePlaylist. PlaylistId: {playlistData.PlaylistId}, Message: {e.Message}");
            }
        }

        /// <summary>
        /// Removes one Playlist row. The row count is ignored, so an unknown id causes no error.
        /// </summary>
        public static void DeletePlaylist(int playlistId, OleDbConnection connection)
        {
            try
            {
                var cmd = new OleDbCommand("DELETE FROM Playlist WHERE PlaylistId=?", connection);
                cmd.Parameters.AddWithValue("@PlaylistId", playlistId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw new Exception($"Exception in DeletePlaylist. PlaylistId: {playlistId}, Message: {e.Message}");
            }
        }
        #endregion
    }
}
