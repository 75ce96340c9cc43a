// Telephony-server stand-in (stubs/Server): stands in for the maker's telephony server so that the client can run.
// Usage: Server.exe [config file] (default: server.config beside the exe); then type commands ("help").
using System;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerConfig config = ServerConfig.Load(args.Length > 0 ? args[0] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server.config"));
            TelephonyServer server = new TelephonyServer(config);
            server.Start();
            Console.WriteLine("Listening on " + config.Address + ":" + server.Port + ". Type help for the commands.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Console.WriteLine(server.Execute(line));
            server.Stop();
        }
    }
}
