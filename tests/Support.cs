using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BrataLio.Xbox.ServiceAccess;
using Microsoft.Xbox.Core;
using Xunit;

// The library keeps static state (caches, hooks, the retry queue), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// The calling app's part: the app's Application, and a fresh cache partition for this run.
    /// </summary>
    static class App
    {
        public static readonly string CacheFolder = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Start()
        {
            new Application();
            CacheContainer.Folder = CacheFolder;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static int DispatcherThreadId()
        {
            int id = 0;
            var done = new ManualResetEventSlim();
            Deployment.Current.Dispatcher.BeginInvoke(() => { id = Environment.CurrentManagedThreadId; done.Set(); });
            Assert.True(done.Wait(5000));
            return id;
        }

        public static void WaitUntil(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "condition not met in time");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Whether the cache's index on storage lists the key.
        /// </summary>
        public static bool CacheHolds(string key)
        {
            try
            {
                return File.ReadAllText(Path.Combine(CacheFolder, "___$metadata$___")).Contains(key);
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits until the cache's index holds the key or not, then until the cache has finished that
        /// work: the cache works on its storage one job at a time, so a load queued now ends after it.
        /// </summary>
        public static void CacheSettled(string key, bool holds)
        {
            WaitUntil(() => CacheHolds(key) == holds);
            var probe = new Waiter<EmptyWebResult>();
            CacheManager.Instance.BeginLoad<EmptyWebResult>("probe", null, null, (s, r) => probe.Set(null, r));
            probe.Wait();
        }
    }

    /// <summary>
    /// Collects what a request's callback gets, and on which thread.
    /// </summary>
    class Waiter<T>
    {
        private readonly ManualResetEventSlim _done = new ManualResetEventSlim();
        public T Result;
        public int ThreadId;
        public int Calls;

        public void Set(IRequestBase request, T result)
        {
            Result = result;
            ThreadId = Environment.CurrentManagedThreadId;
            Interlocked.Increment(ref Calls);
            _done.Set();
        }

        public T Wait(int milliseconds = 10000)
        {
            Assert.True(_done.Wait(milliseconds), "the callback did not come");
            return Result;
        }
    }

    /// <summary>
    /// A small loopback web server for the generic requests of the service-access layer. The first
    /// segment of the path picks the answer; every path is counted.
    /// </summary>
    sealed class Loopback
    {
        public static readonly Loopback Server = new Loopback();

        private readonly HttpListener _listener = new HttpListener();
        public readonly ConcurrentDictionary<string, int> Hits = new ConcurrentDictionary<string, int>();
        public readonly string Url;

        private Loopback()
        {
            Url = "http://127.0.0.1:" + App.FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Loop);
        }

        public int HitsOf(string path)
        {
            int n;
            return Hits.TryGetValue(path, out n) ? n : 0;
        }

        private async Task Loop()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext c)
        {
            string path = c.Request.Url.AbsolutePath.Trim('/');
            Hits.AddOrUpdate(path, 1, (k, v) => v + 1);
            string body;
            using (var reader = new StreamReader(c.Request.InputStream))
                body = reader.ReadToEnd();
            switch (path.Split('/')[0])
            {
                case "xml":
                    Respond(c, 200, "text/xml", "<Thing><Name>widget</Name><Count>3</Count></Thing>");
                    break;
                case "json":
                    Respond(c, 200, "application/json",
                        "{\"Name\":\"widget\", \"Link\":\"http:\\/\\/example.com\\/a\", \"Tags\":[\"x\",\"y\"], \"Inner\":{\"Name\":\"in\"}, \"Count\":7, \"Ok\":true}");
                    break;
                case "echo":
                    Respond(c, 200, "text/plain", c.Request.HttpMethod + "\n" + c.Request.ContentType + "\n" + body);
                    break;
                case "fail":
                    c.Response.StatusDescription = "Broken";
                    Respond(c, 500, "text/plain", "boom");
                    break;
                case "slow":
                    Thread.Sleep(3000);
                    Respond(c, 200, "text/plain", "late");
                    break;
                case "slowonce":
                    int attempt = HitsOf(path);
                    Task.Delay(attempt == 1 ? 5000 : 0).ContinueWith(t => Respond(c, 200, "text/plain", "attempt " + attempt));
                    break;
                case "relay":
                    Respond(c, 200, "text/xml", "<?xml version=\"1.0\"?>\n<relay command=\"connect\" host=\"relay.local\" port=\"3074\" />");
                    break;
                case "bin":
                    Respond(c, 200, "application/octet-stream", Enumerable.Range(0, 256).Select(i => (byte)i).ToArray());
                    break;
                case "text":
                    Respond(c, 200, "text/plain", "plain text");
                    break;
                case "empty":
                    Respond(c, 200, "text/plain", "");
                    break;
                default:
                    Respond(c, 404, "text/plain", "not found");
                    break;
            }
        }

        private static void Respond(HttpListenerContext c, int status, string type, string text)
        {
            Respond(c, status, type, Encoding.UTF8.GetBytes(text));
        }

        private static void Respond(HttpListenerContext c, int status, string type, byte[] bytes)
        {
            try
            {
                c.Response.StatusCode = status;
                c.Response.ContentType = type;
                c.Response.ContentLength64 = bytes.Length;
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
            catch (Exception)
            {
                // The client went away (a cancelled or timed-out request).
            }
        }
    }

    /// <summary>
    /// A GET of one path of the loopback server.
    /// </summary>
    class Get : WebRequestBase
    {
        public Get(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        protected override string GetUrl()
        {
            return Loopback.Server.Url + Path;
        }
    }

    /// <summary>
    /// A GET that the cache may answer, keyed by its path.
    /// </summary>
    class CachedGet : CachingWebRequestBase
    {
        public CachedGet(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        protected override string GetUrl()
        {
            return Loopback.Server.Url + Path;
        }

        protected override string GetCacheKey()
        {
            return Path;
        }
    }
}
