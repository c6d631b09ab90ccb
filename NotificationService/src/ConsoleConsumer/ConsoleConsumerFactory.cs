/*
 * Builds one ConsoleConsumer for each configured console output, taking the output's id and
 * colour. The section is loaded on every call, so the consumers match the outputs saved at that
 * moment. A missing Outputs list yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NotificationService.Core;
using NotificationService.Core.Configuration;

namespace NotificationService.ConsoleConsumer
{
    public class ConsoleConsumerFactory : IConsumersFactory
    {
        private readonly IConfigurationService _configService;

        public ConsoleConsumerFactory(IConfigurationService configService)
        {
            _configService = configService;
        }

        public async Task<IConsumer[]> GetConsumers()
        {
            try
            {
                var section = await _configService.GetSection<ConsoleConfigration>();
                var consumers = new List<ConsoleConsumer>();

                if (section.Outputs == null)
                {
                    return Array.Empty<IConsumer>();
                }

                foreach (var output in section.Outputs)
                {
                    // An output with null Settings throws here, and the catch below wraps that
                    // error.
                    consumers.Add(new ConsoleConsumer(output.Id, output.Settings.Color));
                }

                return consumers.ToArray();
            }
            catch (Exception e)
            {
                // Any failure, including one from loading the section, surfaces as this exception,
                // with the original as its inner exception.
                throw new NotificationServiceException("Console consumers initialization fails.", e);
            }
        }
    }
}
