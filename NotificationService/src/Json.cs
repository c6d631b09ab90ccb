using Microsoft.AspNetCore.Mvc;
using NotificationService.Core;

namespace NotificationService
{
    internal static class Json
    {
        internal static void Configure(JsonOptions options)
        {
            // MVC JSON output shares the serializer settings set up by JsonHelper, so the API and
            // the core serialize alike.
            JsonHelper.Configure(options.JsonSerializerOptions);
        }
    }
}
