/*
 * Plain data passed between the consumers and the mail and Telegram senders: source and channel
 * names for labelling events, images with their MIME type, the parts of an email, and Telegram
 * user and message records. GetExtension maps a MIME type to a file extension, and ITelegramClient
 * declares the bot calls made against a chat id.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace NotificationService.Core
{
    public class SourceModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<ChannelInfo> Channels { get; set; }
    }

    public class ChannelInfo
    {
        /// <summary>
        /// An int so it can be compared with INotificationsEvent.ChannelIndex in
        /// BaseConsumer.CreateLineMessage.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Image
    {
        public Image(string name, string type, byte[] data)
        {
            Name = name;
            Type = type;
            Data = data;
        }

        public string Name { get; }
        public string Type { get; }
        public byte[] Data { get; }

        /// <summary>
        /// The file extension, with its dot, for a MIME type.
        /// </summary>
        public static string GetExtension(string mimeType)
        {
            // Matches exactly and is case-sensitive: "image/jpeg" gives ".jpg", while
            // "IMAGE/JPEG", "image/webp" or null all fall through to ".bin".
            return mimeType switch
            {
                "image/jpeg" => ".jpg",
                "image/png" => ".png",
                "image/gif" => ".gif",
                "image/bmp" => ".bmp",
                _ => ".bin"
            };
        }
    }

    public class EmailAddress
    {
        public string Address { get; set; }
        public string DisplayName { get; set; }
    }

    public class SmtpServer
    {
        public string Address { get; set; }
        public int Port { get; set; }
        public bool UseSSL { get; set; }
        public ICredentials Credentials { get; set; }
    }

    public class EmailMessage
    {
        public EmailAddress From { get; set; }
        public EmailAddress To { get; set; }
        public IEnumerable<EmailAddress> Copies { get; set; }
        public string Subject { get; set; }
        public string TextMessage { get; set; }
        /// <summary>
        /// A read-only list; an image is kept as its name, MIME type and bytes.
        /// </summary>
        public IReadOnlyList<Image> Images { get; set; }
    }

    public class TelegramUser
    {
        public long Id { get; set; }
        public bool IsActive { get; set; }
    }

    public class TelegramMessage
    {
        public List<Image> Images { get; set; }
        public string TextMessage { get; set; }
    }

    public interface ITelegramClient
    {
        Task DeleteMessageAsync(long chatid, int messageId, CancellationToken token = default);
        /// <summary>
        /// Takes the chat as a string and returns it as the long that the other calls use.
        /// </summary>
        Task<long> GetChatAsync(string chatid, CancellationToken token = default);
        Task<int[]> SendMediaGroupAsync(long chatId, IEnumerable<Image> images, CancellationToken token = default);
        Task<int> SendPhotoAsync(long chatid, byte[] image, string message, CancellationToken token = default);
        Task<int> SendTextMessageAsync(long chatid, string message, CancellationToken token = default);
    }
}
