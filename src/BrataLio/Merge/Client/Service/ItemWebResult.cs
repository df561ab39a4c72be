/*
 * Result object for single-item requests. It fills Item from a live response, from a saved stream,
 * or from a bundled resource in fake mode, and writes Item back to a stream. All parsing goes
 * through the item serializer in MergeServiceRequests, so Initialize must run first.
 */
using System.IO;
using System.Net;
using System.Xml.Serialization;
using BrataLio.Xbox.ServiceAccess;
using BrataLio.Merge.Client.Data.Responses;
using BrataLio.Merge.Client.Service;
using System.Windows;

namespace BrataLio.Merge.Client.Service
{
    public class ItemWebResult : WebXmlResult<ItemResponse>
    {
        static XmlSerializer _serializer;

        /// <summary>
        /// The version argument is ignored.
        /// </summary>
        public override void OnLoad(string version, Stream s)
        {
            Item = MergeServiceRequests.GetDataContentItemFromStream(s);
        }

        public override void OnSave(Stream s)
        {
            MergeServiceRequests.SaveDataContentItemToStream(s, Item);
        }

        protected override void OnProcess(IWebRequest options, WebResponse response)
        {
            using (Stream s = response.GetResponseStream())
            {
                Item = MergeServiceRequests.GetDataContentItemFromStream(s);
            }
        }

        protected override void OnProcessFake(IWebRequest options)
        {
            ItemResponse itemResponse = null;

            // The request must be a GetItemOptions, since FakeResourcePath lives there. This cast
            // sits outside the try, so a wrong type still throws.
            GetItemOptions o = (GetItemOptions)options;

            try
            {
                // A missing resource or unreadable XML is written to the console and leaves Item
                // null instead of throwing.
                using (Stream stream = Application.GetResourceStream(new System.Uri(o.FakeResourcePath, System.UriKind.RelativeOrAbsolute)).Stream)
                {
                    itemResponse = MergeServiceRequests.GetDataContentItemFromStream(stream);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error in fake data " + ex.ToString());
            }

            Item = itemResponse;
        }
    }
}
