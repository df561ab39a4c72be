/*
 * Reads and writes T as JSON text through the serializer. The stream overloads close the stream by
 * disposing their reader or writer, while Load(string) parses text that is already in memory.
 */
using System.IO;
using GalaSoft.SimpleSerializer;

namespace BrataLio.Xbox.ServiceAccess
{
    public class JsonResultSerializer<T> : IResultSerializer<T>
    {
        public T Load(Stream s)
        {
            using (var reader = new StreamReader(s))
            {
                string text = reader.ReadToEnd();
                var serializer = new JsonSerializer();
                return serializer.Deserialize<T>(text);
            }
        }

        public void Save(Stream s, T item)
        {
            // Disposing the writer flushes the text and also closes s, so s cannot be used after
            // Save.
            using (var writer = new StreamWriter(s))
            {
                string text = new JsonSerializer().Serialize(item);
                writer.Write(text);
            }
        }

        public T Load(string text)
        {
            var serializer = new JsonSerializer();
            return serializer.Deserialize<T>(text);
        }
    }
}
