/*
 * The handle returned when a request is invoked, used to cancel it and query its state.
 */
namespace BrataLio.Xbox.ServiceAccess
{
    public interface IRequestItem
    {
        void Cancel();

        bool IsCanceled { get; }

        bool IsRunning { get; }

        IRequestBase GetRequest();
    }
}
