/*
 * Describes a request for one content item, found by Id or else by Title and optionally narrowed
 * by Type and Region. GetCacheKey and GetUrl override the base class hooks. Setting
 * FakeResourcePath switches the request into fake mode, which ItemWebResult answers from an
 * application resource.
 */
using System;
using BrataLio.Merge.Client.Service;
using BrataLio.Xbox.ServiceAccess;
using System.Text;

namespace BrataLio.Merge.Client.Service
{
    /// <summary>
    /// Request for one item by Id or by Title, cached under the options it sends.
    /// </summary>
    public class GetItemOptions : CachingWebRequestBase
    {
        private string _fakeResourcePath;

        public GetItemOptions()
        {
            AutoRetryCount = 0;
            IsPromptingRetry = true;
            FriendlyName = "Getting content";
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string Region { get; set; }
        public string Type { get; set; }

        public string FakeResourcePath
        {
            get { return _fakeResourcePath; }
            set
            {
                if (_fakeResourcePath != value)
                {
                    _fakeResourcePath = value;
                    // IsFake follows whether a path is set, so null or an empty string turns fake
                    // mode off.
                    IsFake = !string.IsNullOrEmpty(_fakeResourcePath);
                }
            }
        }

        /// <summary>
        /// Every field carries a label, so Id "12" with no Title gives "Item12TitleRegionType",
        /// which differs from Title "12", which gives "ItemTitle12RegionType".
        /// </summary>
        protected override string GetCacheKey()
        {
            return "Item" + (Id ?? string.Empty) + "Title" + (Title ?? string.Empty) + "Region" + (Region ?? string.Empty) + "Type" + (Type ?? string.Empty);
        }

        protected override string GetUrl()
        {
            var url = new StringBuilder();
            // Id takes precedence over Title. Only Title goes through Uri.EscapeDataString.
            if (!string.IsNullOrEmpty(Id))
            {
                url.Append(string.Format("{0}{1}", MergeServiceRequests.BaseUrl, string.Format("Api/Item?id={0}", Id ?? string.Empty)));
            }
            else if (!string.IsNullOrEmpty(Title))
            {
                url.Append(string.Format("{0}{1}", MergeServiceRequests.BaseUrl, string.Format("Api/Item?title={0}", Uri.EscapeDataString(Title))));
            }
            // For example, Id 42 with Type "game" gives BaseUrl + "Api/Item?id=42&type=game". Only
            // null skips a parameter; an empty string still appends "&type=".
            if (Type != null) { url.AppendFormat("&type={0}", Type); }
            if (Region != null) { url.AppendFormat("&region={0}", Region); }
            return url.ToString();
        }
    }
}
