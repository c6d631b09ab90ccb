namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    /// One analytics server entry; Id is the key that EventSourceSettings.EndPointId refers to.
    /// </summary>
    public class EndPoint
    {
        /// <summary>
        ///     Устройство видеоанализа
        /// </summary>
        /// <value>Строковый идентификатор в GUID формате</value>
        public string Id { get; set; }
        
        public EndPointSettings Settings { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Throws NullReferenceException when Settings is null.
            return $"{Id} ({Settings.Address})";
        }
    }

    /// <summary>
    /// Connection details for one server. Once stored, Password holds the value encoded by the
    /// password protection service, not plain text.
    /// </summary>
    public class EndPointSettings
    {
        /// <summary>
        ///     Адрес сервера событий Video Analytics
        /// </summary>
        /// <value>Строка вида "http://192.168.3.20/axis-cgi/va_get_events.cgi"</value>
        public string Address { get; set; }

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
