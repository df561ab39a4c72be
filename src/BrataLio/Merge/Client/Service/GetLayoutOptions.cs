/*
 * Requests screen layouts and turns the XML reply into view models. GetLayoutOptions builds the
 * request URL and cache key from the layout ids and region, and setting FakeResourcePath sets
 * IsFake. LayoutWebResult parses a reply with MergeServiceRequests.GetLayoutDataFromStream and
 * converts it with LayoutFactory.FromLayoutResponse into a list of LayoutContentBase;
 * OnProcessFake reads the reply from an application resource instead. The parsed response is kept
 * so OnSave can write it out, and OnLoad parses the same format back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BrataLio.Xbox.ServiceAccess;
using System.Linq;
using BrataLio.Merge.Client.Data.Layout;
using BrataLio.Merge.Client.ViewModel;
using System.Xml.Serialization;
using System.Windows;
using BrataLio.Merge.Client.Data.Responses;

namespace BrataLio.Merge.Client.Service
{
    public class GetLayoutOptions : CachingWebRequestBase 
    {
        private string _fakeResourcePath;

        public GetLayoutOptions()
        {
            AutoRetryCount = 0;
            IsPromptingRetry = true;
            FriendlyName = "Getting the screen layout";
        }

        public List<string> LayoutIds { get; set; }

        public string LayoutId { get; set; }

        public string Region { get; set; }

        /// <summary>
        /// Only a change of value touches IsFake: a non-empty path sets it true, null or empty sets
        /// it false. Assigning the current value again leaves IsFake as it is.
        /// </summary>
        public string FakeResourcePath 
        {
            get
            {
                return _fakeResourcePath;
            }
            set
            {
                if(_fakeResourcePath != value)
                {
                    _fakeResourcePath = value;
                    IsFake = !String.IsNullOrEmpty(_fakeResourcePath);
                }
            }
        }

        /// <summary>
        /// A non-empty LayoutIds list wins over LayoutId and is joined with commas, so
        /// ["home","games"] gives "home,games". With neither set the result is empty, which yields
        /// "ids=" in the URL.
        /// </summary>
        private string GetLayoutIds()
        {
            if (LayoutIds != null && LayoutIds.Count > 0)
                return String.Join(",", LayoutIds);
            else if(LayoutId != null)
                return LayoutId;

            return String.Empty;
        }

        /// <summary>
        /// Example: LayoutIds ["home"] and Region "en-US" give BaseUrl followed by
        /// "Api/Layouts?ids=home&amp;region=en-US".
        /// </summary>
        protected override string GetUrl()
        {
            // The region is appended only when it is not null; an empty region still adds
            // "&region=".
            if (Region != null)
                return MergeServiceRequests.BaseUrl + String.Format("Api/Layouts?ids={0}&region={1}", GetLayoutIds(), Region);

            return MergeServiceRequests.BaseUrl + String.Format("Api/Layouts?ids={0}", GetLayoutIds());
        }

        /// <summary>
        /// Built from the same ids and region as the URL; for example ids "a,b" with no region
        /// gives "GetLayouta,bRegion".
        /// </summary>
        protected override string GetCacheKey()
        {
            return "GetLayout" + GetLayoutIds() + "Region" + (Region ?? String.Empty);
        }

    }

    public class LayoutWebResult : WebXmlResult<List<LayoutContentBase>>
    {
        /// <summary>
        /// Kept only so OnSave has something to write; OnLoad does not set it, so OnSave after
        /// OnLoad alone writes nothing.
        /// </summary>
        private LayoutResponse _response;

        /// <summary>
        /// The using block disposes the reply stream once parsing and conversion are done.
        /// </summary>
        protected override void OnProcess(IWebRequest options, WebResponse response)
        {
            using(var stream = response.GetResponseStream())
            {
                _response = MergeServiceRequests.GetLayoutDataFromStream(stream);
                Item = LayoutFactory.FromLayoutResponse(_response);
            }
        }

        public override void OnLoad(string version, System.IO.Stream s)
        {
            var response = MergeServiceRequests.GetLayoutDataFromStream(s);
            Item = LayoutFactory.FromLayoutResponse(response);
        }

        public override void OnSave(System.IO.Stream s)
        {
            if(_response != null)
                MergeServiceRequests.SaveLayoutDataToStream(s, _response);
        }

        /// <summary>
        /// FakeResourcePath is read as a relative URI. Any exception while opening, parsing or
        /// converting is written to the console and leaves Item null instead of reaching the
        /// caller.
        /// </summary>
        protected override void OnProcessFake(IWebRequest options)
        {
            List<LayoutContentBase> layout = null;

            var req = (GetLayoutOptions)options;
            try
            {
                using (var stream = Application.GetResourceStream(new Uri(req.FakeResourcePath, UriKind.Relative)).Stream)
                {
                    _response = MergeServiceRequests.GetLayoutDataFromStream(stream);
                    layout = LayoutFactory.FromLayoutResponse(_response);
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine("Error in fake data " + e.ToString());
            }
            Item = layout;
        }

    }
}
