/*
 * A request whose URL is just SourceUri, which must be set before sending, and a result that
 * ignores the response body.
 */
using System;
using System.Net;

namespace BrataLio.Xbox.ServiceAccess
{
    public class EmptyWebRequest : WebRequestBase
    {
        public Uri SourceUri { get; set; }

        protected override string GetUrl()
        {
            return SourceUri.AbsoluteUri;
        }
    }

    public class EmptyWebResult : WebResultBase
    {
        protected override void OnProcess(IWebRequest options, WebResponse response)
        {
        }
    }
}
