// Stands in for the servers that the MelmeRa SDK calls, reached through an HTTP proxy setting that points their
// hosts here: conf.example (remote configuration), toolverification.example (dataset and headset updates) and
// accounts.example (licence check, which always refuses). Each answer is computed from the request and data/.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace MelmeRa.Servers
{
    public static class Program
    {
        static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();
            app.MapGet("/check", (string ConfName, string Version) => Conf(ConfName, Version)).RequireHost("conf.example");
            app.MapGet("/MCSDK/{set}/", (string set, string action, string arg) => Tool(set, action, arg)).RequireHost("toolverification.example");
            app.MapGet("/check", () => "0").RequireHost("accounts.example");
            return app;
        }

        //-1 without a name, 0 for an unknown one, 1 when the caller holds its version, else Key^Value|Key^Value...
        static string Conf(string name, string version)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "-1";
            }
            string file = Path.Combine(data, "conf", name);
            if (!File.Exists(file))
            {
                return "0";
            }
            string[] lines = File.ReadAllLines(file);
            return lines.Contains("Version^" + version) ? "1" : string.Join("|", lines);
        }

        //A set's version, the names of its headsets (its .thumb files), or one of its files.
        static IResult Tool(string set, string action, string arg)
        {
            string folder = Path.Combine(data, "MCSDK", set);
            if (action == "version")
            {
                return Results.Text(File.ReadAllText(Path.Combine(folder, "version")).Trim());
            }
            if (arg == "list")
            {
                return Results.Text(string.Join(",", Directory.GetFiles(folder, "*.thumb").Select(Path.GetFileNameWithoutExtension).Order()));
            }
            string file = Path.Combine(folder, arg);
            if (File.Exists(file))
            {
                return Results.Bytes(File.ReadAllBytes(file));
            }
            return arg.EndsWith(".conf") ? Results.Text("none") : Results.NotFound();
        }
    }
}
