/*
 * Stored channel entry that adds Telegram ChannelSettings to the shared consumer configuration
 * base.
 */
using NotificationService.Core;

namespace NotificationService.TelegramConsumer
{
    public class TelegramChannel : ConsumerConfigurationModelBase
    {
        public ChannelSettings Settings { get; set; }
    }
}
