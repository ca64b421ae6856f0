// Starts the replacement server: dotnet run --project stubs/Server -- PORT
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var data = Path.Combine(AppContext.BaseDirectory, "data");
            using (var server = new FeedServer(data))
            {
                server.Start(port);
                Console.WriteLine("Server listening on 127.0.0.1:" + server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
