// Stand-in replacement of the Lannolia server for local runs and tests: a small reader of
// multipart/form-data bodies (the add-in's file uploads).
using System;
using System.Collections.Generic;
using System.Text;

namespace Lannolia.Stubs.LannoliaServer
{
    internal sealed class MultipartPart
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }
    }

    internal static class Multipart
    {
        // Latin-1 maps every byte to one char and back, so binary parts survive the string split.
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public static List<MultipartPart> Parse(byte[] body, string contentType)
        {
            var parts = new List<MultipartPart>();
            if (body == null)
            {
                return parts;
            }

            var text = Latin1.GetString(body);
            var boundary = Parameter(contentType, "boundary");
            if (string.IsNullOrEmpty(boundary) && text.StartsWith("--"))
            {
                // No boundary in the header: the body's first line is the delimiter.
                var lineEnd = text.IndexOf("\r\n", StringComparison.Ordinal);
                boundary = lineEnd < 0 ? null : text.Substring(2, lineEnd - 2);
            }

            if (string.IsNullOrEmpty(boundary))
            {
                return parts;
            }

            var delimiter = "--" + boundary;
            var position = text.IndexOf(delimiter, StringComparison.Ordinal);
            while (position >= 0)
            {
                position += delimiter.Length;
                if (string.CompareOrdinal(text, position, "--", 0, 2) == 0)
                {
                    break;
                }

                var next = text.IndexOf("\r\n" + delimiter, position, StringComparison.Ordinal);
                if (next < 0)
                {
                    break;
                }

                var part = text.Substring(position, next - position).TrimStart('\r', '\n');
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd >= 0)
                {
                    var headers = part.Substring(0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var item = new MultipartPart { Data = Latin1.GetBytes(part.Substring(headerEnd + 4)) };
                    foreach (var header in headers)
                    {
                        var colon = header.IndexOf(':');
                        if (colon < 0) continue;
                        var name = header.Substring(0, colon).Trim();
                        var value = header.Substring(colon + 1).Trim();
                        if (name.Equals("Content-Disposition", StringComparison.OrdinalIgnoreCase))
                        {
                            item.Name = Parameter(value, "name");
                            var fileName = Parameter(value, "filename");
                            item.FileName = fileName == null ? null : Encoding.UTF8.GetString(Latin1.GetBytes(fileName));
                        }
                        else if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            item.ContentType = value;
                        }
                    }

                    parts.Add(item);
                }

                position = next + 2;
            }

            return parts;
        }

        private static string Parameter(string header, string name)
        {
            if (header == null)
            {
                return null;
            }

            foreach (var piece in header.Split(';'))
            {
                var eq = piece.IndexOf('=');
                if (eq < 0) continue;
                if (piece.Substring(0, eq).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return piece.Substring(eq + 1).Trim().Trim('"');
                }
            }

            return null;
        }
    }
}
