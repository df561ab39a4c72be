/*
 * A request handle with no underlying request: GetRequest returns null and Cancel only sets the
 * flag.
 */
namespace BrataLio.Xbox.ServiceAccess
{
    public class CacheLoadRequestItem : IRequestItem
    {
        public void Cancel()
        {
            this.IsCanceled = true;
        }

        public IRequestBase GetRequest()
        {
            return null;
        }

        public bool IsCanceled { get; private set; }

        public bool IsRunning { get; internal set; }
    }
}
