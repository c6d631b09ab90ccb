/*
 * Writes each incoming notification event as one timestamped line to the console, in the colour
 * set for its output. It passes a zero time span and null to the base consumer, and its descriptor
 * ties it to the console definition.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NotificationService.Core;

namespace NotificationService.ConsoleConsumer
{
    public class ConsoleConsumer : BaseConsumer
    {
        private readonly ConsoleColor _foreground;

        internal ConsoleConsumer(string id, ConsoleColor foreground): base(id, TimeSpan.Zero, null)
        {
            _foreground = foreground;
        }

        public override string Descriptor => ConsoleConsumerDefinition.ConsoleDescriptor;

        public override async Task Process(INotificationsEvent message)
        {
            ConsoleHelper.WriteLine($"[{DateTime.Now:o}] - {message}", _foreground);

            await Task.CompletedTask;
        }
    }
}
