/*
 * Registers the Telegram channel by building its configurator, consumers factory and explorer
 * once, in the constructor, from the same configuration service, so all three work on the same
 * stored Telegram settings under the Telegram descriptor.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;

namespace NotificationService.TelegramConsumer
{
    public class TelegramConsumerDefinition : IConsumerDefinition
    {
        /// <summary>
        /// Shared with TelegramConsumer.Descriptor.
        /// </summary>
        internal const string TelegramDescriptor = "Telegram";

        public TelegramConsumerDefinition(ILogger<TelegramConsumerDefinition> logger, IConfigurationService config, IAnalyticsInfo analyticsInfo)
        {
            Configurator = new TelegramConfigurator(config);
            // The definition's typed logger goes to the factory, which hands it to every consumer
            // it builds; the analytics lookup is used only by the consumers.
            Factory = new TelegramConsumersFactory(logger, config, analyticsInfo);
            Explorer = new TelegramExplorer(config);
        }

        public string Descriptor => TelegramDescriptor;
        public IConsumersFactory Factory { get; }
        public IConsumerConfigurator Configurator { get; }
        public IExplorer Explorer { get; }
    }
}
