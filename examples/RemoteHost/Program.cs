// Example host: starts the phone-remote server of 003 as the player does (Init with its window
// handle, a log file and its licence code; none here, so the lists are capped), answers the
// server's commands from a small collection and pairs one stand-in remote, until Enter or Ctrl+C.
using System;
using System.IO;
using System.Threading;
using Melloware.DACP;
using RemoteExtensions;

namespace RemoteHost
{
    public static class Program
    {
        /// <summary>The pairing guid of the stand-in remote; a client logs in with /login?pairing-guid=0x0000000000000001.</summary>
        public const ulong RemoteGuid = 1;

        public static void Main(string[] args)
        {
            DACPServer.PORT = args.Length > 0 ? int.Parse(args[0]) : 3689;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            APTunesInterface remote = new APTunesInterface();
            MusicHost host = new MusicHost(remote, Path.Combine(Path.GetTempPath(), "RemoteHost-covers"));
            host.Start();
            remote.Init(new IntPtr(1), Path.Combine(folder, "RemoteHost.log"), "");
            Console.WriteLine("Server: " + remote.Status + " on port " + DACPServer.PORT + " (log: RemoteHost.log)");
            if (remote.Status != "Active") return;

            using (RemoteDevice device = new RemoteDevice("Phone", RemoteGuid, "1234"))
            {
                Console.WriteLine("Remotes that offer pairing: " + remote.PairingDeviceList);
                // What the pairing dialog of StartPairing does once the user has typed the pass code
                // the remote shows (the dialog needs a user at a display).
                DACPServer.PairingServer.PairService(DACPServer.PairingServer.Services[device.Service.Name], device.PassCode);
                Console.WriteLine("Paired with the remote (pairing guid 0x{0:X16}); press Enter to stop.", RemoteGuid);

                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
                string connected = null;
                while (!stop.WaitOne(500))
                {
                    if (remote.ConnectedDeviceList != connected)
                        Console.WriteLine("Connected remotes: " + (connected = remote.ConnectedDeviceList));
                }
            }
            remote.Shutdown();
            host.Stop();
            Console.WriteLine("Server: " + remote.Status);
        }
    }
}
