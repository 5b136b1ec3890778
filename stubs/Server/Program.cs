// Stand-in for the school's web services (not the real service): starts SoapServer on 127.0.0.1 and waits.
// dotnet run --project stubs/Server -- [port] [data file]   (default port 5180, default data.json beside the program)
using System;
using System.Threading;

namespace Server
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5180;
            using (var server = new SoapServer(port, args.Length > 1 ? args[1] : null) { Log = Console.Out })
            {
                Console.WriteLine($"Server stand-in listening on {server.BaseUrl} (Ctrl+C to stop)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.Wait();
            }
        }
    }
}
