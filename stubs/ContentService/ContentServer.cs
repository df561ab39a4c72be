// Stand-in for the content service and the analytics collector.
// Serves the layouts and items of data/layouts.xml and data/items.xml in the service's response format:
//   GET /Api/Layouts?ids=a,b[&region=r]   the listed layouts, in the order asked
//   GET /Api/Items?...                    items picked by groupIds/anyGroup, text, filterBy, sortBy/isAsc, skip, take
//   GET /Api/Item?id=... or ?title=...    one item, or 404
//   GET /__utm.gif (any host)             an analytics hit: its query is kept in Hits and printed
// The region and extended parameters are read and not used. The items' Groups and Filters attributes exist
// only for this stand-in and are left out of every answer.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ContentService
{
    public class ContentServer : IDisposable
    {
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private readonly HttpListener _listener = new HttpListener();
        private readonly XDocument _layouts;
        private readonly XDocument _items;
        private readonly List<string> _hits = new List<string>();
        private readonly List<string> _requests = new List<string>();

        public ContentServer(int port)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            _layouts = XDocument.Load(Path.Combine(data, "layouts.xml"));
            _items = XDocument.Load(Path.Combine(data, "items.xml"));
            _listener.Prefixes.Add("http://*:" + port + "/");
        }

        /// <summary>
        /// The queries of the analytics hits received so far.
        /// </summary>
        public List<string> Hits
        {
            get { lock (_hits) return _hits.ToList(); }
        }

        /// <summary>
        /// The path and query of every content request received so far.
        /// </summary>
        public List<string> Requests
        {
            get { lock (_requests) return _requests.ToList(); }
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            using (var server = new ContentServer(port))
            {
                server.Start();
                Console.WriteLine("Content service stand-in listening on port " + port);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(Loop);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            string path = context.Request.Url.AbsolutePath;
            NameValueCollection query = context.Request.QueryString;
            string status = "OK";
            XElement answer = null;
            if (path == "/__utm.gif")
            {
                string hit = context.Request.Url.Query.TrimStart('?');
                lock (_hits) _hits.Add(hit);
                Console.WriteLine("Analytics hit: " + hit);
            }
            else
            {
                lock (_requests) _requests.Add(context.Request.Url.PathAndQuery);
                if (path == "/Api/Layouts")
                    answer = Layouts(query);
                else if (path == "/Api/Items")
                    answer = Items(query);
                else if (path == "/Api/Item")
                {
                    answer = Item(query);
                    if (answer == null)
                        status = query["id"] != null ? "Item id " + query["id"] + " not found" : "Item title " + query["title"] + " not found";
                }
                else
                    status = "Not found";
            }

            byte[] body = new byte[0];
            if (answer != null)
            {
                answer.Add(new XAttribute("StatusCode", 200), new XAttribute("StatusText", status), new XAttribute(XNamespace.Xmlns + "xsi", Xsi));
                body = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                response.ContentType = "text/xml";
            }
            response.StatusCode = answer != null || path == "/__utm.gif" ? 200 : 404;
            response.StatusDescription = status;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private XElement Layouts(NameValueCollection query)
        {
            var all = _layouts.Descendants("Layout").ToList();
            var picked = (query["ids"] ?? "").Split(',')
                .Select(id => all.FirstOrDefault(l => (string)l.Attribute("Id") == id))
                .Where(l => l != null);
            return new XElement("Response", new XElement("Layouts", picked));
        }

        private XElement Items(NameValueCollection query)
        {
            IEnumerable<XElement> items = _items.Descendants("Item");
            string[] groups = (query["groupIds"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            if (groups.Length > 0)
            {
                bool anyGroup = IsTrue(query["anyGroup"]);
                items = items.Where(i =>
                {
                    string[] itemGroups = Words(i, "Groups");
                    return anyGroup ? groups.Any(itemGroups.Contains) : groups.All(itemGroups.Contains);
                });
            }
            string text = query["text"];
            if (!string.IsNullOrEmpty(text))
                items = items.Where(i => ((string)i.Attribute("Title") ?? "").Contains(text, StringComparison.OrdinalIgnoreCase));
            string filter = query["filterBy"];
            if (!string.IsNullOrEmpty(filter))
                items = items.Where(i => Words(i, "Filters").Contains(filter));
            string sortBy = query["sortBy"];
            if (!string.IsNullOrEmpty(sortBy))
            {
                Func<XElement, string> key = i => i.Attributes()
                    .Where(a => a.Name.LocalName.Equals(sortBy, StringComparison.OrdinalIgnoreCase))
                    .Select(a => a.Value).FirstOrDefault() ?? "";
                items = IsTrue(query["isAsc"]) ? items.OrderBy(key, StringComparer.Ordinal) : items.OrderByDescending(key, StringComparer.Ordinal);
            }
            var list = items.ToList();
            int skip = Number(query["skip"]);
            int take = Number(query["take"]);
            var page = list.Skip(skip).Take(take > 0 ? take : int.MaxValue).ToList();
            return new XElement("Response",
                new XAttribute("HasMore", skip + page.Count < list.Count ? "true" : "false"),
                new XElement("Items", page.Select(Public)));
        }

        private XElement Item(NameValueCollection query)
        {
            string id = query["id"];
            string title = query["title"];
            var item = _items.Descendants("Item").FirstOrDefault(i => id != null
                ? (string)i.Attribute("Id") == id
                : (string)i.Attribute("Title") == title);
            return item == null ? null : new XElement("Response", Public(item));
        }

        /// <summary>
        /// A copy of the item without the attributes that only this stand-in reads.
        /// </summary>
        private static XElement Public(XElement item)
        {
            var copy = new XElement(item);
            copy.SetAttributeValue("Groups", null);
            copy.SetAttributeValue("Filters", null);
            return copy;
        }

        private static string[] Words(XElement item, string attribute)
        {
            return ((string)item.Attribute(attribute) ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool IsTrue(string value)
        {
            bool b;
            return bool.TryParse(value, out b) && b;
        }

        private static int Number(string value)
        {
            int n;
            return int.TryParse(value, out n) ? n : 0;
        }
    }
}
