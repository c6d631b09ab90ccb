/*
 * Adds message settings to the shared consumer configuration base for one email destination.
 */
using NotificationService.Core;

namespace NotificationService.EmailConsumer.Configuration
{
  /// <summary>
  /// Email parameters.
  /// </summary>
  public class EmailDestination : ConsumerConfigurationModelBase
  {
    /// <summary>
    /// This is null until it is assigned.
    /// </summary>
    public DestinationSettings Settings { get; set; }
  }
}
