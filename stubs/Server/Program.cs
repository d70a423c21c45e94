// Stand-in for the game's servers (gateway, backend, battle): the console program, `dotnet run --project stubs/Server -- PORT`.
using System;
using System.Threading;

namespace StandInServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/Server -- PORT");
                return 2;
            }
            using var server = new GameServer(port).Start();
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            return 0;
        }
    }
}
