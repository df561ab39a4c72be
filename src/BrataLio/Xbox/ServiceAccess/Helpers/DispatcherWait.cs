/*
 * Runs one-shot delayed callbacks on dispatcher timers. Each call creates its own timer and keeps
 * it, with the callback and state, in a static dictionary until its first tick. On that tick the
 * timer is unsubscribed, stopped and removed before the callback runs on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    public static class DispatcherWait
    {
        private class DispatcherWaitData
        {
            public object UserState { get; set; }
            public Action<object> Callback { get; set; }
        }

        private static Dictionary<DispatcherTimer, DispatcherWaitData> _waitData = new Dictionary<DispatcherTimer, DispatcherWaitData>();

        public static void WaitToCallback(TimeSpan span, Action callback)
        {
            // The parameterless action is passed in as the user state and invoked by the wrapper,
            // so both overloads share one path.
            WaitToCallback(span, callback, t => ((Action)t)());
        }

        public static void WaitToCallback(TimeSpan span,object userState, Action<object> callback)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick +=timer_Tick;
            timer.Interval = span;
            _waitData.Add(timer,new DispatcherWaitData(){Callback=callback,UserState=userState});
            timer.Start();
        }

        private static void timer_Tick(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer) sender;
            // Unsubscribing and stopping before the callback makes each timer call back only once,
            // and removing the entry first means a callback that throws leaves no entry behind.
            timer.Tick-= timer_Tick;
            timer.Stop();
            DispatcherWaitData dispatcherWaitData;
            if (_waitData.TryGetValue(timer, out dispatcherWaitData))
            {
                _waitData.Remove(timer);
                dispatcherWaitData.Callback(dispatcherWaitData.UserState);
            }
        }
    }
}
