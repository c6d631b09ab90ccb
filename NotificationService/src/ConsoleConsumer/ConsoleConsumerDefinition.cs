/*
 * Groups the console consumer under the "Console" descriptor, building a factory and a
 * configurator that share one configuration service. Explorer is never assigned, so it stays null.
 */
using NotificationService.Core;
using NotificationService.Core.Configuration;

namespace NotificationService.ConsoleConsumer
{
    public class ConsoleConsumerDefinition : IConsumerDefinition
    {
        internal const string ConsoleDescriptor = "Console";

        public ConsoleConsumerDefinition(IConfigurationService configService)
        {
            Factory = new ConsoleConsumerFactory(configService);
            Configurator = new ConsoleConfigurator(configService);
        }

        public string Descriptor => ConsoleDescriptor;

        public IConsumersFactory Factory { get; }

        public IConsumerConfigurator Configurator { get; }

        public IExplorer Explorer { get; }
    }
}
