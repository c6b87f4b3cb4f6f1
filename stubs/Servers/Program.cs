// Stands in for the servers that the MelmeRa SDK calls, reached through the proxy settings (http_proxy, https_proxy)
// that point their hosts here: conf.example and toolverification.example over https (remote configuration, dataset
// and headset updates) and accounts.example (licence check, which always refuses). Each answer is computed from the
// request and data/. The https hosts' certificate is made at each start and written to servers.pem beside this
// program: a client trusts it through SSL_CERT_FILE.
using System;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Hosting;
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
            X509Certificate2 certificate = Certificate();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureEndpointDefaults(listen =>
            {
                //Connections pass the tunnel, then TLS, then http; a plain one goes from the tunnel straight to http.
                ConnectionDelegate plain = null;
                listen.Use(tls => connection => Tunnel(connection, tls, plain));
                listen.UseHttps(certificate);
                listen.Use(http => plain = http);
            }));
            WebApplication app = builder.Build();
            app.MapGet("/check", (string ConfName, string Version) => Conf(ConfName, Version)).RequireHost("conf.example:443");
            app.MapGet("/MCSDK/{set}/", (string set, string action, string arg) => Tool(set, action, arg)).RequireHost("toolverification.example:443");
            app.MapGet("/check", () => "0").RequireHost("accounts.example");
            return app;
        }

        //A self-signed certificate for the https hosts.
        static X509Certificate2 Certificate()
        {
            CertificateRequest request = new CertificateRequest("CN=MelmeRa servers", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("conf.example");
            names.AddDnsName("toolverification.example");
            request.CertificateExtensions.Add(names.Build());
            X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "servers.pem"), certificate.ExportCertificatePem());
            return certificate;
        }

        //A proxy's CONNECT request opens a tunnel to the https hosts; any other request is served in plain http.
        static async Task Tunnel(ConnectionContext connection, ConnectionDelegate tls, ConnectionDelegate plain)
        {
            PipeReader input = connection.Transport.Input;
            ReadResult read = await input.ReadAtLeastAsync(8);
            string head = Encoding.ASCII.GetString(read.Buffer);
            if (!head.StartsWith("CONNECT "))
            {
                input.AdvanceTo(read.Buffer.Start);
                await plain(connection);
                return;
            }
            while (!head.Contains("\r\n\r\n"))
            {
                if (read.IsCompleted)
                {
                    return;
                }
                input.AdvanceTo(read.Buffer.Start, read.Buffer.End);
                read = await input.ReadAsync();
                head = Encoding.ASCII.GetString(read.Buffer);
            }
            input.AdvanceTo(read.Buffer.GetPosition(head.IndexOf("\r\n\r\n") + 4));
            await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
            await tls(connection);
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
