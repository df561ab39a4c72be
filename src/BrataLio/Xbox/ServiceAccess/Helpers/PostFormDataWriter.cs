/*
 * Writes a multipart form body into a stream the caller supplies. Each WriteParameter or WriteFile
 * call adds one part that opens with the boundary line, and WriteFooter writes the closing
 * boundary, so it has to come last. Header text is UTF-8, and file bytes are copied unchanged.
 */
using System;
using System.Text;
using System.IO;

namespace BrataLio.Xbox.ServiceAccess.Helpers
{
    public class PostFormDataWriter
    {
        private Stream _stream;
        private string _boundary;
        private string _header;

        public PostFormDataWriter(string boundary, Stream stream)
        {
            _boundary = boundary;
            _stream = stream;

            // Every part opens with two dashes and the boundary, and the footer adds two more
            // dashes after it: boundary "xyz" gives "--xyz" per part and "--xyz--" at the end.
            _header = string.Format("--{0}", _boundary);
        }

        public void WriteFile(string name, string filename, string contentType, Stream fileStream)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(_header);
            sb.AppendLine(string.Format("Content-Disposition: file; name=\"{0}\"; filename=\"{1}\"", name, filename));
            sb.AppendLine(string.Format("Content-Type: {0}", contentType));
            sb.AppendLine();

            byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());

            _stream.Write(buffer, 0, buffer.Length);

            byte[] fileBuffer = new byte[32768];

            // Rewinds the source so the whole file is sent even if it was read before, which needs
            // a seekable stream.
            fileStream.Seek(0, SeekOrigin.Begin);
            int readLength;
            // Copies in 32 KB chunks until Read returns 0, so a file of any size passes through
            // the same buffer.
            do
            {
                readLength = fileStream.Read(fileBuffer, 0, fileBuffer.Length);
                if (readLength > 0)
                {
                    _stream.Write(fileBuffer, 0, readLength);
                }
            } while (readLength > 0);

            // Ends the file bytes with a line break so the next boundary line starts on a line of
            // its own.
            byte[] newLineBuffer = Encoding.UTF8.GetBytes(Environment.NewLine);

            _stream.Write(newLineBuffer, 0, newLineBuffer.Length);

        }

        public void WriteParameter(string name, string value)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(_header);
            sb.AppendLine(string.Format("Content-Disposition: form-data; name=\"{0}\"", name));
            sb.AppendLine();
            sb.AppendLine(value);

            byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());

            _stream.Write(buffer, 0, buffer.Length);
        }

        public void WriteFooter()
        {
            byte[] buffer = Encoding.UTF8.GetBytes(string.Format("--{0}--", _boundary));
            _stream.Write(buffer, 0, buffer.Length);
        }
    }
}
