/*
 * Sets up localization: resource files are looked up under "Resources". Request cultures are
 * limited to English and Russian, with Russian used when the request does not pick one of them.
 */
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Localization;

namespace NotificationService
{
    internal static class Localization
    {
        internal static void Configure(LocalizationOptions options)
        {
            options.ResourcesPath = "Resources";
        }

        internal static void RequestLocalizationOptions(RequestLocalizationOptions options)
        {
            var supportedCultures = new[]
            {
                new CultureInfo("en"),
                new CultureInfo("ru"),
            };

            // Culture and UI culture share one list, so a request cannot choose one language for
            // formatting and another for text.
            options.DefaultRequestCulture = new RequestCulture("ru");
            options.SupportedCultures = supportedCultures;
            options.SupportedUICultures = supportedCultures;
        }
    }
}
