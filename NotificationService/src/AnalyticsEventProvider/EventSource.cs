namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    /// One event source bound to a server through Settings.EndPointId.
    /// </summary>
    public sealed class EventSource
    {
        /// <summary>
        ///     Источник видеоаналитики
        /// </summary>
        /// <value>Строковый идентификатор в GUID формате</value>
        public string Id { get; set; }

        /// <summary>
        ///     Параметры подключения к камере
        /// </summary>
        public EventSourceSettings Settings { get; set; }
    }
}
