/*
 * Runs a batch of requests and completes once, after every one of them has reported. Results are
 * kept in arrival order, and the first cancelled or failed result in that order sets the outcome
 * of the batch.
 */
using System.Collections.Generic;

namespace BrataLio.Xbox.ServiceAccess
{
    public class MultipleResults : CustomResultBase
    {
        private List<IRequestItem> _requestedItems;
        private int _requestsCount;

        public List<ResultInfo> Results { get; private set; }

        /// <summary>
        /// A null request list completes at once and leaves Results null.
        /// </summary>
        protected override void OnProcess(IRequestBase request)
        {
            var requests = (MultipleWebRequestOptions)request;
            if (requests.Requests == null)
            {
                NotifyComplete();
                return;
            }

            // The count is taken before any request starts, so a request that finishes during
            // Start is compared against the full total.
            _requestsCount = requests.Requests.Count;
            Results = new List<ResultInfo>(_requestsCount);
            _requestedItems = new List<IRequestItem>();
            foreach (var item in requests.Requests)
            {
                _requestedItems.Add(item.Start(OnComplete));
            }

            // An empty list has nothing to wait for, so it completes at once with no results.
            if (_requestsCount == 0)
            {
                NotifyComplete();
            }
        }

        /// <summary>
        /// A cancel that comes before OnProcess has created the items completes at once as
        /// cancelled. Otherwise each item is cancelled and the batch waits for their callbacks to
        /// arrive through OnComplete.
        /// </summary>
        protected override void OnCancel(IRequestBase request)
        {
            if (_requestedItems == null)
            {
                IsCanceled = true;
                NotifyComplete();
                return;
            }
            foreach (var item in _requestedItems)
            {
                item.Cancel();
            }
        }

        private void OnComplete(IRequestBase webRequest, WebResultBase result)
        {
            Results.Add(new ResultInfo() { Request = webRequest, Result = result });
            // Completion is decided by count; an empty list has completed in OnProcess.
            if (Results.Count == _requestsCount) //all requests have completed
            {
                // The scan stops at the first cancelled or failed result; for example, an error
                // followed by a cancelled result sets Error but not IsCanceled.
                foreach (var resultInfo in Results)
                {
                    if (resultInfo.Result.IsCanceled)
                    {
                        IsCanceled = true;
                        break;
                    }
                    if (resultInfo.Result.HasError)
                    {
                        Error = resultInfo.Result.Error;
                        break;
                    }
                }
                NotifyComplete();
            }
        }
    }

    public class ResultInfo
    {
        public IRequestBase Request { get; set; }
        public WebResultBase Result { get; set; }
    }
}
