// Stand-in for the console's app platform: the application object, its host and its UI thread.
// On the console the runtime creates these; here the calling app or test does `new Application()`.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Host = new AppHost();
            Current = this;
        }

        public static Application Current { get; private set; }

        public AppHost Host { get; private set; }

        public UIElement RootVisual { get; set; }

        /// <summary>
        /// Opens a file of the app's package, a path relative to the program's folder; null when there is none.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return File.Exists(path) ? new StreamResourceInfo(File.OpenRead(path)) : null;
        }
    }

    public class AppHost
    {
        public AppHost()
        {
            Source = new Uri(AppContext.BaseDirectory);
            Content = new AppHostContent { ActualWidth = 1280, ActualHeight = 720 };
        }

        public Uri Source { get; set; }

        public AppHostContent Content { get; set; }
    }

    public class AppHostContent
    {
        public double ActualWidth { get; set; }

        public double ActualHeight { get; set; }
    }

    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }

    public class Deployment
    {
        static Deployment()
        {
            Current = new Deployment { Dispatcher = new Dispatcher() };
        }

        public static Deployment Current { get; private set; }

        public Dispatcher Dispatcher { get; private set; }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The UI thread: one background thread that runs every queued call in order.
    /// </summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        internal Dispatcher()
        {
            new Thread(Run) { IsBackground = true, Name = "UI dispatcher" }.Start();
        }

        public void BeginInvoke(Action a)
        {
            _queue.Add(a);
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            _queue.Add(() => d.DynamicInvoke(args));
        }

        private void Run()
        {
            foreach (Action a in _queue.GetConsumingEnumerable())
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    // An unhandled exception on the UI thread is reported and the thread goes on.
                    Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
            }
        }
    }

    /// <summary>
    /// Raises Tick on the UI thread every Interval from Start until Stop.
    /// </summary>
    public class DispatcherTimer
    {
        private Timer _timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Timer timer = null;
            timer = new Timer(_ => Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (_timer == timer && Tick != null)
                    Tick(this, EventArgs.Empty);
            }));
            _timer = timer;
            timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            if (_timer != null)
                _timer.Dispose();
            _timer = null;
        }
    }
}
