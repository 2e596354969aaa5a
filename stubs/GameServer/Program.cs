// The game's server stand-in, run on its own: dotnet run --project stubs/GameServer -- <port> [seed.json]
using System;
using System.Globalization;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("Usage: GameServer <port> [seed.json]");
                return 2;
            }

            var server = new Server(port, args.Length > 1 ? args[1] : null);
            server.Log = Console.WriteLine;
            server.Start();
            Console.WriteLine("Game server on http://127.0.0.1:" + port + "/ (config service: " + server.ConfigUrl + "); Ctrl+C stops it");

            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopped.Set();
            stopped.Wait();
            server.Stop();
            return 0;
        }
    }
}
