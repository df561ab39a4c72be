/*
 * Describes one items query to the merge service. Its properties collect search, paging, sorting,
 * grouping and filtering values, and GetURLQuery turns them into a relative query string that
 * GetUrl prefixes with the service base URL. The same string, with '=' and '&' stripped, is the
 * cache key used by the caching base class. Setting FakeResourcePath switches the request into
 * fake mode, which ItemsWebResult reads.
 */
using System;
using System.Collections.Generic;

using BrataLio.Xbox;
using BrataLio.Xbox.ServiceAccess;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Responses;
using System.Text;
using System.Windows;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace BrataLio.Merge.Client.Service
{
    public class GetItemsOptions : CachingWebRequestBase
    {
        public GetItemsOptions()
        {
            // Turns off automatic retries and turns on IsPromptingRetry. GroupIds starts as an
            // empty list, so a lone GroupId is used until ids are added to it.
            AutoRetryCount = 0;
            GroupIds = new List<string>();
            IsPromptingRetry = true;

            FriendlyName = "Getting content";
        }


        private string _fakeResourcePath;
        public string FakeResourcePath
        {
            get { return _fakeResourcePath; }
            set
            {
                if (_fakeResourcePath != value)
                {
                    _fakeResourcePath = value;

                    // Any non-empty path sets IsFake; setting it back to null or empty turns fake
                    // mode off.
                    IsFake = !string.IsNullOrEmpty(_fakeResourcePath);
                }
            }
        }

        /// <summary>
        /// The list takes precedence over the single id: GroupIds "a" and "b" give "a,b" even when
        /// GroupId is also set. With neither set, the result is an empty string.
        /// </summary>
        private string GetGroupIDs()
        {
            if(GroupIds != null && GroupIds.Count > 0)
            {
                return string.Join(",", GroupIds);
            }
            if(GroupId != null)
            {
                return GroupId;
            }
            return string.Empty;
        }

        public string Region { get; set; }
        public string Text { get; set; }
        public int Take { get; set; }
        public int Skip { get; set; }
        public string SortById { get; set; }
        public bool IsAscending { get; set; }
        public List<string> GroupIds { get; set; }
        public string GroupId { get; set; }
        public bool AnyGroup { get; set; }
        public string FilterById { get; set; }
        public bool IsExtended { get; set; }

        /// <summary>
        /// The last query string built and its cache-key form, both filled in by GetURLQuery.
        /// </summary>
        string URLIdentifier = "";
        string URLCacheKeyIdentifier = "";

        protected override string GetCacheKey()
        {
            return GetURLQuery(true);
        }

        private string GetURLQuery(bool getPossibleCachedValue = false)
        {
            // Once a query has been built, the cache key is reused from that build. GetUrl always
            // rebuilds the query, which refreshes both fields.
            if (getPossibleCachedValue && !string.IsNullOrEmpty(URLIdentifier))
            {
                return URLCacheKeyIdentifier;
            }

            // Every parameter ends with '&', so the query always has a trailing '&'. Only the
            // search text is URL encoded; the other values are ids and numbers.
            var newRequest = new StringBuilder("Api/Items?");
            if (Region != null)
                newRequest.Append(string.Format("region={0}&", Region));
            if (Text != null)
                newRequest.Append(string.Format("text={0}&", Uri.EscapeDataString(Text)));
            if (Take != 0)
                newRequest.Append(string.Format("take={0}&", Take));
            if (Skip != 0)
                newRequest.Append(string.Format("skip={0}&", Skip));
            if (SortById != null)
                newRequest.Append(string.Format("sortBy={0}&", SortById));
            // isAsc, anyGroup and extended are always sent, with bool formatting them as True or
            // False.
            newRequest.Append(string.Format("isAsc={0}&", IsAscending));
            if((GroupIds != null && GroupIds.Count > 0) || GroupId != null)
            {
                newRequest.Append(string.Format("groupIds={0}&", GetGroupIDs()));
            }
            newRequest.Append(string.Format("anyGroup={0}&", AnyGroup));
            if (FilterById != null)
                newRequest.Append(string.Format("filterBy={0}&", FilterById));
            newRequest.Append(string.Format("extended={0}&", IsExtended));
            URLIdentifier = newRequest.ToString();

            // Example: Take 20 with every other value at its default gives
            // "Api/Items?take=20&isAsc=False&anyGroup=False&extended=False&", whose key is
            // "Api/Items?take20isAscFalseanyGroupFalseextendedFalse".
            URLCacheKeyIdentifier = URLIdentifier.Replace("=", "").Replace("&", "");

            return URLIdentifier;
        }

        protected override String GetUrl()
        {
            return string.Format("{0}{1}", MergeServiceRequests.BaseUrl, GetURLQuery());
        }
    }
}
