/*
 * Holds the list of console outputs that is loaded from and saved to the configuration file named
 * by the attribute.
 */
using NotificationService.Core.Configuration;
using System.Collections.Generic;

namespace NotificationService.ConsoleConsumer
{
    [ConfigurationFileName("Console.config")]
    public class ConsoleConfigration
    {
        public List<OutputConsole> Outputs { get; set; }
    }
}
