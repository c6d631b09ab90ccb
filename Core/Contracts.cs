using System.Collections.Generic;
using System.Threading.Tasks;

namespace NotificationService.Core.Contracts
{
    public interface IPasswordProtectionService
    {
        string Encode(string unprotectedPassword);
        string Decode(string protectedPassword);
    }

    /// <summary>
    /// Looks up the names of sources and their channels for messages.
    /// </summary>
    public interface IAnalyticsInfo
    {
        Task<List<SourceModel>> GetSourcesInfoFromNotificationEvents(IReadOnlyList<INotificationsEvent> messages);
    }

    public interface IEmailService
    {
        Task SendMessageAsync(SmtpServer server, EmailMessage message);
    }
}
