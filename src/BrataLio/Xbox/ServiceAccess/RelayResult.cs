/*
 * Parses a relay reply by reading the whole body as text and taking command, host and port as
 * attributes of the first element.
 */
using System;
using System.Net;
using System.Xml;
using System.Text;
using System.IO;
using BrataLio.Xbox.ServiceAccess.Helpers;

namespace BrataLio.Xbox.ServiceAccess
{

   public class RelayResult:WebResultBase
   {
       public string Command { get; set; }
       public string Host { get; set; }
       public int Port { get; set; }

       protected override void OnProcess(IWebRequest options, WebResponse response)
       {
           using (Stream stream = response.GetResponseStream())
           {
               using (var sr = new StreamReader(stream))
               {
                   var result = sr.ReadToEnd();
                   // The text is re-encoded as UTF-8 bytes so XmlReader can read it from a stream.
                   // MoveToContent skips the declaration and whitespace to reach the root element.
                   var memstream = new MemoryStream(Encoding.UTF8.GetBytes(result));
                   var reader = XmlReader.Create(memstream);
                   reader.Read();
                   reader.MoveToContent();
                   Command = reader["command"];
                   Host = reader["host"];
                   // A missing port attribute gives 0, and a non-numeric one throws.
                   Port = Convert.ToInt32(reader["port"] );
               }
           }
       }
    }
}
