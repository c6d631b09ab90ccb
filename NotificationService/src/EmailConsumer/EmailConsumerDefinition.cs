/*
 * Registers the e-mail consumer type under the "Email" descriptor. It builds the configurator that
 * edits destinations and the factory that creates the consumers, and both share the same
 * configuration and password protection services.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;

namespace NotificationService.EmailConsumer
{
    /// <summary>
    /// Конфигуратор
    ///  Фабрика
    /// </summary>
    public class EmailConsumerDefinition : IConsumerDefinition
    {
        /// <summary>
        /// Also returned by EmailConsumer.Descriptor, so the consumers and their definition report
        /// the same value.
        /// </summary>
        internal const string EmailDescriptor = "Email";
        public EmailConsumerDefinition(ILogger<EmailConsumerDefinition> logger, IEmailService emailService, IConfigurationService config, IAnalyticsInfo analyticsInfo, IPasswordProtectionService protector)
        {
            Configurator = new EmailConsumerConfigurator(config, protector);
            Factory = new EmailConsumerFactory(logger, emailService, config, analyticsInfo, protector);
        }


        public string Descriptor => EmailDescriptor;
        public IConsumersFactory Factory { get; }
        public IConsumerConfigurator Configurator { get; }
        public IExplorer Explorer { get; }
    }
}
