/*
 * Runs a custom request where the result object does the work itself. DoRequest queues
 * ProcessRequest on the thread pool. ProcessRequest creates a T, casts it to CustomResultBase and
 * starts it with OnCompleted as its finish callback. OnCompleted then delivers the result on the
 * UI dispatcher. Cancelling either asks a running result to stop through StartCancel or completes
 * at once with a cancelled result. Any exception that escapes ProcessRequest becomes an error
 * result.
 */
using System;
using System.Threading;
using BrataLio.Xbox.ServiceAccess.Helpers;
using Microsoft.Xbox.Core;
using System.Windows;

namespace BrataLio.Xbox.ServiceAccess
{
    internal class CustomRequestWorker<T> : IRequestItem, IRetryItem
        where T : ResultBase
    {
        private IRequestBase _request;
        private Action<IRequestBase, T> _resultCallback;
        private bool _isRunning;
        /// <summary>
        /// A new result is created for each attempt. T needs a public parameterless constructor and
        /// must derive from CustomResultBase, otherwise the cast in ProcessRequest throws and
        /// DoRequest completes with an error.
        /// </summary>
        private ResultBase _result;

        public CustomRequestWorker(IRequestBase request, Action<IRequestBase, T> callback)
        {
            _request = request;
            _resultCallback = callback;
        }
        /// <summary>
        /// Marks the worker running and records it as the last request before handing the work to a
        /// pool thread. IRetryItem.Retry calls this again on the same worker.
        /// </summary>
        public void DoRequest()
        {
            _isRunning = true;
            ServiceStartupInfo.LastRequest = this;
            ThreadPool.QueueUserWorkItem((data) =>
            {
                if (ServiceStartupInfo.AllowMultipleHardwareThreads)
                    Thread.CurrentThread.SetThreadProcessorAffinity(5);

                try
                {
                   
                    ProcessRequest();
                }
                catch (Exception ex)
                {
                    // The exception is logged and carried in a fresh result, so the caller still
                    // gets a callback.
                    var error = GetErrorInfo(ex, "Error starting request");
                    _result = Activator.CreateInstance<T>();
                    _result.Error = error;
                    OnCompleted();
                }

            }, null);
        }
        private void OnCompleted()
        {

            // Callback, result and request are cleared and the worker stops running after the
            // first call, so later completions or cancellations are ignored.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (_resultCallback != null)
                    {
                         
                        _resultCallback(this._request, (T)_result);
                        _resultCallback = null;
                        // Until this dispatched call runs, IsRunning stays true, so a Cancel in
                        // that gap takes the StartCancel path.
                        _isRunning = false;
                        _result = null;
                        _request = null;
                    }

                });


        }
        /// <summary>
        /// A cancel that arrived before the pool thread ran yields a cancelled result instead of
        /// starting the work.
        /// </summary>
        private void ProcessRequest()
        {
            if (!IsCanceled)
            {
                _result = Activator.CreateInstance<T>();
                ((CustomResultBase)_result).StartProcess(_request, OnCompleted);

            }
            else
            {
                _result = Activator.CreateInstance<T>();
                _result.IsCanceled = true;
                OnCompleted();
            }
        }
        /// <summary>
        /// Logs the full exception text under the given name and wraps the exception in an
        /// ErrorInfo.
        /// </summary>
        private ErrorInfo GetErrorInfo(Exception e, string loggingName)
        {
            var ret = new ErrorInfo() { Exception = e };
            LoggerHelper.Error(loggingName + " exception = " + e.ToString());
            return ret;
        }
        /// <summary>
        /// The public cancel shares the IRetryItem path, so either entry cancels only once.
        /// </summary>
        public void Cancel()
        {
            ((IRetryItem)this).Cancel();
        }

        public bool IsCanceled
        {
            get;
            private set;
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public IRequestBase GetRequest()
        {
            return _request;
        }

        #region IRetryItem Members

        string IRetryItem.FriendlyName
        {
            get
            {
                // Null once the result has been delivered, because OnCompleted clears the request.
                if (_request == null)
                    return null;

                return _request.FriendlyName;
            }
        }

        void IRetryItem.Retry()
        {
            DoRequest();
        }

        /// <summary>
        /// A running result is asked to stop through StartCancel. Otherwise the worker completes at
        /// once with a cancelled result, creating one if no attempt has started yet.
        /// </summary>
        void IRetryItem.Cancel()
        {
            if (!IsCanceled)
            {
                IsCanceled = true;
                if (_result != null)
                {
                    if (this._isRunning)
                    {
                        ((CustomResultBase)_result).StartCancel(_request);

                    }
                    else
                    {
                        _result.IsCanceled = true;
                        OnCompleted();
                    }
                }
                else
                {
                    _result = Activator.CreateInstance<T>();
                    _result.IsCanceled = true;
                    OnCompleted();
                }

            }
        }

        #endregion
    }
}
