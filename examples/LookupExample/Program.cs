// Does the host program's part for the lookups of 001_LookupExtensions: creates the COM classes,
// points them at a proxy (the replacement services of stubs/LookupServices), runs one lookup and
// prints what came back.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LookupExtensions;

namespace LookupExample
{
  public static class Program
  {
    /// <summary>
    /// Every lookup's Init gets this host together with the proxy port from the command line.
    /// </summary>
    const string Host = "127.0.0.1";

    /// <summary>
    /// Printed whenever the arguments are too few, the port does not parse, or the command is
    /// unknown; those cases exit with 1.
    /// </summary>
    const string Usage = @"LookupExample <proxy port> <command> [arguments]
  lastfm-album <artist> <title> [moods]     album on Last.fm, with its images
  musicbrainz-album <artist> <title>        album on MusicBrainz, covers from the Cover Art Archive
  discogs-album <artist> <title>            album (master) on Discogs
  allmusic-album <artist> <title>           album search on AllMusic
  similar <artist[;artist...]> [max]        similar artists on Last.fm
  artist-info <artist>                      artist info on Last.fm
  echonest-artist <artist> <folder>         artist info and images (saved quietly into folder) on EchoNest
  discogs-artist <artist> <folder>          artist info and images (saved quietly into folder) on Discogs
  image <url>                               one image by URL
  choose-images <echonest|discogs> <artist> <folder> [--auto]
                                            choose artist images in the dialog; --auto plays the user
  sanitize <categories> [single]            tidy a category string
  drag <file> [file...]                     drag the files (FileDragHelper) from one window onto another";

    /// <summary>
    /// Windows Forms dialogs and OLE drag and drop need a single-threaded apartment on the main
    /// thread.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
      // A port and a command are the minimum, and the port must parse as an integer.
      if (args.Length < 2 || !int.TryParse(args[0], out int port))
      {
        Console.WriteLine(Usage);
        return 1;
      }
      // The arguments after the command are padded with four empty strings, so a[0] to a[3] always
      // exist and a missing argument reads as "". For example, "similar X" gives a[0] = "X" and
      // a[1] = "", so the maximum falls back to 10.
      string[] a = args.Skip(2).Concat(Enumerable.Repeat("", 4)).ToArray();
      new Log().SetupLogging(Path.Combine(Path.GetTempPath(), "LookupExample"), "LookupExample");
      RedirectHttps();

      switch (args[1])
      {
        case "lastfm-album":
          var lastFm = new LastFmLookup();
          lastFm.Init(Host, port, "", "");
          // When no third argument is given, the moods default to the fixed pair shown here.
          return PrintAlbum(lastFm.AutoLookupAlbumInfo(a[0], a[1], "", a[2] == "" ? "melancholic,calm" : a[2]), lastFm);
        case "musicbrainz-album":
          var musicBrainz = new MusicBrainzLookup();
          musicBrainz.Init(Host, port, "", "");
          return PrintAlbum(musicBrainz.AutoLookupAlbumInfo(a[0], a[1], "", 2, true), musicBrainz);
        case "discogs-album":
          var discogs = new DiscogsLookup();
          discogs.Init(Host, port, "", "");
          return PrintAlbum(discogs.AutoLookupAlbumInfo(a[0], a[1], "", 2), discogs);
        case "allmusic-album":
          IAmgLookup amg = new AmgLookup();
          amg.Init(Host, port, "", "");
          Console.WriteLine($"AutoLookupByArtistAndTitle: {amg.AutoLookupByArtistAndTitle(a[0], a[1])}");
          Print(amg.AlbumInfo, typeof(IAlbumInfo));
          return 0;
        case "similar":
          ILastFmArtistLookup similar = new LastFmArtistLookup();
          similar.Init(Host, port, "", "");
          // A maximum that is not a number makes int.Parse throw rather than fall back to 10.
          var result = similar.LookupSimilarArtists(a[0], a[1] == "" ? 10 : int.Parse(a[1]));
          Console.WriteLine($"LookupSimilarArtists: {result} {similar.LastLookupFailure}\nSimilarArtists: {similar.SimilarArtists}");
          // Exit codes: 0 when the lookup succeeded, 2 when it returned anything else.
          return result == LastFmArtistLookupResult.Success ? 0 : 2;
        case "artist-info":
          ILastFmArtistLookup info = new LastFmArtistLookup();
          info.Init(Host, port, "", "");
          result = info.AutoLookupArtistInfo(a[0], "");
          Console.WriteLine($"AutoLookupArtistInfo: {result} {info.LastLookupFailure}");
          Print(info.ArtistInfo, typeof(IArtistInfo));
          return result == LastFmArtistLookupResult.Success ? 0 : 2;
        case "echonest-artist":
        case "discogs-artist":
          // The command name picks the service, and quiet is true, so images go into the folder
          // without the choosing dialog.
          return PrintArtist(LookupArtist(args[1].StartsWith("echonest"), port, a[0], a[1], true));
        case "choose-images":
          // The host keeps the dialog's settings: here images of at least 400 x 400 only.
          var preferences = LookupPreferences.Instance;
          // The dialog's settings live in the shared preferences instance and are set before the
          // lookup starts.
          preferences.FormSettingFilter = 2;
          preferences.FormSettingMinImageWidth = preferences.FormSettingMinImageHeight = 400;
          preferences.FormSettingWidth = 660;
          preferences.FormSettingHeight = 480;
          // --auto is the fourth extra argument, a[3]. The timer is armed before the lookup
          // starts, so it is already polling when the dialog appears.
          if (a[3] == "--auto")
            ImageSelectionUser.ChooseWhenLoaded(i => i % 2 == 0);
          // Here the first argument names the service and is compared exactly, and quiet is false.
          return PrintArtist(LookupArtist(a[0] == "echonest", port, a[1], a[2], false));
        case "image":
          IImageLoader loader = new ImageLoader();
          loader.Init(Host, port, "", "");
          loader.LoadImage(a[0]);
          var imageData = loader.GetImageData();
          Print(imageData, typeof(IImageData));
          // A null ImageStream means nothing was loaded, so the command exits with 2 before trying
          // to decode.
          if (imageData.ImageStream == null) return 2;
          // The raw bytes are decoded only to report the image's pixel size.
          using (var image = Image.FromStream(new MemoryStream(imageData.Image)))
            Console.WriteLine($"  Decoded: {image.Width} x {image.Height}");
          return 0;
        case "sanitize":
          // Only the exact word "single" turns the flag off; any other second argument, including
          // the empty default, passes true.
          Console.WriteLine(new CyroTra().SanitizeCategoryString(a[0], a[1] != "single"));
          return 0;
        case "drag":
          // The files come from args.Skip(2), not from a, so the padding empty strings are never
          // dragged as files.
          var dropped = Drag(args.Skip(2).ToArray());
          Console.WriteLine(dropped == null ? "Nothing dropped" : "Dropped: " + string.Join(", ", dropped));
          return dropped == null ? 2 : 0;
      }
      Console.WriteLine(Usage);
      return 1;
    }

    /// <summary>
    /// The https:// services are reached as http:// through the same proxy, which stands in for
    /// them; the lookups keep their addresses.
    /// </summary>
    public static void RedirectHttps()
    {
      // RegisterPrefix makes WebRequest.Create use HttpsAsHttp for every URI starting with one of
      // these prefixes, which the lookups' own requests go through.
      foreach (var host in new[] { "musicbrainz.org", "coverartarchive.org", "api.discogs.com" })
        WebRequest.RegisterPrefix("https://" + host + "/", new HttpsAsHttp());
    }

    class HttpsAsHttp : IWebRequestCreate
    {
      public WebRequest Create(Uri uri) => WebRequest.CreateHttp("http://" + uri.Host + uri.PathAndQuery);
    }

    /// <summary>
    /// The host's window (left): a mouse press in it adds the files and starts the drag. The window
    /// on its right stands in for the program the user drops them on; it closes once the drag has
    /// ended with a drop (closed during the drag, it would break Mono's drag loop), and the files that
    /// arrived are returned (null when it is closed without).
    /// </summary>
    public static string[] Drag(string[] files)
    {
      var host = new Form { Text = "Drag from here", StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 200, 200) };
      var target = new Form { Text = "Drop here", StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(300, 0, 200, 200), AllowDrop = true };
      IFileDragHelper dragHelper = new FileDragHelper();
      // These two locals are shared by the handlers: dragging tells DragDrop whether Execute is
      // still running, and dropped carries the files out to the return.
      bool dragging = false;
      string[] dropped = null;
      // Execute returns only when the drag ends. If a drop arrived during it, the target is closed
      // here, after the drag loop has finished.
      host.MouseDown += (sender, e) =>
      {
        foreach (var file in files)
          dragHelper.AddFile(file);
        dragging = true;
        dragHelper.Execute();
        dragging = false;
        if (dropped != null) target.Close();
      };
      // Copy is offered only when the data holds a file list; anything else is refused.
      target.DragEnter += (sender, e) => e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
      target.DragDrop += (sender, e) =>
      {
        // A drop that lands while dragging is true only stores the files, and closing is left to
        // the MouseDown handler.
        dropped = (string[])e.Data.GetData(DataFormats.FileDrop);
        if (!dragging) target.Close();
      };
      host.Show();
      // Application.Run returns when the target closes. The host window shares the same message
      // loop and is closed afterwards, and closing the target without a drop leaves dropped null.
      Application.Run(target);
      host.Close();
      return dropped;
    }

    /// <summary>
    /// The lookup object is returned only when the artist was found; otherwise the result is null,
    /// which PrintArtist turns into exit code 2.
    /// </summary>
    static ArtistLookup LookupArtist(bool echoNest, int port, string artist, string folder, bool quiet)
    {
      bool found;
      ArtistLookup lookup;
      if (echoNest)
      {
        var echoNestLookup = new EchoNestArtistLookup();
        echoNestLookup.Init(Host, port, "", "", "EXAMPLE_ECHONEST_KEY");
        found = echoNestLookup.AutoLookupArtistInfo(artist, "", true, 10, folder, quiet);
        // The request limits are printed only for this service's lookup.
        Console.WriteLine($"RequestLimit: {echoNestLookup.RequestLimit}, RequestLimitRemaining: {echoNestLookup.RequestLimitRemaining}");
        lookup = echoNestLookup;
      }
      else
      {
        var discogsLookup = new DiscogsArtistLookup();
        discogsLookup.Init(Host, port, "", "");
        found = discogsLookup.AutoLookupArtistInfo(artist, "", true, 10, folder, quiet);
        lookup = discogsLookup;
      }
      Console.WriteLine($"AutoLookupArtistInfo: {found} {lookup.LastLookupFailure}");
      return found ? lookup : null;
    }

    static int PrintArtist(ArtistLookup lookup)
    {
      if (lookup == null) return 2;
      Print(lookup.ArtistInfo, typeof(IArtistInfo));
      return 0;
    }

    static int PrintAlbum(bool found, AlbumLookup lookup)
    {
      Console.WriteLine($"AutoLookupAlbumInfo: {found}");
      if (!found) return 2;
      // Images are loaded only after a successful lookup and before printing, so the image lines
      // cover them.
      lookup.LoadImages();
      Print(lookup.AlbumInfo, typeof(IAlbumInfo));
      return 0;
    }

    /// <summary>Prints each property of the COM interface that holds a value, then tracks and images.</summary>
    static void Print(object info, Type comInterface)
    {
      // The Image property is skipped, and so are values that are null, empty or "0", so unset
      // fields and zero counts are not printed.
      foreach (var property in comInterface.GetProperties().Where(property => property.Name != "Image"))
      {
        var value = property.GetValue(info);
        if (value != null && value.ToString() != "" && value.ToString() != "0")
          Console.WriteLine($"  {property.Name}: {value}");
      }
      if (info is IAlbumInfo album)
        for (int i = 0; i < album.TrackCount; i++)
          Console.WriteLine($"  Track {i + 1}: {album.GetTrackInfo(i).Title} ({album.GetTrackInfo(i).Duration})");
      // Images come from the concrete album or artist class, and any other object gets an empty
      // list.
      var images = (info as AlbumInfo)?.ImageDataList ?? (info as ArtistInfo)?.ImageDataList ?? new List<ImageData>();
      foreach (var image in images)
        Console.WriteLine($"  Image: {image.Reference} {image.OrgWidth} x {image.OrgHeight}, use {image.Use}, {image.ImageStream?.Length ?? 0} bytes");
      // The byte count is printed only for an image with a non-empty reference and a loaded
      // stream.
      if (info is IImageData one && one.Reference != "" && (info as ImageData).ImageStream != null)
        Console.WriteLine($"  Bytes: {one.Image.Length}");
    }
  }

  /// <summary>
  /// Plays the user of ImageSelectionForm: once the dialog has loaded its images, checks those
  /// whose position the rule picks and presses OK (Cancel when it picks none).
  /// </summary>
  public static class ImageSelectionUser
  {
    public static void ChooseWhenLoaded(Func<int, bool> pick)
    {
      // A Windows Forms timer ticks on the UI thread, so each tick may touch the dialog's
      // controls. It polls every 200 ms.
      var timer = new Timer { Interval = 200 };
      timer.Tick += (sender, e) =>
      {
        // Each tick returns early until an ImageSelectionForm is open and one of its labels ends
        // with "images loaded".
        var form = Application.OpenForms.OfType<ImageSelectionForm>().FirstOrDefault();
        var controls = form == null ? new List<Control>() : All(form).ToList();
        if (!controls.OfType<Label>().Any(label => label.Text.EndsWith("images loaded")))
          return;
        // The timer stops before anything is clicked, so later ticks never act on the dialog a
        // second time.
        timer.Stop();
        // The first ListView in depth-first order is taken as the image list.
        var list = controls.OfType<ListView>().First();
        Console.WriteLine($"Dialog '{form.Text}' shows {list.Items.Count} images: {string.Join(", ", list.Items.Cast<ListViewItem>().Select(item => item.Text))}");
        // The rule gets each item's index; with i % 2 == 0 and five images, items 0, 2 and 4 are
        // checked.
        for (int i = 0; i < list.Items.Count; i++)
          list.Items[i].Checked = pick(i);
        // With nothing to choose the user cancels (OK would ask to confirm adding no images).
        bool chosen = list.Items.Cast<ListViewItem>().Any(item => item.Checked);
        controls.OfType<Button>().First(button => button.Text == (chosen ? "OK" : "Cancel")).PerformClick();
      };
      timer.Start();
    }

    /// <summary>
    /// Walks the tree depth-first: each child is followed by all of its own descendants before the
    /// next sibling.
    /// </summary>
    public static IEnumerable<Control> All(Control parent) =>
      parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
  }
}
