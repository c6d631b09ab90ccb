/*
 * Plain settings for one email message: the server, sender, subject, main recipient and copied
 * recipients.
 */
using System.Collections.Generic;

namespace NotificationService.EmailConsumer.Configuration
{
  public class DestinationSettings
  {
    public DestinationServer Server { get; set; }

    public DestinationAddress From { get; set; }

    public string Subject { get; set; }

    public DestinationAddress To { get; set; }

    /// <summary>
    /// This has no initializer, so it stays null until it is assigned.
    /// </summary>
    public List<DestinationAddress> Copies { get; set; }
  }
}
