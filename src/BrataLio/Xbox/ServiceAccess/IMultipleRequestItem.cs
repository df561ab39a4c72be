/*
 * Starts an item and returns its handle; the result arrives through the callback.
 */
using System;
using BrataLio.Xbox.ServiceAccess.Helpers;

namespace BrataLio.Xbox.ServiceAccess

{
    public interface IMultipleRequestItem
    {
        IRequestItem Start(Action<IRequestBase, WebResultBase> callback);
    }
}
