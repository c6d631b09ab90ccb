using System;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    /// Server connection details with the address already parsed into a Uri.
    /// </summary>
    public sealed class SourceServer
    {
        /// <summary>
        ///     Адрес сервера событий Video Analytics
        /// </summary>
        /// <value>Строка вида "http://192.168.3.20/axis-cgi/va_get_events.cgi"</value>
        public Uri Address { get; set; }

        /// <summary>
        ///     Логин подключения сервера событий Video Analytics
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        ///     Пароль подключения сервера событий Video Analytics
        /// </summary>
        public string Password { get; set; }
    }
}
