// Stand-in for the seller's server: answers the app's page and image requests, which reach it through the HTTP proxy setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace ZALNOZA.Server
{
    public sealed class ServerOptions
    {
        public int HttpPort { get; set; } = 5080;
        public int SmtpPort { get; set; } = 2525;
        public string DataFile { get; set; } = Path.Combine(Path.GetDirectoryName(typeof(ServerOptions).Assembly.Location), "seed.json");
        public string MailDir { get; set; } = "mail";
        public bool ApprovalWaits { get; set; }
        public TextWriter Log { get; set; } = Console.Out;

        public static ServerOptions FromEnvironment()
        {
            static string Get(string name) => Environment.GetEnvironmentVariable(name) is { Length: > 0 } v ? v : null;
            var o = new ServerOptions();
            o.HttpPort = int.TryParse(Get("ZALNOZA_SERVER_PORT"), out var http) ? http : o.HttpPort;
            o.SmtpPort = int.TryParse(Get("ZALNOZA_SMTP_PORT"), out var smtp) ? smtp : o.SmtpPort;
            o.MailDir = Get("ZALNOZA_MAIL_DIR") ?? o.MailDir;
            o.DataFile = Get("ZALNOZA_DATA") ?? o.DataFile;
            o.ApprovalWaits = Get("ZALNOZA_APPROVAL_WAITS") == "1";
            return o;
        }
    }

    public sealed class SellerServer : IAsyncDisposable
    {
        readonly ServerOptions options;
        WebApplication web;
        MailReceiver mail;

        public ServerState State { get; }

        SellerServer(ServerOptions options)
        {
            this.options = options;
            State = ServerState.Load(options.DataFile);
            State.ApprovalWaits |= options.ApprovalWaits;
            State.SmtpPort = options.SmtpPort;
        }

        public static async Task<SellerServer> StartAsync(ServerOptions options)
        {
            var server = new SellerServer(options);
            try
            {
                server.mail = new MailReceiver(options, server.State, server.Log);
                var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
                builder.WebHost.UseKestrelCore().ConfigureKestrel(k => k.Listen(IPAddress.Loopback, options.HttpPort));
                server.web = builder.Build();
                server.web.Run(server.Handle);
                await server.web.StartAsync();
            }
            catch
            {
                await server.DisposeAsync();
                throw;
            }
            server.Log($"Seller server on http://127.0.0.1:{options.HttpPort}, mail receiver on 127.0.0.1:{options.SmtpPort} -> {Path.GetFullPath(options.MailDir)}");
            return server;
        }

        public async ValueTask DisposeAsync()
        {
            if (mail != null)
                await mail.DisposeAsync();
            if (web != null)
            {
                await web.StopAsync();
                await web.DisposeAsync();
            }
        }

        internal void Log(string line)
        {
            lock (options.Log)
            {
                options.Log.WriteLine(line);
                options.Log.Flush();
            }
        }

        async Task Handle(HttpContext context)
        {
            var request = context.Request;
            var path = Regex.Replace(request.Path.Value ?? "", "/+", "/");
            var images = path.IndexOf("/images/", StringComparison.OrdinalIgnoreCase);
            if (images >= 0)
            {
                byte[] bytes;
                lock (State)
                    bytes = State.Images.GetValueOrDefault(path.Substring(images));
                if (bytes == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";
                await context.Response.Body.WriteAsync(bytes);
                return;
            }
            var page = path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) ? Pages.Find(Path.GetFileNameWithoutExtension(path)) : null;
            if (page == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var call = new Call { State = State, Request = request, Log = Log };
            if (request.HasFormContentType && (await request.ReadFormAsync()).Files.FirstOrDefault() is { } file)
            {
                using var buffer = new MemoryStream();
                await file.CopyToAsync(buffer);
                call.FileName = file.FileName;
                call.File = buffer.ToArray();
            }
            object answer;
            lock (State)
                answer = page.Invoke(null, new object[] { call });
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(answer, new PlainDecimal()));
        }
    }

    sealed class PlainDecimal : JsonConverter<decimal>
    {
        // Amounts as the seller's pages write them: 1250, 2.5 (no trailing zeros).
        public override void WriteJson(JsonWriter writer, decimal value, JsonSerializer serializer) =>
            writer.WriteRawValue((value / 1.0000000000000000000000000000m).ToString(CultureInfo.InvariantCulture));

        public override decimal ReadJson(JsonReader reader, Type objectType, decimal existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            throw new NotSupportedException();

        public override bool CanRead => false;
    }

    static class Placeholder
    {
        // A blank 1x1 light grey PNG: the picture of every product and category of the seed.
        public static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mN49+4dAAWYAssXhs4YAAAAAElFTkSuQmCC");
    }
}
