/*
 * Drives the service-access layer against Loopback.Server, sending requests through DataProvider
 * and blocking on a Waiter until the callback supplies the result. The server counts hits per
 * path, and each test uses its own path suffix (s4, s5 and so on), so the counts of one test never
 * include another test's requests. Around that it covers parsing, posted bodies, retries,
 * timeouts, cancelling, the retry prompt queue, the cache, batches, custom providers and small
 * helpers. Process-wide settings, namely CacheManager.IsEnabled, LoggerHelper.Current, the default
 * proxy, the current culture and RuntimeHelpers.Language, are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using BrataLio.Xbox.ServiceAccess;
using BrataLio.Xbox.ServiceAccess.Analytics;
using BrataLio.Xbox.ServiceAccess.Helpers;
using GalaSoft.SimpleSerializer;
using Microsoft.Xbox;
using Microsoft.Xbox.Security.XAuth;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Target type of the XML test; the response is expected to fill Name and Count.
    /// </summary>
    public class Thing
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// Target type of the JSON tests. The nullable fields show whether missing values, numbers and
    /// bools come through correctly.
    /// </summary>
    public class Doc
    {
        public string Name { get; set; }
        public Uri Link { get; set; }
        public List<string> Tags { get; set; }
        public Doc Inner { get; set; }
        public int? Count { get; set; }
        public bool? Ok { get; set; }
        public double? Ratio { get; set; }
        public float? Scale { get; set; }
    }

    /// <summary>
    /// A WebRequestBase whose path, body kind and body writer are chosen per test. The default
    /// "echo" path answers with the method, the content type and the body, separated by newlines.
    /// </summary>
    class Post : WebRequestBase
    {
        public RequestStreamKind Kind;
        public Action<RequestStreamWriter> Body;
        public string Path = "echo";

        protected override string GetUrl()
        {
            return Loopback.Server.Url + Path;
        }

        /// <summary>
        /// The kind returned here decides the content type the echo reports: form-urlencoded,
        /// multipart or text/plain.
        /// </summary>
        protected override RequestStreamKind HasRequestStream()
        {
            return Kind;
        }

        /// <summary>
        /// Hands the writer to the test's Body delegate, so Body must be set whenever Kind asks for
        /// a stream.
        /// </summary>
        protected override void WriteRequestStream(RequestStreamWriter writer)
        {
            Body(writer);
        }
    }

    /// <summary>
    /// Invoke is unsupported; the request is only passed to ProbeProvider.Process.
    /// </summary>
    public class ProbeRequest : CustomRequestBase, ICustomRequest
    {
        public IRequestItem Invoke<TProvider, T>(Action<IRequestBase, T> callback) where TProvider : ICustomProvider where T : CustomResultBase
        {
            throw new NotSupportedException();
        }
    }

    public class ProbeResult : MultipleResults
    {
    }

    /// <summary>
    /// Counts OnProcess and OnCancel calls. OnCancel completes with a new result, while Finish
    /// completes outside of a cancel.
    /// </summary>
    class ProbeProvider : CustomProviderBase<ProbeRequest, ProbeResult>
    {
        public int Processed;
        public int Cancelled;

        protected override void OnProcess(ProbeRequest request)
        {
            Processed++;
        }

        protected override void OnCancel()
        {
            Cancelled++;
            NotifyCompleted(new ProbeResult());
        }

        public void Finish()
        {
            NotifyCompleted(new ProbeResult());
        }
    }

    class Recorder : LoggerHelper
    {
        public readonly List<string> Lines = new List<string>();

        public override void OnInfo(string message)
        {
            // The lock guards the List, since messages can be logged from more than one thread.
            lock (Lines) Lines.Add("info " + message);
        }

        public override void OnError(string message)
        {
            lock (Lines) Lines.Add("error " + message);
        }
    }

    public class ServiceAccessTests
    {
        /// <summary>
        /// Starts the request through DataProvider.RequestWeb and blocks until its callback
        /// delivers the typed result.
        /// </summary>
        private static T Request<T>(IWebRequest request) where T : WebResultBase
        {
            var waiter = new Waiter<T>();
            DataProvider.RequestWeb<T>(request, waiter.Set);
            return waiter.Wait();
        }

        [Fact]
        public void XmlResponseIsParsedAndCalledBackOnTheDispatcher()
        {
            var waiter = new Waiter<WebXmlResult<Thing>>();
            DataProvider.RequestXmlResponse<Thing>(new Get("xml"), waiter.Set);

            var result = waiter.Wait();
            Assert.True(result.IsSuccessful);
            Assert.Equal("widget", result.Item.Name);
            Assert.Equal(3, result.Item.Count);
            // The callback runs on the dispatcher thread, not on the thread that did the network
            // work.
            Assert.Equal(App.DispatcherThreadId(), waiter.ThreadId);
        }

        [Fact]
        public void JsonResponseBecomesItem()
        {
            var waiter = new Waiter<WebJsonResult<Doc>>();
            DataProvider.RequestJsonResponse<Doc>(new Get("json"), waiter.Set);

            var doc = waiter.Wait().Item;
            Assert.Equal("widget", doc.Name);
            Assert.Equal(new Uri("http://example.com/a"), doc.Link);
            Assert.Equal(new[] { "x", "y" }, doc.Tags);
            Assert.Equal("in", doc.Inner.Name);
            Assert.Equal(7, doc.Count);
            Assert.True(doc.Ok);
        }

        [Fact]
        public void JsonWritesNullableNumbersAndBools_AndTheCacheKeepsThem()
        {
            // Nullable numbers and bools are written bare, as 3 and true, and read back to the
            // same values.
            var serializer = new JsonSerializer();
            string text = serializer.Serialize(new Doc { Name = "a", Count = 3, Ok = true, Tags = new List<string> { "t" } });
            Assert.Contains("\"Count\":3", text);
            Assert.Contains("\"Ok\":true", text);
            var back = serializer.Deserialize<Doc>(text);
            Assert.Equal(new object[] { "a", 3, true, "t" }, new object[] { back.Name, back.Count, back.Ok, back.Tags.Single() });

            var saved = new WebJsonResult<Doc> { Item = new Doc { Name = "b", Count = 4, Ok = false } };
            var stream = new MemoryStream();
            saved.Save(stream);
            var loaded = new WebJsonResult<Doc>();
            // Load needs the CacheVersion of the saved result together with the bytes written by
            // Save.
            loaded.Load(saved.CacheVersion, new MemoryStream(stream.ToArray()));
            Assert.Equal(4, loaded.Item.Count);
            Assert.False(loaded.Item.Ok);

            // Quotes, backslashes and line breaks, a null list entry, and fractions on a device that writes 1,5.
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes fractions as 1,5, so the 0.25 and 1.5f in the JSON prove the serializer
            // ignores the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var odd = new Doc { Name = "say \"hi\"\n\\", Inner = new Doc { Name = "end\\" }, Tags = new List<string> { "\"x\"", null }, Ratio = 0.25, Scale = 1.5f };
                string json = serializer.Serialize(odd);
                // Parsing with System.Text.Json only proves the output is valid JSON, since Parse
                // throws otherwise.
                System.Text.Json.JsonDocument.Parse(json).Dispose();
                var read = serializer.Deserialize<Doc>(json);
                Assert.Equal(new object[] { odd.Name, "end\\", "\"x\"", null, 0.25, 1.5f },
                    new object[] { read.Name, read.Inner.Name, read.Tags[0], read.Tags[1], read.Ratio, read.Scale });
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BodiesArePostedWithTheirContentType()
        {
            var form = Request<StringWebResult>(new Post
            {
                Kind = RequestStreamKind.UrlEncoded,
                Body = w => { w.AddParam("a", "1 2"); w.AddParam("b", "x&y"); }
            });
            // Form encoding turns the space into + and the & into %26.
            Assert.Equal("POST\napplication/x-www-form-urlencoded\na=1+2&b=x%26y", form.ResultString);

            var multipart = Request<StringWebResult>(new Post
            {
                Kind = RequestStreamKind.MultiPartForm,
                Body = w => { w.AddParam("p", "v"); w.AddFile("f", "a.txt", "text/plain", new MemoryStream(Encoding.UTF8.GetBytes("hello"))); }
            }).ResultString.Split('\n', 3);
            Assert.StartsWith("multipart/form-data; boundary=", multipart[1]);
            // The boundary named in the content type, with "--" in front, separates the parts; the
            // closing boundary also ends in "--".
            string boundary = "--" + multipart[1].Substring("multipart/form-data; boundary=".Length);
            string nl = Environment.NewLine;
            Assert.Equal(boundary + nl + "Content-Disposition: form-data; name=\"p\"" + nl + nl + "v" + nl
                + boundary + nl + "Content-Disposition: file; name=\"f\"; filename=\"a.txt\"" + nl + "Content-Type: text/plain" + nl + nl
                + "hello" + nl + boundary + "--", multipart[2]);

            var raw = Request<StringWebResult>(new Post { Kind = RequestStreamKind.RawText, Body = w => w.SetRawText("raw words") });
            Assert.Equal("POST\ntext/plain\nraw words", raw.ResultString);
        }

        [Fact]
        public void AFailingStatusIsRetriedThenReported()
        {
            // AutoRetryCount 2 means 1 attempt plus 2 retries, giving 3 hits.
            var result = Request<StringWebResult>(new Get("fail/s4") { AutoRetryCount = 2 });

            Assert.Equal(3, Loopback.Server.HitsOf("fail/s4"));
            Assert.IsType<WebException>(result.Error.Exception);
            // The error carries the HTTP status 500, its description, and the response body as
            // AdditionalInfo.
            Assert.Equal(new object[] { 500, "Broken", "boom" },
                new object[] { result.Error.StatusCode, result.Error.StatusDescription, result.Error.AdditionalInfo });
            Assert.False(result.IsSuccessful);
        }

        [Fact]
        public void ASlowRequestEndsWithTheTimeoutError()
        {
            var result = Request<StringWebResult>(new Get("slow/s5") { Timeout = TimeSpan.FromMilliseconds(300), AutoRetryCount = 0 });

            Assert.IsType<TimeoutException>(result.Error.Exception);
            // A client-side timeout is reported as status 404 with a fixed description, and it
            // does not count as a cancel.
            Assert.Equal(404, result.Error.StatusCode);
            Assert.Equal("Client side request timeout!", result.Error.StatusDescription);
            Assert.False(result.IsCanceled);

            // A POST with a body times out the same way as a GET.
            var post = Request<StringWebResult>(new Post { Path = "slow/s5post", Kind = RequestStreamKind.RawText, Body = w => w.SetRawText("x"), Timeout = TimeSpan.FromMilliseconds(300), AutoRetryCount = 0 });
            Assert.IsType<TimeoutException>(post.Error.Exception);
        }

        [Fact]
        public void AnAutomaticRetryAfterATimeoutReportsItsOwnAnswer()
        {
            // The first attempt exceeds the 2000 ms timeout and the single retry answers, so the
            // result holds the second attempt's text after 2 hits.
            var result = Request<StringWebResult>(new Get("slowonce/s5") { Timeout = TimeSpan.FromMilliseconds(2000), AutoRetryCount = 1 });

            Assert.True(result.IsSuccessful);
            Assert.Equal("attempt 2", result.ResultString);
            Assert.Equal(2, Loopback.Server.HitsOf("slowonce/s5"));
        }

        [Fact]
        public void ACancelledRequestReportsIsCanceled()
        {
            var waiter = new Waiter<StringWebResult>();
            var item = DataProvider.RequestWeb<StringWebResult>(new Get("slow/s6"), waiter.Set);
            // The cancel is issued only once the server has seen the request, so it hits a request
            // in flight.
            App.WaitUntil(() => Loopback.Server.HitsOf("slow/s6") == 1);
            item.Cancel();

            Assert.True(waiter.Wait().IsCanceled);
            Assert.True(item.IsCanceled);
        }

        [Fact]
        public void RetryPromptRetriesAndCancelHandsOnTheFailure()
        {
            // ItemAdded is a static event, so the handler is removed in finally.
            var added = new ManualResetEventSlim();
            EventHandler onAdded = (s, e) => added.Set();
            RetryPromptQueue.ItemAdded += onAdded;
            try
            {
                var waiter = new Waiter<StringWebResult>();
                // Without auto retries, and with prompting on, the failure is queued under its
                // FriendlyName instead of being reported to the callback.
                DataProvider.RequestWeb<StringWebResult>(new Get("fail/s7") { AutoRetryCount = 0, IsPromptingRetry = true, FriendlyName = "Loading s7" }, waiter.Set);
                Assert.True(added.Wait(10000));
                var names = RetryPromptQueue.GetRetryItems();
                Assert.Equal(new[] { "Loading s7" }, names);

                // Resetting first lets the next Wait detect the item being queued again after the
                // retry fails.
                added.Reset();
                RetryPromptQueue.Retry();
                Assert.True(added.Wait(10000));
                Assert.Equal(2, Loopback.Server.HitsOf("fail/s7"));
                // The retry reached the server (2 hits) and failed again; the callback has still
                // not run.
                Assert.Equal(0, waiter.Calls);

                RetryPromptQueue.Cancel();
                // Cancel hands the last failure, status 500, to the callback and empties the
                // queue.
                Assert.Equal(500, waiter.Wait().Error.StatusCode);
                Assert.Empty(RetryPromptQueue.GetRetryItems());
                // The list returned earlier still holds the name after the queue is emptied.
                Assert.Equal(new[] { "Loading s7" }, names);
            }
            finally
            {
                RetryPromptQueue.ItemAdded -= onAdded;
            }
        }

        [Fact]
        public void TheCacheAnswersUntilExpiredDeletedOrCleared()
        {
            const string path = "xml/s8";
            CacheManager.IsEnabled = true;
            try
            {
                Request<WebXmlResult<Thing>>(new CachedGet(path));
                // The second request is served from the cache, so the server has seen only 1 hit.
                Assert.Equal("widget", Request<WebXmlResult<Thing>>(new CachedGet(path)).Item.Name);
                Assert.Equal(1, Loopback.Server.HitsOf(path));

                App.CacheSettled(path, true);
                // A one-tick CacheLifetime treats the stored copy as too old, so this request
                // reaches the server: hit 2.
                Request<WebXmlResult<Thing>>(new CachedGet(path) { CacheLifetime = TimeSpan.FromTicks(1) });
                Assert.Equal(2, Loopback.Server.HitsOf(path));

                App.CacheSettled(path, true);
                // Deleting the entry, and later clearing the whole cache, each cost one more
                // server hit: 3, then 4.
                CacheManager.Instance.Delete(path);
                App.CacheSettled(path, false);
                Request<WebXmlResult<Thing>>(new CachedGet(path));
                Assert.Equal(3, Loopback.Server.HitsOf(path));

                App.CacheSettled(path, true);
                CacheManager.Instance.Clear();
                App.CacheSettled(path, false);
                Request<WebXmlResult<Thing>>(new CachedGet(path));
                Assert.Equal(4, Loopback.Server.HitsOf(path));
            }
            finally
            {
                CacheManager.IsEnabled = false;
            }
        }

        [Fact]
        public void ABatchCallsBackOnceWithEveryResult_AndReportsAFailure()
        {
            var batch = new MultipleWebRequestOptions();
            // One batch can mix result types; each result is found by its type.
            batch.Requests.Add(new MultipleRequestItem<StringWebResult>(new Get("text/s9")));
            batch.Requests.Add(new MultipleRequestItem<WebXmlResult<Thing>>(new Get("xml/s9")));
            var waiter = new Waiter<MultipleResults>();
            DataProvider.RequestWebMultiple(batch, waiter.Set);

            var results = waiter.Wait().Results;
            Assert.True(waiter.Result.IsSuccessful);
            Assert.Equal("plain text", results.Select(r => r.Result).OfType<StringWebResult>().Single().ResultString);
            Assert.Equal("widget", results.Select(r => r.Result).OfType<WebXmlResult<Thing>>().Single().Item.Name);

            var failing = new MultipleWebRequestOptions();
            failing.Requests.Add(new MultipleRequestItem<StringWebResult>(new Get("text/s9")));
            failing.Requests.Add(new MultipleRequestItem<StringWebResult>(new Get("fail/s9") { AutoRetryCount = 0 }));
            var failed = new Waiter<MultipleResults>();
            DataProvider.RequestWebMultiple(failing, failed.Set);
            // One failing item makes the whole batch report the 500, while the earlier batch's
            // callback still ran only once.
            Assert.Equal(500, failed.Wait().Error.StatusCode);
            Assert.Equal(1, waiter.Calls);

            var none = new Waiter<MultipleResults>();
            // An empty batch still calls back, with no results.
            DataProvider.RequestWebMultiple(new MultipleWebRequestOptions(), none.Set);
            Assert.Empty(none.Wait().Results);
        }

        [Fact]
        public void BinaryTextRelayAndEmptyResults()
        {
            CacheManager.IsEnabled = true;
            try
            {
                var options = new BinaryDataOptions { SourceUri = new Uri(Loopback.Server.Url + "bin/s10") };
                // The body holds bytes 0 through 255 in order; the second request is served from
                // the cache with 1 server hit.
                Assert.Equal(Enumerable.Range(0, 256).Select(i => (byte)i), Request<BinaryDataResult>(options).Data);
                var cached = Request<BinaryDataResult>(new BinaryDataOptions { SourceUri = options.SourceUri });
                Assert.Equal(256, cached.Data.Length);
                Assert.Equal(1, Loopback.Server.HitsOf("bin/s10"));
            }
            finally
            {
                CacheManager.IsEnabled = false;
            }

            Assert.Equal("plain text", Request<StringWebResult>(new Get("text")).ResultString);
            var relay = Request<RelayResult>(new Get("relay"));
            // The relay answer is parsed into a command, a host and a port.
            Assert.Equal(new object[] { "connect", "relay.local", 3074 }, new object[] { relay.Command, relay.Host, relay.Port });
            Assert.True(Request<EmptyWebResult>(new EmptyWebRequest { SourceUri = new Uri(Loopback.Server.Url + "empty") }).IsSuccessful);
        }

        [Fact]
        public void ACustomProviderProcessesCompletesAndCancelsOnce()
        {
            var provider = new ProbeProvider();
            var completions = new List<object>();
            // The "state" object given here is passed back with each completion.
            provider.SetNotifyCompleted("state", (state, result) => completions.Add(state));

            provider.Process(new ProbeRequest());
            // A second Process while the first is running is ignored, so Processed stays 1; the
            // second Finish does not complete again.
            provider.Process(new ProbeRequest());
            provider.Finish();
            provider.Finish();
            Assert.Equal(1, provider.Processed);
            Assert.Equal(new object[] { "state" }, completions);
            // A Cancel after completion does not call OnCancel.
            provider.Cancel();
            Assert.Equal(0, provider.Cancelled);

            provider.Process(new ProbeRequest());
            // Cancelling a running request calls OnCancel once, and its completion brings the
            // count to 2; the repeated Cancel does nothing.
            provider.Cancel();
            provider.Cancel();
            Assert.Equal(1, provider.Cancelled);
            Assert.Equal(2, completions.Count);
        }

        [Fact]
        public void QueryHelpersEscapeAndAppend()
        {
            var query = new QueryBuilder();
            query.Add("q", "a b&c");
            query.Add("n", "1");
            // Query values escape a space as %20, unlike the + used in form bodies.
            Assert.Equal("q=a%20b%26c&n=1", query.ToString());
            Assert.Equal("http://x/a?y=2", "http://x/a".AddQueryValue("y", "2"));
            // AddQueryValue starts with ? when the URL has no query and appends with & otherwise.
            Assert.Equal("a?x=1&y=2", "a?x=1".AddQueryValue("y", "2"));
        }

        [Fact]
        public void AuthHeaderOfATokenAndOfNone()
        {
            // The header is "XBL2.0 x=" followed by the token text; both a null token and a token
            // with null bytes give no header.
            Assert.Equal("XBL2.0 x=token-text", new XAuthToken(Encoding.UTF8.GetBytes("token-text")).GetAuthHeaderValue());
            Assert.Null(((XAuthToken)null).GetAuthHeaderValue());
            Assert.Null(new XAuthToken(null).GetAuthHeaderValue());
        }

        [Fact]
        public void WaitToCallbackCallsBackOnTheDispatcherAfterTheWait()
        {
            var done = new ManualResetEventSlim();
            int thread = 0;
            DispatcherWait.WaitToCallback(TimeSpan.FromMilliseconds(300), () => { thread = Environment.CurrentManagedThreadId; done.Set(); });

            // The callback must not run within 100 ms of a 300 ms wait, must run within 5 s, and
            // must run on the dispatcher thread.
            Assert.False(done.Wait(100));
            Assert.True(done.Wait(5000));
            Assert.Equal(App.DispatcherThreadId(), thread);
        }

        [Fact]
        public void LoggerHelperPassesMessagesToCurrent()
        {
            var recorder = new Recorder();
            // Current is static, so the finally block sets it back to null.
            LoggerHelper.Current = recorder;
            try
            {
                LoggerHelper.Info("hello");
                LoggerHelper.Error("oops");
                Assert.Equal(new[] { "info hello", "error oops" }, recorder.Lines);
            }
            finally
            {
                LoggerHelper.Current = null;
            }
        }

        /// <summary>
        /// Routes WebRequest.DefaultWebProxy to the content server, so the analytics hit shows up
        /// in server.Hits. It waits for a new hit, checks that exactly one arrived, returns it
        /// unescaped, and restores the previous proxy.
        /// </summary>
        private static string Notify()
        {
            var server = Content.Start();
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(Content.Url);
            try
            {
                int before = server.Hits.Count;
                new GoogleAnalytics { AccountId = "UA-7", HostName = "console.app" }.Notify(new AnalyticData
                {
                    PageTitle = "Home page",
                    RequestUrl = "/home",
                    EventData = new AnalyticEventData { Name = "tile", Action = "open" }
                });
                App.WaitUntil(() => server.Hits.Count > before);
                Assert.Equal(before + 1, server.Hits.Count);
                return Uri.UnescapeDataString(server.Hits.Last());
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void AnalyticsSendsOneHitWithItsFields()
        {
            string hit = Notify();
            // The expected parts echo the values set in Notify, the 1280x720 screen size, and "en"
            // for console language 1.
            foreach (var part in new[] { "utmac=UA-7", "utme=5(tile*open*)()", "utmul=en", "utmp=/home", "utmdt=Home page", "utmhn=console.app", "utmsr=1280x720" })
                Assert.Contains(part, hit);
        }

        [Fact]
        public void AnalyticsSendsConsoleLanguageFiveAsSpanish()
        {
            // Localization reads the console's culture once, when first used: here with the default console.
            Assert.Equal(1, Resources.Localization.GetConsoleLanguage());
            // Language 5 must show up as "es"; the finally block sets it back to 1, the value
            // asserted above.
            RuntimeHelpers.Language = 5;
            try
            {
                Assert.Contains("utmul=es", Notify());
            }
            finally
            {
                RuntimeHelpers.Language = 1;
            }
        }
    }
}
