using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace NotificationService.AnalyticsEventProvider
{
    public static class EndPointExtensions
    {
        /// <summary>
        ///     Получение точки подключения из конфигурации по её ключу
        /// </summary>
        /// <param name="config">Конфигурация провайдера</param>
        /// <param name="endPointId">Ключ точки подключения из конфигурации</param>
        [return: NotNull]
        public static EndPoint GetEndPoint(this AnalyticsConfiguration config, [NotNull] string endPointId)
        {
            // Compares ids exactly, unlike EndPointConfigurator, which ignores case; a null list
            // also throws EndPointNotFoundException.
            return config.EndPoints?.FirstOrDefault(p => p.Id == endPointId) 
                   ?? throw new EndPointNotFoundException(endPointId);
        }
    }
}
