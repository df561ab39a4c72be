/*
 * Invokes a custom request with a chosen provider type and result type, returning a handle.
 */
using System;

namespace BrataLio.Xbox.ServiceAccess
{
    public interface ICustomRequest : IRequestBase
    {
        IRequestItem Invoke<TProvider, T>(Action<IRequestBase, T> callback)
           where TProvider : ICustomProvider where T : CustomResultBase;
    }
}
