/*
 * Creates consumers from the current e-mail configuration section. Each stored destination becomes
 * one EmailConsumer, and all of them share the injected logger, sender, analytics and password
 * services.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using NotificationService.Core.Contracts;
using NotificationService.EmailConsumer.Configuration;

namespace NotificationService.EmailConsumer
{
    internal class EmailConsumerFactory : IConsumersFactory
    {
        private readonly IConfigurationService _configService;
        private readonly IAnalyticsInfo _analyticsInfo;
        private readonly IPasswordProtectionService _protector;
        private readonly IEmailService _emailService;
        private readonly ILogger _logger;

        public EmailConsumerFactory(ILogger logger, IEmailService emailService, IConfigurationService config, IAnalyticsInfo analyticsInfo, IPasswordProtectionService protector)
        {
            _logger = logger;
            _emailService = emailService;
            _configService = config;
            _analyticsInfo = analyticsInfo;
            _protector = protector;
        }

        /// <summary>
        /// Reads the section on every call, so the consumers reflect the latest saved destinations.
        /// A section without a destination list yields an empty array. Each call returns new
        /// consumer instances, each with its own queue and circuit breaker.
        /// </summary>
        public async Task<IConsumer[]> GetConsumers()
        {
            var config = await _configService.GetSection<EmailConfiguration>();
            var consumers = new List<EmailConsumer>();
            if (config.Destinations == null) return System.Array.Empty<IConsumer>(); 
            foreach (var destination in config.Destinations)
            {
                consumers.Add(new EmailConsumer(_logger, _emailService, _analyticsInfo, _protector, destination));
            }

            return consumers.ToArray();
        }
    }
}
