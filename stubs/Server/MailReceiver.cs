// Stand-in for the seller's mail server: takes the app's mails over SMTP on 127.0.0.1 and writes each to a folder.
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace ZALNOZA.Server
{
    sealed class MailReceiver : MessageStore, IAsyncDisposable
    {
        readonly CancellationTokenSource stop = new();
        readonly string folder;
        readonly ServerState state;
        readonly Action<string> log;
        readonly Task running;
        int count;

        public MailReceiver(ServerOptions options, ServerState state, Action<string> log)
        {
            folder = Path.GetFullPath(options.MailDir);
            this.state = state;
            this.log = log;
            var smtp = new SmtpServerOptionsBuilder().ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, options.SmtpPort)).AllowUnsecureAuthentication().AuthenticationRequired(false))
                .Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(this);
            // In this stub any user name and password are accepted, so the EPASSWD the app is
            // given is never checked, unlike a real mail server that checks logins.
            services.Add(new DelegatingUserAuthenticator((user, password) => true));
            running = new SmtpServer.SmtpServer(smtp, services).StartAsync(stop.Token);
            if (running.IsFaulted)
                running.GetAwaiter().GetResult();
        }

        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            var bytes = buffer.ToArray();
            var message = await MimeMessage.LoadAsync(new MemoryStream(bytes), cancellationToken);
            Directory.CreateDirectory(folder);
            string name;
            do
                name = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Interlocked.Increment(ref count));
            while (File.Exists(name + ".eml"));
            // In this stub each mail is only kept as an .eml file with its decoded attachments
            // beside it; nothing is delivered to the recipients, as a real mail server would do.
            await File.WriteAllBytesAsync(name + ".eml", bytes, cancellationToken);
            var mail = new ReceivedMail { From = transaction.From.AsAddress(), Subject = message.Subject, File = name + ".eml" };
            mail.To.AddRange(transaction.To.Select(t => t.AsAddress()));
            foreach (var part in message.Attachments.OfType<MimePart>())
            {
                var file = name + "-" + Path.GetFileName(part.FileName ?? "attachment");
                using (var stream = File.Create(file))
                    await part.Content.DecodeToAsync(stream, cancellationToken);
                mail.Attachments.Add(file);
            }
            lock (state)
                state.Mails.Add(mail);
            log($"Mail from {mail.From} to {string.Join(", ", mail.To)}: {mail.Subject} ({mail.Attachments.Count} attachments) -> {mail.File}");
            return SmtpResponse.Ok;
        }

        public async ValueTask DisposeAsync()
        {
            stop.Cancel();
            try
            {
                await running;
            }
            catch (OperationCanceledException)
            {
            }
            stop.Dispose();
        }
    }
}
