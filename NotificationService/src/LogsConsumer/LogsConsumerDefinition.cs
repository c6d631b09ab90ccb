/*
 * Declares the shape of the stored log configuration: a section of outputs, each with an id, a
 * name and a repository setting. Also declares the definition that joins a factory and a
 * configurator, both built over the same IConfigurationService, under the "Logs" descriptor.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using System.Collections.Generic;

namespace NotificationService.LogsConsumer
{
    [ConfigurationFileName("Logs.config")]
    public class LogConfigration
    {
        public List<OutputLog> Outputs { get; set; } = new List<OutputLog>();
    }

    public class LogSettings
    {
        public string Repository { get; set; }
    }

    public class OutputLog
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public LogSettings Settings { get; set; }
    }

    public class LogsConsumerDefinition : IConsumerDefinition
    {
        /// <summary>
        /// LogsConsumer.Descriptor returns this same constant, so consumers built by the factory
        /// report the definition's descriptor.
        /// </summary>
        internal const string LogsDescriptor = "Logs";

        private readonly ILogger _logger;

        public LogsConsumerDefinition(ILogger<LogsConsumerDefinition> logger,
                                      IConfigurationService configService)
        {
            _logger = logger;
            Factory = new LogsConsumersFactory(_logger, configService);
            Configurator = new LogsConsumerConfigurator(configService);
        }

        public string Descriptor => LogsDescriptor;

        public IConsumersFactory Factory { get; }
        public IConsumerConfigurator Configurator { get; }
        public IExplorer Explorer { get; }
    }
}
