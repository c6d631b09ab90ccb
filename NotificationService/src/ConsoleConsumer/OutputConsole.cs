/*
 * Data shapes for one configured console output: its display name, its id and its text colour.
 */
namespace NotificationService.ConsoleConsumer
{
    public class OutputConsole
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public OutputSettings Settings { get; set; }
    }

    public class OutputSettings
    {
        public System.ConsoleColor Color { get; set; }
    }
}
