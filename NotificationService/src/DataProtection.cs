/*
 * Sets a fixed application discriminator, so protected data is isolated under that name.
 */
using Microsoft.AspNetCore.DataProtection;

namespace NotificationService
{
    internal static class DataProtection
    {
        internal static void Configure(DataProtectionOptions options)
        {
            options.ApplicationDiscriminator = "NotificationServices";
        }
    }
}
