/*
 * Fills Item, an ItemsResponse, from one of three sources: the live HTTP response, a cached
 * stream, or an application resource when the request is in fake mode. All three parse through
 * MergeServiceRequests.GetDataContentItemsFromStream. OnSave writes Item back out through the
 * matching save method.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml.Serialization;
using BrataLio.Xbox;
using BrataLio.Xbox.ServiceAccess;
using BrataLio.Merge.Client.Data.Responses;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;

namespace BrataLio.Merge.Client.Service
{
    public class ItemsWebResult : WebXmlResult<ItemsResponse>
    {
        public override void OnLoad(string version, Stream s)
        {
            Item = MergeServiceRequests.GetDataContentItemsFromStream(s);
        }

        public override void OnSave(Stream s)
        {
            MergeServiceRequests.SaveDataContentItemsToStream(s, Item);
        }

        protected override void OnProcess(IWebRequest options, WebResponse response)
        {
            using (Stream rs = response.GetResponseStream())
            {
                Item = MergeServiceRequests.GetDataContentItemsFromStream(rs);
            }
        }

        protected override void OnProcessFake(IWebRequest options)
        {
            // get local
            ItemsResponse results = null; 
            // The cast assumes the request is a GetItemsOptions, whose FakeResourcePath names a
            // resource relative to the application.
            var opt = (GetItemsOptions)options;

            // A missing resource or unreadable data is caught and written to the console, which
            // leaves Item null.
            try
            {
                using (Stream rs =
                        Application.GetResourceStream(new Uri(opt.FakeResourcePath, UriKind.Relative)).
                                    Stream)
                            results = MergeServiceRequests.GetDataContentItemsFromStream(rs);
            }
            catch (Exception x)
            {
                Console.WriteLine("Error in fake data " + x.ToString());
            }

            Item = results;
        }

        static ItemsWebResult()
        {
            // Built once for the type, with Data.Group registered as an extra known type.
            _serializer = new XmlSerializer(typeof(ItemsResponse),
                                    new Type[] { typeof(Data.Group) });
        }

        private static XmlSerializer _serializer;
    }
}
