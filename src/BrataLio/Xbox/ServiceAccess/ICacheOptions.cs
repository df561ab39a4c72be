/*
 * Requests implementing this have successful results saved under CacheKey when the key is
 * non-empty.
 */
using System;

namespace BrataLio.Xbox.ServiceAccess
{
    public interface ICacheOptions
    {
        string CacheKey { get; }

        TimeSpan CacheLifetime { get; }
    }
}
