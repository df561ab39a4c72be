/*
 * Runs a custom, non-web job as a result. StartProcess stores the completion callback and hands
 * the request to OnProcess in the subclass, which must call NotifyComplete when done. StartCancel
 * forwards to OnCancel, and NotifyComplete invokes whatever callback the last StartProcess stored.
 */
using System;
using System.Runtime.CompilerServices;

namespace BrataLio.Xbox.ServiceAccess
{
    public abstract class CustomResultBase : ResultBase
    {
        private Action _completedCallback;

        internal void StartProcess(IRequestBase options, Action completedCallback)
        {
            _completedCallback = completedCallback;
            this.OnProcess(options);
        }

        protected abstract void OnProcess(IRequestBase request);

        internal void StartCancel(IRequestBase options)
        {
            this.OnCancel(options);
        }

        protected abstract void OnCancel(IRequestBase request);

        protected void NotifyComplete()
        {
            _completedCallback();
        }
    }
}
