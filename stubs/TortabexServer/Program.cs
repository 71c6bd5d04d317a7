// Stand-in for the Tortabex server: command line entry point.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TortabexServer
{
    /// <summary>
    /// TortabexServer.exe [prefix] [--accounts FILE] [--token-lifetime SECONDS] [--maintenance TEXT]
    ///   [--update-version V] [--update-url U] [--update-changelog TEXT] [--update-mandatory]
    ///   [--request-logs DATE[,DATE]] [--request-failed-pdfs]
    /// prefix defaults to http://127.0.0.1:5080/. Runs until Enter (or until killed when there is
    /// no console input).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string prefix = "http://127.0.0.1:5080/";
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--update-mandatory" || args[i] == "--request-failed-pdfs")
                {
                    options[args[i]] = "true";
                }
                else if (args[i].StartsWith("--") && i + 1 < args.Length)
                {
                    options[args[i]] = args[++i];
                }
                else if (!args[i].StartsWith("--"))
                {
                    prefix = args[i];
                }
            }

            options.TryGetValue("--accounts", out string accounts);
            using (var server = new StubServer(prefix, accounts))
            {
                if (options.TryGetValue("--token-lifetime", out string seconds))
                {
                    server.TokenLifetime = TimeSpan.FromSeconds(double.Parse(seconds));
                }
                options.TryGetValue("--maintenance", out string maintenance);
                server.Maintenance = maintenance;
                server.UpdateVersion = options.TryGetValue("--update-version", out string version) ? version : server.UpdateVersion;
                server.UpdateUrl = options.TryGetValue("--update-url", out string url) ? url : server.UpdateUrl;
                server.UpdateChangelog = options.TryGetValue("--update-changelog", out string changelog) ? changelog : server.UpdateChangelog;
                server.UpdateMandatory = options.ContainsKey("--update-mandatory");
                if (options.TryGetValue("--request-logs", out string dates))
                {
                    server.LogDates = dates.Split(',').ToList();
                }
                server.FailedUploadSwitch = options.ContainsKey("--request-failed-pdfs");

                server.Start();
                Console.WriteLine("Tortabex stand-in server listening on {0}", server.Prefix);
                if (Console.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
