using System;

namespace BrataLio.Xbox.ServiceAccess
{
    public class CompleteCustomRequestArgs : EventArgs
    {
        public CompleteCustomRequestArgs(CustomResultBase result)
        {
            Result = result;
        }

        public CustomResultBase Result { get; set; }
    }

    public abstract class CustomProviderBase<TRequest,TResult> : ICustomProvider 
        where TRequest : ICustomRequest
        where TResult : CustomResultBase
    {
        private object _state;
        private Action<object, CustomResultBase> _callback;
        protected abstract void OnProcess(TRequest request);
        protected abstract void OnCancel();

        /// <summary>
        /// Gets if the worker is processing a request
        /// </summary>
        public bool IsProcessing { get; private set; }
        /// <summary>
        /// Gets if the worker is canceled
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// An user state object. Useful for storing lists to populate lists, etc.
        /// </summary>
        public object UserState { get; set; }

        /// <summary>
        /// Only the first completion while processing reaches the callback; later calls, or calls
        /// before a callback is set, are dropped.
        /// </summary>
        protected void NotifyCompleted(TResult result)
        {
            if (IsProcessing && _callback != null)
            {
                IsProcessing = false;
                _callback(_state, result);
            }
        }

        public void SetNotifyCompleted(object state,Action<object,CustomResultBase> callback)
        {
            _state = state;
            _callback = callback;
        }

        /// <summary>
        /// Cancels the request.
        /// </summary>
        public void Cancel()
        {
            // Cancel only acts once and only while processing; OnCancel is expected to lead to
            // NotifyCompleted.
            if (IsProcessing && !IsCanceled)
            {
                IsCanceled = true;
                OnCancel();
            }
        }

        public void Process(ICustomRequest request)
        {
            // A second Process call while busy is ignored; a new request can be cancelled again.
            // The request is cast to TRequest and throws if it is another type.
            if (!IsProcessing)
            {
                IsProcessing = true;
                IsCanceled = false;
                OnProcess((TRequest)request);
            }
        }
    }
}
