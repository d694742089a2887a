// Fund server stand-in: dotnet FundServer.dll [--http PORT] [--https PORT] [--settings FILE] [--certs DIR]
// Runs until the process is stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace FundServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var settings = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                settings[args[i].TrimStart('-')] = args[i + 1];
            }
            string certs = Path.GetFullPath(settings.GetValueOrDefault("certs", Path.Combine("phone-data", "certs")));
            var server = new FundServer(int.Parse(settings.GetValueOrDefault("http", "18080")), int.Parse(settings.GetValueOrDefault("https", "18443")),
                settings.GetValueOrDefault("settings", Path.Combine(AppContext.BaseDirectory, "server-settings.json")), certs);
            await server.StartAsync();
            await server.WaitForShutdownAsync();
        }
    }
}
