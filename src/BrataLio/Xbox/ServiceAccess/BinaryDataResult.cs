/*
 * Holds a response body as a byte array. OnProcess fills it from the web response, OnLoad fills it
 * from a cache stream, and OnSave writes it back in the same raw form.
 */
using System.IO;
using System.Net;

namespace BrataLio.Xbox.ServiceAccess
{
    public class BinaryDataResult : WebResultBase
    {
        public byte[] Data { get; set; }

        public override void OnLoad(string version,Stream s)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                
                byte[] buffer = new byte[4096];
                int cnt;

                while ((cnt = s.Read(buffer, 0, buffer.Length)) > 0)
                    ms.Write(buffer, 0, cnt);
                Data = ms.ToArray();
            }
        }

        /// <summary>
        /// The bytes are written with no length prefix, which is why OnLoad reads its stream to the
        /// end to get the same array back.
        /// </summary>
        public override void OnSave(Stream s)
        {
            BinaryWriter bw = new BinaryWriter(s);
            bw.Write(Data);
        }


        protected override void OnProcess(IWebRequest options, WebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] buffer = new byte[4096];
                    int cnt;

                    while ((cnt = stream.Read(buffer, 0, buffer.Length)) > 0)
                        ms.Write(buffer, 0, cnt);
                    Data = ms.ToArray();
                    // ToArray never returns null, so any completed read marks the result for
                    // caching, even an empty body.
                    ShouldCache = Data != null;
                }
            }
        }
    }
}
