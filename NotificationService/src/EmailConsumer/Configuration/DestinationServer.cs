/*
 * SMTP connection settings from configuration. Password holds the form stored by the password
 * protection service, which is decoded just before each send.
 */
namespace NotificationService.EmailConsumer.Configuration
{
    public class DestinationServer
    {
        public string SmtpServer { get; set; }
        public short SmtpPort { get; set; }
        public bool UseSSL { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
    }
}
