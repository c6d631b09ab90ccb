/*
 * Mailbox read from configuration: an e-mail address and its display name, copied into an
 * EmailAddress when a message is built.
 */
namespace NotificationService.EmailConsumer.Configuration
{
    public class DestinationAddress
    {
        public string Email { get; set; }
        public string Name { get; set; }
    }
}
