using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using LookupExtensions;
using VisualizationExtensions;

namespace VisualizerHost
{
    /// <summary>
    /// Does the host's part for the visualization: a message window receives the events, then
    /// PlayerInfo, PlayerActionManager and a main Visualizer are created and called as the host
    /// does, with the sample layout, the example promotions and a few albums. Runs on Windows only (WPF).
    /// </summary>
    public static class Program
    {
        private const int WM_VISUALISATION_EVENT = 0x0400 + 14;

        private static PlayerActionManager playerActionManager;
        private static Visualizer visualizer;

        [STAThread]
        public static int Main(string[] args)
        {
            Application application = new Application();
            application.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // The player's window: the visualization signals each event to it.
            HwndSource messageWindow = new HwndSource(new HwndSourceParameters("VisualizerHost events") { Width = 0, Height = 0 });
            messageWindow.AddHook(WndProc);

            string cacheFolder = Path.Combine(Path.GetTempPath(), "VisualizerHost");
            Directory.CreateDirectory(cacheFolder);
            // The host sets up logging first: PlayerInfo.Init and the windows log.
            Log.Instance.SetupLogging(cacheFolder, "VisualizerHost");

            PlayerInfo playerInfo = PlayerInfo.Instance;
            playerInfo.Init(messageWindow.Handle, cacheFolder, "en-US", 8090);

            playerActionManager = new PlayerActionManager();
            playerActionManager.Init(SplashType.None, "VisualizerHost", "Example");

            visualizer = new Visualizer();
            visualizer.Init(true, false);
            visualizer.Fullscreen = false;
            visualizer.Title = "VisualizerHost";
            visualizer.Width = 1024;
            visualizer.Height = 700;
            visualizer.SetBackgroundColor(0x302020);

            string layoutFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleLayout");
            visualizer.SetLayout(File.ReadAllText(Path.Combine(layoutFolder, "Layout.xml")), layoutFolder);
            Console.WriteLine("Layout active: {0}, minimum size {1} x {2}", visualizer.IsLayoutActive, visualizer.MinWidth, visualizer.MinHeight);

            // The host's promotions: examples/Promotions (copied beside the program), both schedules started.
            visualizer.SetupPromotions(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Promotions"));
            visualizer.StartScheduledMediaPromotion();
            visualizer.StartScheduledTextPromotion();

            FillCollection(playerInfo);
            playerActionManager.CollectionReady();

            // Closing the window only hides it (as for the host); the example then ends.
            visualizer.PresentationWindow.IsVisibleChanged += (sender, e) =>
            {
                if (!visualizer.IsVisible)
                    application.Shutdown();
            };
            visualizer.Show(500);
            application.Run();
            playerInfo.ShutDown();
            return 0;
        }

        private static void FillCollection(PlayerInfo playerInfo)
        {
            string[,] albums =
            {
                { "Abbey Road", "The Beatles" }, { "Blue Train", "John Coltrane" }, { "Kind of Blue", "Miles Davis" },
                { "Blonde on Blonde", "Bob Dylan" }, { "Horses", "Patti Smith" }, { "Pet Sounds", "The Beach Boys" },
                { "Remain in Light", "Talking Heads" }, { "Songs in the Key of Life", "Stevie Wonder" }
            };

            ComponentList collection = playerInfo.CurrentCollection;
            collection.Clear();
            for (int i = 0; i < albums.GetLength(0); i++)
            {
                VisualAlbum album = collection.AddAlbum();
                album.Id = i + 1;
                album.Name = albums[i, 0];
                album.SortName = albums[i, 0];
                album.DisplayName = albums[i, 0];
                album.ArtistName = albums[i, 1];
                album.ArtistDisplayName = albums[i, 1];
                // Placeholder covers (Covers\<id>.png, copied beside the program).
                album.ThumbnailFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Covers", album.Id + ".png");
            }
            collection.NotifyCollectionChanged();

            playerInfo.NowPlayingAlbum.Name = albums[0, 0];
            playerInfo.NowPlayingAlbum.ArtistDisplayName = albums[0, 1];
            playerInfo.NowPlayingSong.Name = "Come Together";
            playerInfo.SongChanged();
        }

        /// <summary>
        /// Prints each event as the host reads it; the host's part of the full-screen toggle is done.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_VISUALISATION_EVENT)
            {
                InteractionEvent interactionEvent;
                while ((interactionEvent = playerActionManager.GetNextEvent()) != null)
                {
                    Console.WriteLine("Event {0}: action {1}, component {2}, drop list {3} at {4}",
                        interactionEvent.EventType,
                        interactionEvent.Action != null ? interactionEvent.Action.Type.ToString() : "-",
                        interactionEvent.TargetComponent != null ? interactionEvent.TargetComponent.Name : "-",
                        interactionEvent.DropComponentListType, interactionEvent.DropIndex);

                    if (interactionEvent.Action != null && interactionEvent.Action.Type == PlayerActionType.ToggleFullScreen)
                        visualizer.Fullscreen = !visualizer.Fullscreen;
                }
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
