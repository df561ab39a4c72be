/*
 * Collects parameters, files or raw text and writes them as a request body in the format chosen at
 * construction, keeping items in the order they were added. UrlEncoded writes only the parameters
 * and skips files. MultiPartForm writes both, followed by a footer. RawText ignores the items and
 * writes only the raw text. A boundary is set only by the two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using BrataLio.Xbox.ServiceAccess.Helpers;

namespace BrataLio.Xbox.ServiceAccess
{
    public class RequestStreamWriter
    {
        RequestStreamKind _kind;
        string _boundary;
        string _rawText;

        List<Item> _items = new List<Item>();

        class Item
        {
            public string Name { get; set; }
            public string Value { get; set; }
            /// <summary>
            /// An item counts as a parameter only when Value is not null, so AddParam with a null
            /// value becomes a file entry with no stream.
            /// </summary>
            public bool IsParam { get { return Value != null; } }
            public string FileName { get; set; }
            public string MimeType { get; set; }
            public Stream FileStream { get; set; }
        }

        internal RequestStreamWriter(RequestStreamKind kind)
        {
            _kind = kind;
        }

        internal RequestStreamWriter(RequestStreamKind kind, string boundary)
        {
            _kind = kind;
            _boundary = boundary;
        }

        internal void Write(Stream requestStream)
        {
            if (_kind == RequestStreamKind.UrlEncoded)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in _items)
                {
                    if (item.IsParam)
                    {
                        // Each pair is followed by "&" and the last one is trimmed; for example
                        // a="x y" and b="1" give a=x+y&b=1, and names are not encoded.
                        sb.AppendFormat("{0}={1}&", item.Name, HttpUtility.UrlEncode(item.Value));
                    }
                }
                if (sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);
                }
                var requestBody = Encoding.UTF8.GetBytes(sb.ToString());
                requestStream.Write(requestBody, 0, requestBody.Length);
            }
            else if (_kind == RequestStreamKind.MultiPartForm)
            {
                // The part separator is _boundary, which under the multipart format must match the
                // boundary declared in the request's content type.
                var writer = new PostFormDataWriter(_boundary, requestStream);

                foreach (var item in _items)
                {
                    if (item.IsParam)
                    {
                        writer.WriteParameter(item.Name, item.Value);
                    }
                    else
                    {
                        writer.WriteFile(item.Name, item.FileName, item.MimeType, item.FileStream);
                    }
                }
                writer.WriteFooter();
            }
            else if (_kind == RequestStreamKind.RawText && !String.IsNullOrEmpty(_rawText))
            {
                var bytes = Encoding.UTF8.GetBytes(_rawText);
                requestStream.Write(bytes, 0, bytes.Length);
            }
        }

        public RequestStreamKind Kind { get { return _kind; } }

        public void SetRawText(string text)
        {
            _rawText = text;
        }

        public void AddParam(string name,string value)
        {
            _items.Add(new Item() { Name = name, Value = value });
        }

        /// <summary>
        /// The stream is not read here; it is read when Write runs, so it must stay open until
        /// then.
        /// </summary>
        public void AddFile(string name, string fileName, string mimeType, Stream fileStream)
        {
            _items.Add(new Item() { Name=name,FileName=fileName,MimeType=mimeType,FileStream=fileStream});
        }
    }
}
