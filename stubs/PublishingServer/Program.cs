// Stand-in for the publishing server: starts the Server of this folder on 127.0.0.1 and runs until
// it is stopped. Usage: PublishingServer <catalogue folder> <port> <client id> <client secret>
using System;
using System.Threading;

namespace PublishingServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: PublishingServer <catalogue folder> <port> <client id> <client secret>");
                Environment.Exit(2);
            }
            using var server = new Server(args[0], args[2], args[3]);
            server.Start(int.Parse(args[1]));
            Console.WriteLine("Publishing server stand-in on http://127.0.0.1:" + args[1] + "/, catalogue " + args[0]);
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
        }
    }
}
