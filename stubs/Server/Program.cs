// The game-server stand-in's command line:
//   dotnet run --project stubs/Server -- PORT [DATA_DIR]
// DATA_DIR defaults to stubs/Server/data. Runs until killed or Ctrl+C.
using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || args.Length > 2
                || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port)
                || port > 65535)
            {
                Console.Error.WriteLine("Usage: dotnet run --project stubs/Server -- PORT [DATA_DIR]");
                return 2;
            }

            string dataDir = args.Length > 1 ? args[1] : StandInServer.FindDefaultDataDir();
            if (string.IsNullOrEmpty(dataDir) || !Directory.Exists(dataDir))
            {
                Console.Error.WriteLine("Data folder not found: " + (dataDir ?? "stubs/Server/data"));
                return 2;
            }

            // Not disposed: ProcessExit may still set it after Main returns.
            var quit = new ManualResetEventSlim(false);
            using (var server = new StandInServer(dataDir, port))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    quit.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => quit.Set();

                server.Start();
                Console.WriteLine("Listening on " + server.Url);
                Console.WriteLine("Data: " + server.DataDir);
                Console.Out.Flush();
                quit.Wait();
            }
            return 0;
        }
    }
}
