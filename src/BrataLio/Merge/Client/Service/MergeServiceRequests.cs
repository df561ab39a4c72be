/*
 * Static entry point for the Merge content service. Three request methods pass options and a
 * callback to DataProvider.RequestWeb with the matching result type. Serializer helpers read and
 * write layout, item-list and single-item responses. Initialize must run before any of these: it
 * stores the base URL that request options build URLs from and builds the three XmlSerializer
 * instances. Until then BaseUrl and every helper throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using BrataLio.Xbox.ServiceAccess;
using System.Windows;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;
using BrataLio.Merge.Client.Data.Responses;

namespace BrataLio.Merge.Client.Service
{
    public class MergeServiceRequests
    {
        /// <summary>
        /// The generic argument picks the WebXmlResult subclass that parses the reply, for example
        /// ItemWebResult for GetItem.
        /// </summary>
        public static IRequestItem GetLayout(GetLayoutOptions options, Action<IRequestBase, LayoutWebResult> callback)
        {
            return DataProvider.RequestWeb<LayoutWebResult>(options, callback);
        }

        public static IRequestItem GetItems(GetItemsOptions options, Action<IRequestBase, ItemsWebResult> callback)
        {
            return DataProvider.RequestWeb<ItemsWebResult>(options, callback);
        }

        public static IRequestItem GetItem(GetItemOptions options, Action<IRequestBase, ItemWebResult> callback)
        {
            return DataProvider.RequestWeb<ItemWebResult>(options, callback);
        }

        private static string _baseUrl;

        /// <summary>
        /// When Content Service schema changes this method should be used to set constants 
        /// from service so that client still works with server
        /// </summary>
        public static void Initialize(string baseUrl, List<Type> additional = null)
        {
            // The response classes declare members as base types such as LayoutItem and
            // ContentData. XmlSerializer must be told each derived type up front, or elements of
            // those subtypes cannot be read or written.
            var extraTypes = new List<Type>();
            extraTypes.Add(typeof(PivotLayout));
            extraTypes.Add(typeof(TileGridLayout));
            extraTypes.Add(typeof(TileGridGroupLayout));
            extraTypes.Add(typeof(LongListLayout));
            extraTypes.Add(typeof(CarouselGroupLayout));
            extraTypes.Add(typeof(CustomLayout));
            extraTypes.Add(typeof(Group));
            extraTypes.Add(typeof(ContentData));

            // Caller-supplied types join the same array, so all three serializers know them.
            if (additional != null)
            {
                extraTypes.AddRange(additional);
            }

            // Each call builds new serializers and replaces the base URL, so the last Initialize
            // wins.
            _layoutSerializer = new XmlSerializer(typeof(LayoutResponse), extraTypes.ToArray());
            _dataContentItemsSerializer = new XmlSerializer(typeof(ItemsResponse), extraTypes.ToArray());
            _dataContentItemSerializer = new XmlSerializer(typeof(ItemResponse), extraTypes.ToArray());
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// Read by request options such as GetItemOptions.GetUrl. It keeps throwing if Initialize
        /// was given a null URL.
        /// </summary>
        internal static string BaseUrl
        {
            get
            {
                if (_baseUrl == null)
                    throw new InvalidOperationException("MergeServiceRequests.Initialize must be called");
                return _baseUrl;
            }
        }
        /// <summary>
        /// Set only by Initialize. Null means it has not run, and every helper checks for that.
        /// </summary>
        static XmlSerializer _layoutSerializer;
        static XmlSerializer _dataContentItemsSerializer;
        static XmlSerializer _dataContentItemSerializer;
        /// <summary>
        /// Each Get...FromStream deserializes with its matching serializer and casts the result;
        /// each Save...ToStream serializes with the same one.
        /// </summary>
        internal static ItemsResponse GetDataContentItemsFromStream(Stream s)
        {
            if (_dataContentItemsSerializer == null)
                throw new InvalidOperationException("MergeServiceRequests.Initialize must be called");
            return (ItemsResponse)_dataContentItemsSerializer.Deserialize(s);
        }


        internal static void SaveDataContentItemsToStream(Stream s, ItemsResponse item)
        {
            if (_dataContentItemsSerializer == null)
                throw new InvalidOperationException("MergeServiceRequests.Initialize must be called");
            _dataContentItemsSerializer.Serialize(s, item);
        }

        internal static void SaveDataContentItemToStream(Stream s, ItemResponse item)
        {
            if (_dataContentItemSerializer == null)
                throw new InvalidOperationException("MergeServiceRequests.Initialize must be called");
            _dataContentItemSerializer.Serialize(s, item);
        }

        /// <summary>
        /// ItemWebResult uses this for live responses, saved streams and fake resources alike.
        /// </summary>
        internal static ItemResponse GetDataContentItemFromStream(Stream s)
        {
            if (_dataContentItemSerializer == null)
                throw new InvalidOperationException("MergeServiceRequests.Initialize must be called");
            return (ItemResponse)_dataContentItemSerializer.Deserialize(s);
        }

        internal static LayoutResponse GetLayoutDataFromStream(Stream s)
        {
            if (_layoutSerializer == null)
                throw new InvalidOperationException("MergeServiceRequests.Initialize must be called");
            return (LayoutResponse)_layoutSerializer.Deserialize(s);
        }

        internal static void SaveLayoutDataToStream(Stream s, LayoutResponse item)
        {
            if (_layoutSerializer == null)
                throw new InvalidOperationException("MergeServiceRequests.Initialize must be called");
            _layoutSerializer.Serialize(s, item);
        }
    }
}
