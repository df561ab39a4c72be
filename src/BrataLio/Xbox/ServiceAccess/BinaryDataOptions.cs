/*
 * Requests the raw bytes at SourceUri and caches them under a key prefixed with "Binary - ", which
 * sets them apart from other cached results for the same URL; a null SourceUri throws.
 */
using System;

namespace BrataLio.Xbox.ServiceAccess
{
    public class BinaryDataOptions : CachingWebRequestBase 
    {
        public Uri SourceUri { get; set; }

        protected override string GetUrl()
        {
            return SourceUri.AbsoluteUri;
        }

        protected override string GetCacheKey()
        {
            return "Binary - " + SourceUri.AbsoluteUri;
        }
    }
}
