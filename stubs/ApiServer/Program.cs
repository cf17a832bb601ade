// Stand-in for the catalogue server: starts CatalogueServer on a loopback port.
// Usage: ApiServer.exe PORT [CATALOGUE]; the catalogue defaults to catalogue.txt beside the program.
using System;
using System.IO;
using System.Threading;

namespace ApiServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            string catalogue = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.txt");
            new CatalogueServer(catalogue).Start(int.Parse(args[0]));
            Console.WriteLine("ApiServer listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
