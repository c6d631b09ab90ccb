/*
 * Exception that keeps the bot token it was created with in its Token property.
 */
using System;

namespace NotificationService.TelegramConsumer
{
    public class IncorrectTelegramTokenException : Exception
    {
        public string Token { get; }

        public IncorrectTelegramTokenException(string token)
        {
            Token = token;
        }
    }
}
