/*
 * A provider that processes a custom request, can be cancelled, and reports completion through a
 * callback.
 */
using System;
using BrataLio.Xbox.ServiceAccess.Helpers;

namespace BrataLio.Xbox.ServiceAccess
{
    public interface ICustomProvider
    {
        void Cancel();

        void Process(ICustomRequest request);

        void SetNotifyCompleted(object state, Action<object, CustomResultBase> callback);
    }
}
