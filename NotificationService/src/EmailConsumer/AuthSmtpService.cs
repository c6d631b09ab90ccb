/*
 * Sends one EmailMessage through an SMTP server using MailKit. It connects with implicit TLS or
 * opportunistic STARTTLS and logs in. It then converts the message to MIME with the
 * MimeMessageBuilder extensions, adds each image as an attachment and sends it. The image streams
 * are kept in a list until the send finishes, because the MIME parts read from them while the
 * message is written, and only then are they disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using NotificationService.Core;
using NotificationService.Core.Contracts;
using NotificationService.Services;


namespace NotificationService.EmailConsumer
{
    public class AuthSmtpService : IEmailService
    {
        private readonly System.Text.Encoding _encoding = System.Text.Encoding.UTF8;

        public AuthSmtpService()
        {
        }

        public async Task SendMessageAsync(SmtpServer server, EmailMessage message)
        {

            using var client = new SmtpClient();
            // With UseSSL, TLS starts on connect (SslOnConnect). Otherwise STARTTLS is used only
            // if the server offers it, so the connection can stay plain.
            var socketOptions = server.UseSSL ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable;
            await client.ConnectAsync(server.Address, server.Port, socketOptions);
            try
            {
                // Removing NTLM from the offered mechanisms makes MailKit pick another mechanism
                // the server supports for these credentials.
                client.AuthenticationMechanisms.Remove("NTLM");
                // If the server offers no authentication, MailKit throws NotSupportedException.
                // The empty catch below swallows it, so the message is still sent without logging
                // in.
                await client.AuthenticateAsync(server.Credentials);
            }
            catch (NotSupportedException)
            {
            }

            var streams = new List<System.IO.Stream>();
            var mime = new MimeMessage()
                .SetFrom(_encoding,message.From)
                .SetTo(_encoding, message.To)
                .SetCc(_encoding, message.Copies)
                .SetSubject(_encoding, message.Subject)
                .SetText(_encoding, message.TextMessage);
            try
            {
                // A null Images collection is treated as no attachments.
                foreach (var image in message.Images ?? Array.Empty<Image>())
                {
                    // The stream wraps the image bytes read-only. It is not disposed inside the
                    // loop, because MimeKit reads it only when SendAsync writes the message.
                    var stream = new System.IO.MemoryStream(image.Data, false);
                    mime.AttachImage(stream, image.Type, image.Name);
                    streams.Add(stream);
                }
                await client.SendAsync(mime);
            }
            finally
            {
                // The streams are disposed whether sending succeeded or threw.
                foreach (var stream in streams)
                {
                    await stream.DisposeAsync();
                }
            }

        }
    }
}
