/*
 * Sets the tuning options of the in-memory cache that the caller passes in.
 */
using Microsoft.Extensions.Caching.Memory;
using System;
using Microsoft.Extensions.DependencyInjection;

namespace NotificationService.Configuration
{
    static class MemoryCache
    {
        internal static void Configure(MemoryCacheOptions options)
        {
            // When the cache goes over its size limit, compaction tries to free half of it.
            options.CompactionPercentage = 0.5;
            options.ExpirationScanFrequency = TimeSpan.FromSeconds(10);
        }
    }
}
