/*
 * Writes a line to the console in a given colour and then restores the previous colour, under a
 * lock so concurrent writers cannot mix their colours.
 */
using System;

namespace NotificationService.ConsoleConsumer
{
    public static class ConsoleHelper
    {
        private static readonly object _sync = new object();

        public static void WriteLine(string line, ConsoleColor foreground = ConsoleColor.Gray)
        {
            lock (_sync)
            {
                var color = Console.ForegroundColor;

                Console.ForegroundColor = foreground;
                Console.WriteLine(line);
                Console.ForegroundColor = color;
            }
        }
    }
}
