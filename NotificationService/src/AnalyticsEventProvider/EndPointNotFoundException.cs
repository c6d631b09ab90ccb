using System;

namespace NotificationService.AnalyticsEventProvider
{
    /// <summary>
    ///     Исключение о том, что конечная точка не найдена в таблице
    /// </summary>
    public class EndPointNotFoundException : Exception
    {
        /// <inheritdoc/>
        public EndPointNotFoundException(string endPointId) : base("End Point '" + endPointId + "' not found")
        {
        }
    }
}
