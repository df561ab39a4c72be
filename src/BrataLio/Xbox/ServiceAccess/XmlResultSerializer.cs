/*
 * Reads and writes T as XML with XmlSerializer. Unlike the JSON serializer, the stream overloads
 * do not dispose the stream, so the caller keeps ownership of it; Load(string) parses through a
 * StringReader.
 */
using System.IO;
using System.Xml.Serialization;

namespace BrataLio.Xbox.ServiceAccess
{
    public class XmlResultSerializer<T> : IResultSerializer<T>
    {
        public T Load(Stream s)
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(s);
        }

        public void Save(Stream s, T item)
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(s, item);
        }

        public T Load(string text)
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(new StringReader(text));
        }
    }
}
