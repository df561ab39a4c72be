/*
 * Runs one HTTP request on a thread-pool thread and delivers a typed result once, on the UI
 * dispatcher. DoRequest queues ProcessRequest, which builds the HttpWebRequest, arms an optional
 * timeout timer, and then either writes a body through OnGotRequestStream or goes straight to
 * OnGotResponse. Every path ends in OnCompleted. There a timeout becomes an error, and the result
 * is then raised, retried automatically up to AutoRetryCount, or parked in RetryPromptQueue.
 * Cancel, the timers and the response callbacks run on different threads and coordinate through
 * the volatile flags and _lastWebRequest.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using BrataLio.Xbox.ServiceAccess.Helpers;
using Microsoft.Xbox.Core;
using System.Windows;


namespace BrataLio.Xbox.ServiceAccess
{
    internal class WebRequestWorker<T> : IRequestItem, IRetryItem
        where T : ResultBase
    {
        private WebRequestBase _request;
        /// <summary>
        /// OnTick restarts the request while fewer than this many ticks have found no response.
        /// With 3, the first two ticks restart the request and the third ends it with an error.
        /// </summary>
        private static readonly int _hackRetryCount = 3;
        /// <summary>
        /// Because this is false, none of the _timer blocks below run and OnTick is never armed.
        /// </summary>
        private static readonly bool _isHackTimerEnabled = false;
        /// <summary>
        /// Delay before OnTick checks whether the request has received a response.
        /// </summary>
        private static readonly TimeSpan _hackTimerWait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Automatic retries done so far, compared with AutoRetryCount in OnCompleted and reset to
        /// zero when the worker goes to the retry prompt.
        /// </summary>
        private int _retryCount;

        /// <summary>
        /// Result of the current attempt. Each attempt and each error path creates a new T, so T
        /// needs a public parameterless constructor.
        /// </summary>
        private ResultBase _result;
        /// <summary>
        /// The request in flight: Cancel aborts it, and OnTimeoutTick compares its timer state with
        /// it. OnCompleted clears it.
        /// </summary>
        private volatile HttpWebRequest _lastWebRequest;
        /// <summary>
        /// Holds the body filled by WriteRequestStreamInternal until OnGotRequestStream writes it
        /// into the request stream.
        /// </summary>
        private RequestStreamWriter _writer;
        /// <summary>
        /// Guards _timer, which Cancel, ProcessRequest, OnGotResponse and OnGotRequestStream
        /// replace or dispose from different threads.
        /// </summary>
        private object _timerLock = new object();

        private Action<IRequestBase, T> _resultCallback;
        /// <summary>
        /// Count of requests in flight across all workers, raised in ProcessRequest and lowered
        /// once per completion in OnCompleted.
        /// </summary>
        private static volatile int _activeRequests;
        private volatile bool _isRunning;
        /// <summary>
        /// Set by the first OnGotResponse of an attempt, so a second callback only aborts its own
        /// request. It is cleared before each retry.
        /// </summary>
        private volatile bool _haveResponseCallback;

        private Timer _timeoutTimer;
        /// <summary>
        /// Set when the timeout timer fires; OnCompleted then reports a timeout error instead of a
        /// cancellation.
        /// </summary>
        private bool _hasTimedOut;

        private Timer _timer;
        /// <summary>
        /// Set once OnTick has restarted the request. A restarted attempt does not count again in
        /// _activeRequests and gets no automatic retries.
        /// </summary>
        private bool _isTryingHack;
        private int _hackTimerRetries;

        private string _url = string.Empty;

        public WebRequestWorker(WebRequestBase request, Action<IRequestBase, T> callback)
        {
            _request = request;
            _resultCallback = callback;
        }

        /// <summary>
        /// Marks the worker running and hands ProcessRequest to the thread pool. Any exception that
        /// escapes ProcessRequest becomes an error result through OnCompleted.
        /// </summary>
        public void DoRequest()
        {
            _isRunning = true;
            ServiceStartupInfo.LastRequest = this;

            ThreadPool.QueueUserWorkItem((data) =>
            {
                if (ServiceStartupInfo.AllowMultipleHardwareThreads)
                    Thread.CurrentThread.SetThreadProcessorAffinity(5);

                // Skips the work if the worker stopped running before the pool thread picked it
                // up.
                if (_isRunning)
                {
                    try
                    {
                        ProcessRequest();
                    }
                    catch (Exception ex)
                    {
                        var error = GetErrorInfo(ex, "Error starting request");
                        _result = Activator.CreateInstance<T>();
                        _result.Error = error;
                        OnCompleted();
                    }
                }
            }, null);
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public bool IsCanceled
        {
            get;
            internal set;
        }

        /// <summary>
        /// Flags the cancellation, aborts the request in flight and disposes both timers so neither
        /// can fire afterwards. The aborted request's OnGotResponse then sees IsCanceled and
        /// finishes with a cancelled result, which OnCompleted turns into a timeout error when
        /// OnTimeoutTick made this call.
        /// </summary>
        public void Cancel()
        {
            IsCanceled = true;
            // Reads the volatile field once, so the null check and Abort use the same request.
            var lastWebRequest = _lastWebRequest;
            if (IsRunning && lastWebRequest != null)
            {
                lastWebRequest.Abort();
                _lastWebRequest = null;
            }
            if (_isHackTimerEnabled)
            {
                lock (_timerLock)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }
            }

            if (_timeoutTimer != null)
            {
                _timeoutTimer.Dispose();
                _timeoutTimer = null;
            }
            // Takes the worker off any pending user retry prompt so the prompt cannot restart a
            // cancelled request; a worker that waited there hands its result on as cancelled.
            if (RetryPromptQueue.Remove(this))
            {
                _result.IsCanceled = true;
                RaiseResult();
            }
        }

        public IRequestBase GetRequest()
        {
            return _request;
        }

        string IRetryItem.FriendlyName
        {
            get
            {
                if (_request == null)
                    return null;

                return _request.FriendlyName;
            }
        }

        /// <summary>
        /// Resumes a worker from the retry prompt. Clearing the two flags lets the new attempt's
        /// response and timeout be handled.
        /// </summary>
        void IRetryItem.Retry()
        {
            _haveResponseCallback = false;
            _hasTimedOut = false;
            DoRequest();
        }

        /// <summary>
        /// Ends the worker only once. A running attempt is aborted and finishes through its
        /// callbacks. A worker that is not running raises its last result, or a new error result if
        /// it has none.
        /// </summary>
        void IRetryItem.Cancel()
        {
            if (!IsCanceled)
            {
                IsCanceled = true;
                if (IsRunning)
                {
                    var lastWebRequest = _lastWebRequest;
                    if (lastWebRequest != null)
                    {
                        lastWebRequest.Abort();
                        _lastWebRequest = null;
                    }
                }
                else
                {
                    if (_result == null)
                    {
                        _result = Activator.CreateInstance<T>();
                        _result.Error = new ErrorInfo() { Exception = new Exception("Retry prompt was cancelled by user") };
                    }

                    RaiseResult();
                }

            }
        }

        /// <summary>
        /// The timeout is reported through Cancel, and _hasTimedOut later turns that cancellation
        /// into a timeout error in OnCompleted. The timer's state is the request it was armed
        /// for, so a timer left from an earlier attempt cannot cancel a later one.
        /// </summary>
        private void OnTimeoutTick(object state)
        {
            // The IsRunning test drops a tick that arrives after the worker has completed.
            if ((IsRunning) && (_lastWebRequest == state))
            {
                _hasTimedOut = true;
                Cancel();
            }
        }

        /// <summary>
        /// Treats the timer state as the request to check. If that request still has no response,
        /// the method restarts it until _hackRetryCount ticks have passed and then completes with
        /// an error, or completes with a cancelled result if the worker was cancelled.
        /// </summary>
        private void OnTick(object state)
        {
            HttpWebRequest req = (HttpWebRequest)state;
            if ((req != null) && (req.HaveResponse == false))
            {
                if (!IsCanceled)
                {
                    _isTryingHack = true;
                    _hackTimerRetries++;

                    if (_hackTimerRetries < _hackRetryCount)
                    {
                        DoRequest();
                        return;
                    }
                    _result = Activator.CreateInstance<T>();
                    _result.Error = new ErrorInfo() { Exception = new Exception("Too many timer retries, failed to get a response") };
                    OnCompleted();
                }
                else
                {
                    _result = Activator.CreateInstance<T>();
                    _result.IsCanceled = true;
                    OnCompleted();
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one signed-in gamer is also signed in to Live; a null or empty
        /// collection gives false.
        /// </summary>
        private bool HasSomeSignedInGamer()
        {
            var signedInGamers = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers;
            if (signedInGamers != null && signedInGamers.Count > 0)
            {

                for (int i = 0; i < signedInGamers.Count; i++)
                {
                    Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = signedInGamers[i];
                    if (gamer.IsSignedInToLive)
                        return true;
                }

            }
            return false;
        }
        /// <summary>
        /// Builds and starts one attempt and returns once the asynchronous call is under way. Any
        /// failure or cancellation found here completes the worker straight away.
        /// </summary>
        private void ProcessRequest()
        {
            if (!IsCanceled)
            {

                var url = _request.GetUrlInternal();
                _url = url;

                LoggerHelper.Info("Requesting " + url);

                // Design mode and fake requests skip the network: the result fills itself through
                // ProcessFake and completes at once. The counter is still raised so that
                // OnCompleted's decrement balances it.
                if (DesignerHelper.IsInDesignMode || _request.IsFake)
                {
                    Interlocked.Increment(ref _activeRequests);
                    _result = Activator.CreateInstance<T>();
                    ((WebResultBase)_result).ProcessFake(_request);
                    OnCompleted();
                    return;
                }

                // A restart from OnTick skips the increment, because the earlier attempt never
                // reached OnCompleted and still holds its count.
                if (!_isTryingHack)
                    Interlocked.Increment(ref _activeRequests);
                var rq = WebRequest.CreateHttp(url);

                RequestStreamKind method = _request.HasRequestStreamInternal();
                // The request may adjust rq here, but when there is a body, the Method and
                // ContentType set below override whatever it set.
                _request.ModifyRequestInternal(rq);

                // Any body kind makes this a POST with a matching content type and a writer for
                // that body.
                if (method != RequestStreamKind.None)
                {
                    rq.Method = "POST";
                    if (method == RequestStreamKind.UrlEncoded)
                    {
                        rq.ContentType = "application/x-www-form-urlencoded";
                        _writer = new RequestStreamWriter(RequestStreamKind.UrlEncoded);
                    }
                    else if (method == RequestStreamKind.RawText)
                    {
                        rq.ContentType = "text/plain";
                        _writer = new RequestStreamWriter(RequestStreamKind.RawText);
                    }
                    else
                    {
                        // A fresh GUID serves as the multipart boundary, and the same string goes
                        // to the writer that builds the parts.
                        var formSeparator = Guid.NewGuid().ToString();
                        rq.ContentType = string.Format("multipart/form-data; boundary={0}", formSeparator);
                        _writer = new RequestStreamWriter(RequestStreamKind.MultiPartForm, formSeparator);
                    }
                }
                // Stored before the timer is armed, so OnTimeoutTick and Cancel see this attempt's
                // request.
                _lastWebRequest = rq;

                // The timeout timer covers the request body too, so POST requests also get a
                // client-side timeout.
                if (_request.Timeout != null)
                {
                    // A one-shot timer, since an infinite period disables repeating. A timeout over
                    // about 24.8 days overflows the int cast.
                    _timeoutTimer = new Timer(new TimerCallback(OnTimeoutTick), rq, (int)_request.Timeout.Value.TotalMilliseconds, Timeout.Infinite);
                }

                // With a body, the content is prepared first and written in OnGotRequestStream,
                // which then asks for the response.
                if (_writer != null)
                {
                    _request.WriteRequestStreamInternal(_writer);
                    try
                    {
                        rq.BeginGetRequestStream(OnGotRequestStream, rq);
                        return;
                    }
                    catch (Exception ex)
                    {
                        var error = GetErrorInfo(ex, "Error starting request");
                        _result = Activator.CreateInstance<T>();
                        _result.Error = error;
                        OnCompleted();
                    }
                }
                else
                {
                    if (_isHackTimerEnabled)
                    {
                        lock (_timerLock)
                        {
                            if (_timer != null)
                            {
                                _timer.Dispose();
                                _timer = null;
                            }

                            _timer = new Timer(new TimerCallback(OnTick), null, (int)_hackTimerWait.TotalMilliseconds, Timeout.Infinite);
                        }
                    }
                    try
                    {

                        // OnGotResponse picks up the reply on a callback thread; a synchronous
                        // throw is turned into an error result below.
                        rq.BeginGetResponse(OnGotResponse, rq);
                        return;
                    }
                    catch (Exception ex)
                    {
                        var error = GetErrorInfo(ex, "Error starting request");
                        _result = Activator.CreateInstance<T>();
                        _result.Error = error;
                        OnCompleted();
                    }
                }
            }
            else
            {
                // The worker was cancelled before the attempt began, so it completes with a
                // cancelled result without touching the network.
                _result = Activator.CreateInstance<T>();
                _result.IsCanceled = true;
                OnCompleted();
            }
        }

        /// <summary>
        /// Reads the current attempt's response into a new result, saves it to the cache when
        /// allowed, and completes the worker.
        /// </summary>
        private void OnGotResponse(IAsyncResult ar)
        {
            var rq = (HttpWebRequest)ar.AsyncState;


            LoggerHelper.Info("OnGotResponse " + rq.RequestUri.AbsoluteUri);


            // Only the first callback of an attempt is used; a later one aborts its own request.
            if (_haveResponseCallback)
            {
                rq.Abort();
                return;
            }
            else
            {
                _haveResponseCallback = true;
            }



            // Both timers are removed before any processing, so neither can fire while the
            // response is being read.
            if (_isHackTimerEnabled)
            {
                lock (_timerLock)
                {
                    if (_timer != null)
                    {
                        _timer.Dispose();
                        _timer = null;
                    }
                }
            }

            if (_timeoutTimer != null)
            {
                _timeoutTimer.Dispose();
                _timeoutTimer = null;
            }

            // A worker that has already completed drops the response.
            if (!IsRunning)
            {
                return;
            }

            ErrorInfo error = null;
            _result = Activator.CreateInstance<T>();
            try
            {
                // IsCanceled is checked before EndGetResponse and again before Process, so a
                // cancel that arrives while the response is being fetched still yields a cancelled
                // result.
                if (!IsCanceled)
                {
                    var response = rq.EndGetResponse(ar);
                    try
                    {
                        if (!IsCanceled)
                        {
                            ((WebResultBase)_result).Process(_request, response);
                        }
                        else
                        {
                            _result.IsCanceled = true;
                        }
                    }
                    finally
                    {
                        // The response is disposed even when Process throws.
                        if (response != null)
                            ((IDisposable)response).Dispose();
                    }
                }
                else
                {
                    _result.IsCanceled = true;
                }
            }
            catch (Exception ex)
            {
                // Failures in EndGetResponse or Process, such as the WebException raised for an
                // HTTP error status, become the result's Error.
                error = GetErrorInfo(ex, "Error requesting");
            }

            if (error != null)
                _result.Error = error;

            if (CacheManager.IsEnabled)
            {
                var cacheOptions = _request as ICacheOptions;
                // Only a successful result is cached, and only when the request implements
                // ICacheOptions with a non-empty key and the result reports ShouldCache.
                if (_result.IsSuccessful && cacheOptions != null && !string.IsNullOrEmpty(cacheOptions.CacheKey) && _result.ShouldCache)
                {
                    CacheManager.Instance.BeginSave(cacheOptions.CacheKey, _result);
                }
            }

            OnCompleted();
        }

        /// <summary>
        /// Wraps an exception in an ErrorInfo. For a WebException that has a response, it also
        /// copies the HTTP status and reads the error body into AdditionalInfo, so a 503 reply
        /// gives StatusCode 503 plus its page text. Only WebExceptions are logged here.
        /// </summary>
        private ErrorInfo GetErrorInfo(Exception e, string loggingName)
        {
            ErrorInfo ret = null;
            if (e is WebException)
            {
                var we = (WebException)e;
                ret = new ErrorInfo() { Exception = we };

                if (we.Response != null)
                {
                    ret.StatusCode = (int)((HttpWebResponse)(we.Response)).StatusCode;
                    ret.StatusDescription = ((HttpWebResponse)(we.Response)).StatusDescription;
                    // A failed body read is ignored, so the status information is still returned.
                    try
                    {
                        using (var stream = we.Response.GetResponseStream())
                        {

                            using (var sr = new StreamReader(stream))
                            {
                                ret.AdditionalInfo = sr.ReadToEnd();
                            }
                        }
                    }
                    catch
                    { }

                }

                LoggerHelper.Error(loggingName + " " + _url + " statusCode = " + ret.StatusCode.ToString());

            }
            else
            {
                ret = new ErrorInfo() { Exception = e };

            }
            return ret;
        }

        /// <summary>
        /// Writes the prepared body into the request stream and then asks for the response; any
        /// failure completes the worker with an error.
        /// </summary>
        private void OnGotRequestStream(IAsyncResult ar)
        {
            var rq = (HttpWebRequest)ar.AsyncState;
            ErrorInfo error = null;
            try
            {
                using (var str = rq.EndGetRequestStream(ar))
                {
                    _writer.Write(str);
                    str.Close();
                }

                if (_isHackTimerEnabled)
                {
                    lock (_timerLock)
                    {
                        if (_timer != null)
                        {
                            _timer.Dispose();
                            _timer = null;
                        }

                        _timer = new Timer(new TimerCallback(OnTick), null, (int)_hackTimerWait.TotalMilliseconds, Timeout.Infinite);
                    }
                }
                rq.BeginGetResponse(OnGotResponse, rq);
            }
            catch (Exception ex)
            {
                error = GetErrorInfo(ex, "Error writing response stream");
            }

            if (error != null)
            {
                _result = Activator.CreateInstance<T>();
                _result.Error = error;
                OnCompleted();
            }
        }

        /// <summary>
        /// Decides what happens to a finished attempt, acting only while the worker runs so that a
        /// second completion is ignored. The order is: a timeout becomes an error; a cancelled or
        /// successful result is raised; otherwise the request retries automatically, then parks at
        /// the retry prompt, and as a last resort raises the error.
        /// </summary>
        private void OnCompleted()
        {
            if (IsRunning)
            {
                _isRunning = false;
                Interlocked.Decrement(ref _activeRequests);
                _lastWebRequest = null;
                // A timeout gets status 404 and a TimeoutException. Clearing both cancel flags
                // matters: otherwise a retried ProcessRequest would see IsCanceled and end with a
                // cancelled result instead of trying again.
                if (_hasTimedOut)
                {
                    IsCanceled = false;
                    _result.IsCanceled = false;
                    _result.Error = GetErrorInfo(new TimeoutException(), "Client side request timeout!");
                    _result.Error.StatusCode = 404;
                    _result.Error.StatusDescription = "Client side request timeout!";
                }

                if (_result.IsCanceled || _result.IsSuccessful)
                {
                    RaiseResult();
                    return;
                }

                // With AutoRetryCount 2, the first two failures find _retryCount at 0 and then 1
                // and retry. The third failure finds 2 and falls through, so there are three
                // attempts in all.
                if (_retryCount < _request.AutoRetryCount && !_isTryingHack)
                {
                    _haveResponseCallback = false;
                    _hasTimedOut = false;
                    _retryCount++;
                    DoRequest();
                    return;
                }

                // Prompting requests go to RetryPromptQueue instead of raising the error. The
                // counters are reset so that a retry chosen there gets its own full set of
                // automatic retries.
                if (_request.IsPromptingRetry)
                {
                    // Login and switch-user requests are matched by FriendlyName regardless of
                    // case. The 401 check below also needs the status description to read
                    // unauthorized in any case.
                    if (_request.FriendlyName.ToLower() == "loginrequest" || _request.FriendlyName.ToLower() == "switchuserrequest")
                    {
                        //If server returns 401, not prompting user and raise result with error info.
                        if (_result.Error != null && _result.Error.StatusCode == 401
                            && _result.Error.StatusDescription.ToLower() == "unauthorized")
                        {
                            RaiseResult();
                            return;
                        }
                        else
                        {
                            _retryCount = 0;
                            _isTryingHack = false;
                            _hackTimerRetries = 0;
                            Thread.Sleep(200);
                            RetryPromptQueue.Add(this);
                            return;
                        }
                    }
                    else
                    {
                        _retryCount = 0;
                        _isTryingHack = false;
                        _hackTimerRetries = 0;
                        Thread.Sleep(200);
                        RetryPromptQueue.Add(this);
                        return;
                    }
                }


                // With no prompting and no retries left, the error is raised to the caller.
                RaiseResult();
            }
        }

        /// <summary>
        /// Delivers the result on the UI dispatcher at most once. Clearing the callback, result and
        /// request afterwards makes later calls do nothing and makes GetRequest and FriendlyName
        /// return null.
        /// </summary>
        private void RaiseResult()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_resultCallback != null)
                {
                    _resultCallback(_request, (T)_result);
                    _resultCallback = null;
                    _result = null;
                    _request = null;
                }
            });
        }
    }
}
