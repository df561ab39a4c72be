/*
 * Keeps the whole response body as one string. The reader detects a byte-order mark and otherwise
 * decodes as UTF-8.
 */
using System.Net;
using System.IO;

namespace BrataLio.Xbox.ServiceAccess
{
    public class StringWebResult:WebResultBase
   {
        public string ResultString { get; set; }

        protected override void OnProcess(IWebRequest options, WebResponse response)
        {

            using (Stream stream = response.GetResponseStream())
            {
                using (var reader = new StreamReader(stream))
                {
                    this.ResultString = reader.ReadToEnd();
                }

            }

        }

    }
}
