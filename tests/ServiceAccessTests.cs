using System;
using BrataLio.Xbox.ServiceAccess;
using Xunit;

namespace Backend.Tests
{
    public class Thing
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class ServiceAccessTests
    {
        [Fact]
        public void S1_XmlResponseIsParsedAndCalledBackOnTheDispatcher()
        {
            var waiter = new Waiter<WebXmlResult<Thing>>();
            DataProvider.RequestXmlResponse<Thing>(new Get("xml"), waiter.Set);

            var result = waiter.Wait();
            Assert.True(result.IsSuccessful);
            Assert.Equal("widget", result.Item.Name);
            Assert.Equal(3, result.Item.Count);
            Assert.Equal(App.DispatcherThreadId(), waiter.ThreadId);
        }
    }
}
