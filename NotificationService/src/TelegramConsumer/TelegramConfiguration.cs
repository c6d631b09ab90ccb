/*
 * Root of the Telegram.config section. The configurator treats a null Channels list as holding no
 * channels.
 */
using NotificationService.Core.Configuration;
using System.Collections.Generic;

namespace NotificationService.TelegramConsumer
{
    [ConfigurationFileName("Telegram.config")]
    public class TelegramConfiguration
    {
        public List<TelegramChannel> Channels { get; set; }
    }
}
