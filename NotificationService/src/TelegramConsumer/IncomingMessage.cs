/*
 * Wraps a Telegram update that holds a message or a channel post. It copies the text, the chat's
 * full name, the chat id and the chat type into read-only properties. Instances are made only
 * through Create, which picks the message from the update type and throws for any other kind of
 * update. Two messages are equal when their text matches ignoring case and their chat id and type
 * match. The nested comparer hashes the same fields the same way, so hashed collections can use it
 * to merge duplicates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;

namespace NotificationService.TelegramConsumer
{
    public class IncomingMessage : IEquatable<IncomingMessage>
    {
        /// <summary>
        /// Each read returns a new comparer instance; it holds no state, so any instance behaves
        /// the same.
        /// </summary>
        internal static IEqualityComparer<IncomingMessage> Comparer { get { return new MessageComparer(); } }

        internal static IncomingMessage Create(Update update)
        {
            return new IncomingMessage(update);
        }

        public string Name { get; }
        public string Text { get; }
        public long Chat { get; }
        public ChatType Type { get; }

        public string PhotoId { get; }

        private IncomingMessage(Update update)
        {
            var msg = GetMessage(update);
            Name = msg.Chat.GetFullName();
            Text = msg.Text;
            Chat = msg.Chat.Id;
            Type = msg.Chat.Type;
        }

        /// <summary>
        /// Only Message and ChannelPost updates carry a usable message. The listed types throw
        /// NotSupportedException, and any enum value not listed falls to
        /// ArgumentOutOfRangeException.
        /// </summary>
        private Message GetMessage(Update update)
        {
            return update.Type switch
            {
                UpdateType.Message => update.Message,
                UpdateType.ChannelPost => update.ChannelPost,

                UpdateType.Unknown or UpdateType.InlineQuery or UpdateType.ChosenInlineResult or UpdateType.CallbackQuery
                or UpdateType.EditedMessage or UpdateType.EditedChannelPost or UpdateType.ShippingQuery or
                UpdateType.PreCheckoutQuery or UpdateType.Poll or UpdateType.PollAnswer => throw new NotSupportedException($"Update '{update.Type}'not supported"),

                _ => throw new ArgumentOutOfRangeException(nameof(update.Type)),
            };
        }

        public override string ToString()
        {
            return $"Message: [{Type} {Chat}] {Text}]";
        }

        public bool Equals([AllowNull] IncomingMessage other)
        {
            if (other is null)
            {
                return false;
            }

            return string.Equals(Text, other.Text, StringComparison.OrdinalIgnoreCase) && Chat == other.Chat && Type == other.Type;
        }

        private class MessageComparer : IEqualityComparer<IncomingMessage>
        {
            /// <summary>
            /// The same reference, including both null, counts as equal. A null x with a non-null y
            /// is unequal. Otherwise it defers to IncomingMessage.Equals, which returns false for a
            /// null y.
            /// </summary>
            public bool Equals([AllowNull] IncomingMessage x, [AllowNull] IncomingMessage y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x is null)
                {
                    return false;
                }

                return x.Equals(y);
            }

            public int GetHashCode([DisallowNull] IncomingMessage obj)
            {
                // The text is hashed ignoring case, so it agrees with the case-insensitive text
                // match in Equals. Null text hashes to 0.
                var textHash = obj.Text == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Text);
                return CombineHashCodes(textHash, obj.Chat, obj.Type);
            }

            /// <summary>
            /// Values at even positions fold into h1 and values at odd positions fold into h2. For
            /// the call above, the text hash and Type go into h1 and Chat goes into h2.
            /// </summary>
            internal static int CombineHashCodes(params object[] objects)
            {
                int h1 = 352654597;
                int h2 = h1;
                int i = 0;
                foreach (object obj in objects)
                {
                    if (i % 2 == 0)
                    {
                        h1 = ((h1 << 5) + h1 + (h1 >> 27)) ^ obj.GetHashCode();
                    }
                    else
                    {
                        h2 = ((h2 << 5) + h2 + (h2 >> 27)) ^ obj.GetHashCode();
                    }
                    ++i;
                }
                // The unchecked multiply and add wrap on overflow instead of throwing, so the
                // result is always an int.
                return unchecked(h1 + (h2 * 1566083941));
            }
        }
    }
}
