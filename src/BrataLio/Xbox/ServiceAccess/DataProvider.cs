/*
 * Routes web requests either to the cache or straight to the network. A request goes through the
 * cache first only if it implements ICacheOptions, the CacheManager is enabled, its key is
 * non-empty and its lifetime is positive. On the cache path a wrapper item loads from the cache;
 * on an error, unless cancelled, it starts the web request with the same callback. The caller
 * holds one IRequestItem and gets one callback either way.
 */
using System;

namespace BrataLio.Xbox.ServiceAccess
{
    /// <summary>
    /// Main class for performing web or caching requests.
    /// </summary>
    public static class DataProvider
    {
        /// <summary>
        /// If true, web requests and cache requests will not run.
        /// This may be used for debugging.
        /// </summary>
        public static bool FakeServiceCalls { get; set; }

        public static IRequestItem RequestXmlResponse<TData>(IWebRequest request,Action<IRequestBase,WebXmlResult<TData>> callback)
        {
            return RequestWeb(request, callback);
        }

        public static IRequestItem RequestJsonResponse<TData>(IWebRequest request, Action<IRequestBase, WebJsonResult<TData>> callback)
        {
            return RequestWeb(request, callback);
        }

        public static IRequestItem RequestWeb<TResult>(IWebRequest request, Action<IRequestBase, TResult> callback) where TResult : WebResultBase
        {
            // All three conditions must hold; for example, a zero CacheLifetime bypasses the cache
            // even when a key is set.
            if (request is ICacheOptions &&
                CacheManager.IsEnabled)
            {
                var cacheOptions = (ICacheOptions)request;
                if (!String.IsNullOrEmpty(cacheOptions.CacheKey) && cacheOptions.CacheLifetime > TimeSpan.Zero)
                {
                    return FetchFromCache(request, callback);
                }
            }

            return request.Invoke(callback);
        }

        public static IRequestItem RequestWebMultiple(MultipleWebRequestOptions request, Action<IRequestBase, MultipleResults> callback)
        {
            return request.Invoke(callback);
        }


        /// <summary>
        /// The wrapper is built before BeginLoad so that its OnFinished can serve as the completion
        /// handler. The options and callback travel as state, and the callback is stored as object
        /// and cast back to its typed Action in OnFinished.
        /// </summary>
        private static IRequestItem FetchFromCache<TResult>(IWebRequest request, Action<IRequestBase, TResult> callback) where TResult : WebResultBase
        {
            
            var cacheOptions= (ICacheOptions) request;
         
        
            var item = new CacheRequestItemWithFallback<TResult>()
            {
                OriginalRequest = request
            };
            item.CacheRequestItem = CacheManager.Instance.BeginLoad<TResult>(
                    cacheOptions.CacheKey,
                    cacheOptions.CacheLifetime,
                    new CacheRequestData()
                    {
                        Options = cacheOptions, 
                        ResultCallback = callback
                    },
                    item.OnFinished);
            return item;
        }

        class CacheRequestData
        {
            public ICacheOptions Options { get; set; }
            public object ResultCallback { get; set; }
        }

        /// <summary>
        /// Presents the cache load and the fallback web request as one item. Until the fallback
        /// starts, Cancel, IsCanceled and IsRunning go to the cache item; after it starts, they go
        /// to the web item.
        /// </summary>
        class CacheRequestItemWithFallback<TResult> : IRequestItem where TResult : WebResultBase
        {
            private IRequestItem _webRequestItem;
            private bool _isCanceled;

            public IRequestItem CacheRequestItem { get;  set; }
            public IWebRequest OriginalRequest { get; set; }

            internal void OnFinished(object state, TResult result)
            {
                var data = (CacheRequestData) state;
                // If the item was cancelled, an error result is passed to the callback instead of
                // starting a web request. The callback receives the options cast to IRequestBase.
                if (result.HasError && !_isCanceled)
                {
                    //cache is missed or could not read, make a new web request
                    _webRequestItem = OriginalRequest.Invoke<TResult>((Action<IRequestBase, TResult>) data.ResultCallback);
                }
                else
                {
                    ((Action<IRequestBase,TResult>)data.ResultCallback)((IRequestBase)data.Options,result);
                }
            }

            /// <summary>
            /// _isCanceled is set first, so a cache error that arrives later does not start the
            /// fallback web request.
            /// </summary>
            public void Cancel()
            {
                _isCanceled = true;
                if (_webRequestItem != null)
                {
                    _webRequestItem.Cancel();
                }
                else
                {
                    CacheRequestItem.Cancel();
                }
            }

            public bool IsCanceled
            {
                get
                {
                    if (_webRequestItem != null)
                    {
                        return _webRequestItem.IsCanceled;
                    }
                    return CacheRequestItem.IsCanceled;
                }
            }

            public bool IsRunning
            {
                get
                {
                    if (_webRequestItem != null)
                    {
                        return _webRequestItem.IsRunning;
                    }
                    return CacheRequestItem.IsRunning;
                }
            }

            public IRequestBase GetRequest()
            {
                return OriginalRequest;
            }
        }
    }
}
