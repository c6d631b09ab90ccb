/*
 * Read-only description of a Telegram chat: its name, numeric id, type as text and optional logo
 * bytes. Every Create overload funnels into the one private constructor. The overloads that take a
 * message copy the name, chat id and type from an IncomingMessage.
 */
using System;
using System.Text.Json.Serialization;
using Telegram.Bot.Types.Enums;

namespace NotificationService.TelegramConsumer
{
    public class TelegramChannelInfo
    {
        public static TelegramChannelInfo Create(string name, long chatId, ChatType type, byte[] logo)
        {
            return new TelegramChannelInfo(name, chatId, type, logo);
        }

        public static TelegramChannelInfo Create(IncomingMessage msg)
        {
            // No photo is supplied here, so Logo stays null.
            return Create(msg.Name, msg.Chat, msg.Type, null);
        }

        public static TelegramChannelInfo Create(IncomingMessage msg, byte[] photo)
        {
            return Create(msg.Name, msg.Chat, msg.Type, photo);
        }

        private TelegramChannelInfo(string name, long chatId, ChatType type, byte[] logo)
        {
            Name = name;
            // Type is stored as the enum's name, so ChatType.Channel becomes "Channel".
            Type = type.ToString();
            Id = chatId;
            Logo = logo;
        }

        public string Name { get; }

        public string Type { get; }

        public long Id { get; }

        public byte[] Logo { get; }


    }
}
