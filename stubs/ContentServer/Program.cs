// Stands in for the OpenText Content Server: a replacement written from the exporter's calls
// (shared/CONTENT_SERVER_API.md). Console entry point: ContentServer.exe <data.json> <prefix>.
using System;
using System.Threading;

namespace ContentServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentServer.exe <data.json> <prefix>   e.g. data/sample.json http://127.0.0.1:8090/otcs/cs.exe/");
                return 2;
            }
            var server = Server.Start(args[0], args[1]);
            server.Log = Console.Error;
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stopped.Set(); };
            Console.WriteLine($"Content Server stand-in listening on {server.CgiUrl} (data: {args[0]}); press Enter or Ctrl-C to stop.");
            // Enter stops it; with stdin closed or not a terminal (ReadLine gives null) it runs until killed or Ctrl-C.
            new Thread(() => { if (Console.ReadLine() != null) stopped.Set(); }) { IsBackground = true }.Start();
            stopped.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
