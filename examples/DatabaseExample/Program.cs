/*
 * Runs a music database through its whole life cycle in the folder given on the command line. It
 * builds a SQLite template from a schema script and sets the database up from it. Only when the
 * database reports it needs importing does it fill it with sample albums, an artist, a category, a
 * collection and a playlist. It then reads everything back, prints it, deletes one album, checks
 * that album is gone and calls Setup a second time. Every step goes through the one
 * IDbReaderWriter instance, and ReadAll runs before each print or count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LookupExtensions;
using LookupExtensions.DbAccess;
using Mono.Data.Sqlite;

namespace DatabaseExample
{
  /// <summary>
  /// Does what the host does with the music database: Setup from the template, write, read all,
  /// delete. Usage: DatabaseExample.exe folder (the database goes to folder/db).
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Exactly one argument is accepted; anything else prints the usage line and exits with 1.
      if (args.Length != 1)
      {
        Console.WriteLine("Usage: DatabaseExample.exe <folder>");
        return 1;
      }
      // The folder is made absolute so the log, template and db subfolders all hang off the same
      // full path.
      string tFolder = Path.GetFullPath(args[0]);
      Log.Instance.SetupLogging(Path.Combine(tFolder, "log"), "DatabaseExample");
      string tTemplateFolder = MakeTemplate(Path.Combine(tFolder, "template"));
      string tDbFolder = Path.Combine(tFolder, "db");

      IDbReaderWriter tDb = new DbReaderWriter();
      bool tSetup = tDb.Setup(tDbFolder, tTemplateFolder);
      Console.WriteLine($"Setup({tDbFolder}): {tSetup}, NeedsImporting: {tDb.NeedsImporting}");

      // The host imports its music into a new database only; an existing one is read as it is.
      var tSecond = new AlbumDto();
      // tSecond is created before this branch so that the delete step below can test it whether or
      // not anything was written.
      if (tDb.NeedsImporting)
      {
        var tFirst = new AlbumDto { Title = "Blue Train", Artist = "John Coltrane", Genre = "Jazz", DateAdded = DateTime.Today, ReleaseDate = new DateTime(1958, 1, 1), ReplayGain = -6.5, PeakValue = 0.98 };
        tFirst.AddTrack(new TrackDto { TrackIndex = 1, CdNr = 1, Title = "Blue Train", Artist = "John Coltrane", Length = 643 });
        tFirst.AddTrack(new TrackDto { TrackIndex = 2, CdNr = 1, Title = "Moment's Notice", Artist = "John Coltrane", Length = 550 });
        tFirst.AddImage(new ImageDto { FileRef = "covers/blue-train.jpg", Origin = "example", Description = "Front" });
        tSecond = new AlbumDto { Title = "Kind of Blue", Artist = "Miles Davis", Genre = "Jazz", DateAdded = DateTime.Today, ReleaseDate = new DateTime(1959, 8, 17) };
        tSecond.AddTrack(new TrackDto { TrackIndex = 1, CdNr = 1, Title = "So What", Artist = "Miles Davis", Length = 562 });
        tSecond.AddImage(new ImageDto { FileRef = "covers/kind-of-blue.jpg", Origin = "example", Description = "Front" });
        var tArtist = new ArtistDto { Name = "John Coltrane", SortName = "Coltrane, John", Country = "US", DateAdded = DateTime.Today, BornFormed = new DateTime(1926, 9, 23) };
        tArtist.AddImage(new ImageDto { FileRef = "artists/coltrane.jpg", Origin = "example" });
        var tCategory = new CategoryDto { Name = "Jazz", Order = 1, DateAdded = DateTime.Today };
        tCategory.AddImage(new ImageDto { FileRef = "categories/jazz.jpg", Origin = "example" });
        // String concatenation evaluates left to right, so the first album is written before the
        // second, and the collection and playlist lines below read AlbumId and TrackId only after
        // both writes have run.
        Console.WriteLine("WriteAlbum: " + tDb.WriteAlbum(tFirst, true, true) + ", " + tDb.WriteAlbum(tSecond, true, true));
        Console.WriteLine("WriteArtist: " + tDb.WriteArtist(tArtist, true));
        Console.WriteLine("WriteCategory: " + tDb.WriteCategory(tCategory, true));
        // The collection holds the two album ids joined by a semicolon, so ids 1 and 2 give "1;2".
        Console.WriteLine("WriteCollection: " + tDb.WriteCollection(new CollectionDto { ItemType = 0, Name = "Favourites", Collection = tFirst.AlbumId + ";" + tSecond.AlbumId }));
        // Only the first album's track ids are used, in list order and joined the same way, so two
        // tracks with ids 5 and 6 give "5;6".
        Console.WriteLine("WritePlaylist: " + tDb.WritePlaylist(new PlaylistDto { Name = "Evening", Tracks = string.Join(";", tFirst.Tracks.Select(x => x.TrackId)) }));
        tDb.ImportingFinished();
      }
      else
      {
        Console.WriteLine("No import needed: the database is there already.");
      }

      // ReadAll runs before Print, which looks only at the counts and Get methods of this same
      // instance.
      tDb.ReadAll();
      Print(tDb);

      // When nothing was imported, tSecond is still the freshly constructed DTO, so the delete
      // runs only if its AlbumId is above zero.
      if (tSecond.AlbumId > 0)
      {
        Console.WriteLine($"DeleteAlbum({tSecond.AlbumId}): {tDb.DeleteAlbum(tSecond.AlbumId)}");
        // The data is read again so that the count and the scan below come after the delete.
        tDb.ReadAll();
        // Scans every index from 0 to AlbumCount - 1 for the deleted id; with three albums left it
        // checks GetAlbum(0), GetAlbum(1) and GetAlbum(2).
        Console.WriteLine($"Albums now: {tDb.AlbumCount}; album {tSecond.AlbumId} " + (Enumerable.Range(0, tDb.AlbumCount).Any(i => tDb.GetAlbum(i).AlbumId == tSecond.AlbumId) ? "is still there" : "is gone"));
      }

      // Setup runs again on the same folders so the second NeedsImporting value can be compared
      // with the first.
      tSetup = tDb.Setup(tDbFolder, tTemplateFolder);
      Console.WriteLine($"Setup again({tDbFolder}): {tSetup}, NeedsImporting: {tDb.NeedsImporting}");
      return 0;
    }

    /// <summary>
    /// Makes the template ValneVelDb.mdb in folder from 001's schema (ValneVelDb.sql, copied
    /// beside this program), unless it is there already, and returns the folder.
    /// </summary>
    public static string MakeTemplate(string folder)
    {
      string tTemplate = Path.Combine(folder, "ValneVelDb.mdb");
      // An existing template file is left as it is, even if the schema script has changed since it
      // was made.
      if (!File.Exists(tTemplate))
      {
        Directory.CreateDirectory(folder);
        // The schema script is read from the program's base directory, not the working directory,
        // so the program works from any current folder.
        string tSchema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValneVelDb.sql"));
        // Opening the connection creates the SQLite file at tTemplate, and the whole schema text
        // goes in as one command. Both objects are disposed, closing the file, before the folder
        // is returned.
        using (var tConnection = new SqliteConnection("Data Source=" + tTemplate))
        using (var tCommand = new SqliteCommand(tSchema, tConnection))
        {
          tConnection.Open();
          tCommand.ExecuteNonQuery();
        }
      }
      return folder;
    }

    private static void Print(IDbReaderWriter db)
    {
      Console.WriteLine($"Read back: {db.AlbumCount} albums, {db.ArtistCount} artists, {db.CategoryCount} categories, {db.CollectionCount} collections, {db.PlaylistCount} playlists");
      // db.GetAlbum is used as a method group over the indices 0 to AlbumCount - 1, so an empty
      // database prints only the summary line.
      foreach (IAlbumDto tAlbum in Enumerable.Range(0, db.AlbumCount).Select(db.GetAlbum))
      {
        Console.WriteLine($"  Album {tAlbum.AlbumId}: {tAlbum.Artist} - {tAlbum.Title} ({tAlbum.ReleaseDate:yyyy}, {tAlbum.Genre}), ReplayGain {tAlbum.ReplayGain}, images: {Files(tAlbum.Images)}");
        foreach (TrackDto tTrack in tAlbum.Tracks)
          Console.WriteLine($"    {tTrack.CdNr}.{tTrack.TrackIndex} [{tTrack.TrackId}] {tTrack.Title} ({tTrack.Length} s)");
      }
      foreach (IArtistDto tArtist in Enumerable.Range(0, db.ArtistCount).Select(db.GetArtist))
        Console.WriteLine($"  Artist {tArtist.ArtistId}: {tArtist.Name} ({tArtist.SortName}, {tArtist.Country}, born {tArtist.BornFormed:yyyy-MM-dd}), images: {Files(tArtist.Images)}");
      foreach (ICategoryDto tCategory in Enumerable.Range(0, db.CategoryCount).Select(db.GetCategory))
        Console.WriteLine($"  Category {tCategory.CategoryId}: {tCategory.Name} (order {tCategory.Order}), images: {Files(tCategory.Images)}");
      foreach (ICollectionDto tCollection in Enumerable.Range(0, db.CollectionCount).Select(db.GetCollection))
        Console.WriteLine($"  Collection {tCollection.CollectionId}: {tCollection.Name} = {tCollection.Collection}");
      foreach (IPlaylistDto tPlaylist in Enumerable.Range(0, db.PlaylistCount).Select(db.GetPlaylist))
        Console.WriteLine($"  Playlist {tPlaylist.PlaylistId}: {tPlaylist.Name} = {tPlaylist.Tracks}");
    }

    /// <summary>
    /// Each image becomes "[id] file", so two images give "[1] a.jpg, [2] b.jpg", and an empty list
    /// gives an empty string.
    /// </summary>
    private static string Files(List<ImageDto> images) => string.Join(", ", images.Select(x => $"[{x.ImageId}] {x.FileRef}"));
  }
}
