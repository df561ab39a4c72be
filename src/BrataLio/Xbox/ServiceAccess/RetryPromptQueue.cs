/*
 * Collects failed requests that can be retried, so the UI can retry or cancel all of them at once.
 * Add stores an item under a lock and queues a dispatcher callback that raises ItemAdded if items
 * are still waiting. Retry and Cancel act on each item and then empty the list. The list is
 * guarded by a lock because items can come from any thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BrataLio.Xbox.ServiceAccess
{
    public static class RetryPromptQueue
    {
        private static List<IRetryItem> _retryItems = new List<IRetryItem>();

        private static bool _notified = false;

        internal static void Add(IRetryItem item)
        {
            lock (_retryItems)
            {
                _retryItems.Add(item);
            }

            // The flag folds a burst of adds into one ItemAdded event. It is reset on the
            // dispatcher after the event, so a later add schedules a new one.
            if (!_notified)
            {
                _notified = true;

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    int count = 0;
                    lock (_retryItems)
                    {
                        count = _retryItems.Count;
                    }

                    // Items may be retried, cancelled or removed before the dispatcher runs, so
                    // the event fires only if some are left.
                    if (count > 0)
                    {
                        if (ItemAdded != null)
                        {
                            // The sender is null because the class is static.
                            ItemAdded(null, EventArgs.Empty);
                        }
                    }

                    _notified = false;
                });
            }
        }

        internal static bool Remove(IRetryItem item)
        {
            lock (_retryItems)
            {
                return _retryItems.Remove(item);
            }
        }

        public static IEnumerable<string> GetRetryItems()
        {
            // Copies the names under the lock, so a request that fails or is cancelled meanwhile
            // cannot change the list the caller iterates; items with no friendly name are left out.
            lock (_retryItems)
            {
                return (from item in _retryItems
                        where item.FriendlyName != null
                        select item.FriendlyName).ToList();
            }
        }

        public static void Retry()
        {
            lock (_retryItems)
            {
                foreach (IRetryItem item in _retryItems)
                {
                    item.Retry();
                }

                // Items are retried while the lock is held and then the whole list is dropped. An
                // item that fails again must come back through Add to be prompted again.
                _retryItems.Clear();
            }
        }

        public static void Cancel()
        {
            lock (_retryItems)
            {
                foreach (IRetryItem item in _retryItems)
                {
                    item.Cancel();
                }

                _retryItems.Clear();
            }
        }

        public static event EventHandler ItemAdded;
    }
}
