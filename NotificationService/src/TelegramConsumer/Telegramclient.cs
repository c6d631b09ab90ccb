/*
 * Adapts the Telegram.Bot client to the service's ITelegramClient. Numeric chat ids are wrapped in
 * ChatId values, and the methods return the Telegram message ids of what they send. Photos are
 * sent from in-memory byte arrays wrapped in streams, and each stream is disposed only after the
 * awaited upload has finished.
 */
using NotificationService.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

namespace NotificationService.TelegramConsumer
{
    public class Telegramclient : ITelegramClient
    {
        private readonly ITelegramBotClient _bot;

        public Telegramclient(ITelegramBotClient bot)
        {
            _bot = bot;
        }

        public Task DeleteMessageAsync(long chatId, int messageId, CancellationToken token)
        {
            var chatid = new ChatId(chatId);
            return _bot.DeleteMessage(chatid, messageId, token);

        }

        public async Task<long> GetChatAsync(string chatid, CancellationToken token = default)
        {
            var chat = await _bot.GetChat(chatid, token);
            return chat.Id;
        }

        public async Task<int[]> SendMediaGroupAsync(long chatId, IEnumerable<Image> images, CancellationToken token)
        {
            // The list is declared outside the try so that the finally block can dispose every
            // stream created before a failure, including one raised by the send.
            var streams = new List<Stream>();
            try
            {
                var inputMedia = new List<IAlbumInputMedia>();

                // Shows the upload-photo status in the chat before the album is built and sent.
                await _bot.SendChatAction(chatId, ChatAction.UploadPhoto, cancellationToken: token);

                foreach (var image in images)
                {
                    // Each stream reads the image bytes without copying them and is read-only.
                    var stream = new MemoryStream(image.Data, false);
                    // Each file gets a random name with its extension stripped. Each image's Name
                    // becomes the caption of its photo.
                    var file = InputFile.FromStream(stream, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
                    inputMedia.Add(new InputMediaPhoto(file) { Caption = image.Name });
                    streams.Add(stream);
                }

                var messages = await _bot.SendMediaGroup(chatId, inputMedia, cancellationToken: token);

                // Returns one id per message Telegram sent back for the album, in the order
                // returned.
                return messages.Select(x => x.MessageId).ToArray();
            }
            finally
            {
                foreach (var stream in streams)
                    await stream.DisposeAsync();
            }
        }

        public async Task<int> SendPhotoAsync(long chatId, byte[] imageBuffer, string message, CancellationToken token = default)
        {
            using Stream stream = new MemoryStream(imageBuffer);
            var element = InputFile.FromStream(stream);
            var chatid = new ChatId(chatId);

            // The message text is sent as the photo's caption.
            var msgPhoto = await _bot.SendPhoto(chatid, element, message, cancellationToken: token);

            return msgPhoto.MessageId;
        }

        public async Task<int> SendTextMessageAsync(long chatId, string message, CancellationToken token = default)
        {
            var chatid = new ChatId(chatId);

            var msg = await _bot.SendMessage(chatid, message, cancellationToken: token);
            return msg.MessageId;
        }
    }
}
