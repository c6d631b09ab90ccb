/*
 * Top-level email settings, holding a list of destinations and tagged with the file name
 * "Email.config".
 */
using System.Collections.Generic;
using NotificationService.Core.Configuration;

namespace NotificationService.EmailConsumer.Configuration
{
  [ConfigurationFileNameAttribute("Email.config")]
  public class EmailConfiguration
  {
    /// <summary>
    /// This starts as an empty list, so it is not null when nothing assigns it.
    /// </summary>
    public List<EmailDestination> Destinations { get; set; } = new List<EmailDestination>();
  }
}
