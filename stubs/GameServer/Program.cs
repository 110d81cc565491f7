// Stand-in for the game's web server: the console start (port from args[0], default 5123; args[1] a redeem file).
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5123;
            Server server = new Server(port, args.Length > 1 ? args[1] : null);
            server.Start();
            Console.WriteLine("listening on " + server.BaseUrl + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
