using System;
using System.IO;
using System.Threading;
using LookupExtensions;
using VisualizationExtensions;
using VisualizationExtensions.WebController;

namespace WebRemoteExample
{
  /// <summary>
  /// Starts the web remote as the player does, with a stand-in player answering from a small
  /// collection of its own. Usage: WebRemoteExample.exe [port] (default 8080), then open
  /// http://localhost:port/ in a browser; Enter stops.
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      int tPort = args.Length > 0 ? int.Parse(args[0]) : 8080;
      // The player sets up the log before it starts the web remote.
      Log.Instance.SetupLogging(Path.Combine(Path.GetTempPath(), "WebRemoteExample"), "WebRemoteExample");
      // The player's cache folder, whose Images folder the web remote serves: the program's own.
      // (The web remote is not enabled in the preferences: it starts below, off a dispatcher.)
      PlayerInfo.Instance.Init(new IntPtr(1), AppDomain.CurrentDomain.BaseDirectory, null, tPort);
      WebInfoProvider tProvider = WebInfoProvider.Instance;
      using (new PlayerStandIn(tProvider))
      {
        // Any non-zero window handle: the stand-in reads the commands, not a window.
        tProvider.StartWebServer(new IntPtr(1), tPort);
        Console.WriteLine($"Web remote on http://localhost:{tPort}/ (Enter stops)");
        if (Console.ReadLine() == null)
          Thread.Sleep(Timeout.Infinite);
        tProvider.StopWebServer();
      }
    }
  }
}
