// Console entry of the replacement lookup services (see LookupServer.cs): starts the proxy on
// 127.0.0.1 at the given port (or a free one), prints each request, and runs until Enter or until
// the process is stopped.
using System;
using System.Threading;

namespace LookupServices
{
  public static class Program
  {
    public static void Main(string[] args)
    {
      var server = new LookupServer(args.Length > 0 ? int.Parse(args[0]) : 0) { Trace = Console.WriteLine };
      server.Start();
      Console.WriteLine($"Lookup services on 127.0.0.1:{server.Port}. Artists: {string.Join(", ", server.Catalog.Artists.ConvertAll(a => a.Name))}");
      // Without a console (started in the background) there is no Enter to wait for.
      if (Console.In.ReadLine() == null)
        Thread.Sleep(Timeout.Infinite);
      server.Dispose();
    }
  }
}
