using System;
using System.Net;
using Microsoft.Xbox;

namespace BrataLio.Xbox.ServiceAccess
{
    public abstract class WebRequestBase : IWebRequest
    {
        protected abstract string GetUrl();

        public WebRequestBase()
        {
            // Default of two automatic retries; set to zero to fail on the first error.
            AutoRetryCount = 2;
        }

        /// <summary>
        /// Provides an intuitive name useful for logging and tracing
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Indicates whether or not the request should just
        /// use fake results.  If true for all requests, doesn't
        /// really provide value...
        /// </summary>
        public bool IsFake { get; set; }

        /// <summary>
        /// Timeout for the html request
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// Allows inheritors to provide additional info
        /// about the request.  For instance, if this is a POST request,
        /// etc...
        /// </summary>
        /// <param name="request"></param>
        protected virtual void ModifyRequest(WebRequest request)
        {
        }

        /// <summary>
        /// Returning None means no body is written and WriteRequestStream is not needed.
        /// </summary>
        protected virtual RequestStreamKind HasRequestStream()
        {
            return RequestStreamKind.None;
        }

        protected virtual void WriteRequestStream(RequestStreamWriter writer)
        {
        }

        /// <summary>
        /// DoRequest is called before the worker is returned, so the callback may run before the
        /// caller holds the returned item.
        /// </summary>
        public IRequestItem Invoke<T>(Action<IRequestBase, T> callback) where T : ResultBase
        {
            var worker = new WebRequestWorker<T>(this, callback);
            worker.DoRequest();
            return worker;
        }

        /// <summary>
        /// These internal wrappers let the worker reach the protected hooks without making them
        /// public.
        /// </summary>
        internal string GetUrlInternal()
        {
            return GetUrl();
        }

        internal RequestStreamKind HasRequestStreamInternal()
        {
            return HasRequestStream();
        }

        internal void ModifyRequestInternal(WebRequest request)
        {
            ModifyRequest(request);
        }

        internal void WriteRequestStreamInternal(RequestStreamWriter writer)
        {
            WriteRequestStream(writer);
        }

        /// <summary>
        /// Marks the request as one whose failure should prompt the user to retry.
        /// </summary>
        public bool IsPromptingRetry { get; set; }

        public object UserState { get; set; }

        public int AutoRetryCount { get; set; }
    }

    public abstract class CachingWebRequestBase : WebRequestBase, ICacheOptions
    {
        /// <summary>
        /// The one-day default is set once per process; changing DefaultLifetime later affects only
        /// requests created afterwards.
        /// </summary>
        static CachingWebRequestBase()
        {
            DefaultLifetime = TimeSpan.FromDays(1);
        }

        public static TimeSpan DefaultLifetime { get; set; }

        public CachingWebRequestBase()
        {
            // Lifetime is captured at construction, so a per-request override must be set after
            // the constructor runs.
            CacheLifetime = DefaultLifetime;
        }
        
        /// <summary>
        /// The amount of time the entire cached item should be valid for--
        /// includes the expiration time.
        /// </summary>
        public TimeSpan CacheLifetime { get; set; }

        protected abstract string GetCacheKey();

        /// <summary>
        /// Computed on every read; GetCacheKey should return the same key for the same request or
        /// cached entries will not be found.
        /// </summary>
        public string CacheKey
        {
            get { return GetCacheKey(); }
        }
    }
}
