/*
 * CustomRequestBase is the base for requests that a custom worker handles, rather than a plain
 * HTTP call. Invoke creates a CustomRequestWorker, starts it and returns it as the handle.
 * MultipleWebRequestOptions is the batch request that MultipleResults consumes; it starts with an
 * empty list and with retry prompting turned off.
 */
using System;
using System.Collections.Generic;

namespace BrataLio.Xbox.ServiceAccess
{
    public abstract class CustomRequestBase : IRequestBase
    {
        public object UserState { get; set; }
        /// <summary>
        /// Used on diagnostics reports for identifying the requested item.
        /// </summary>
        public string FriendlyName { get; set; }
        public bool IsPromptingRetry { get; set; }
        public int AutoRetryCount { get; set; }
        /// <summary>
        /// The timeout of the request.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// The worker is started before it is returned, so the caller receives a handle to a
        /// request that is already running.
        /// </summary>
        public IRequestItem Invoke<T>(Action<IRequestBase, T> callback) where T : ResultBase
        {
            var worker = new CustomRequestWorker<T>(this, callback);
            worker.DoRequest();
            return worker;
        }
    }

    public class MultipleWebRequestOptions : CustomRequestBase
    {
        public MultipleWebRequestOptions()
        {
            Requests = new List<IMultipleRequestItem>();
            IsPromptingRetry = false;
        }

        public List<IMultipleRequestItem> Requests { get; set; }
    }
}
