using Telegram.Bot.Types;

namespace NotificationService.TelegramConsumer
{
    internal static class ChatExtensions
    {
        /// <summary>
        /// The title of a group or channel, otherwise the first and last name of the user.
        /// </summary>
        internal static string GetFullName(this Chat chat)
        {
            return chat.Title ?? $"{chat.FirstName} {chat.LastName}".Trim();
        }
    }
}
