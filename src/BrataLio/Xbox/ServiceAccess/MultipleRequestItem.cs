/*
 * Holds one web request so it can be started later with a shared callback. Start issues it through
 * DataProvider.RequestWeb for the given result type, and OnComplete forwards the typed result as a
 * WebResultBase.
 */
using System;

namespace BrataLio.Xbox.ServiceAccess
{
    public class MultipleRequestItem<TResult> : IMultipleRequestItem where TResult:WebResultBase
    {
        private IWebRequest _request;
        private Action<IRequestBase,WebResultBase> _callback;

        public MultipleRequestItem(IWebRequest request)
        {
            _request = request;
        }

        public IRequestItem Start(Action<IRequestBase,WebResultBase> callback)
        {
            _callback = callback;
            return DataProvider.RequestWeb<TResult>(_request, OnComplete);
        }

        private void OnComplete(IRequestBase webRequest, TResult result)
        {
            if (_callback != null)
            {
                _callback(webRequest, result);
                // Clearing the callback means any later completion is ignored, so the caller hears
                // from this item at most once per Start.
                _callback = null;
            }
        }
    }
}
