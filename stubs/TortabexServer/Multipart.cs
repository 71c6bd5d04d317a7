// Stand-in for the Tortabex server: a minimal multipart/form-data reader for the client's uploads.
using System;
using System.Collections.Generic;
using System.Text;

namespace TortabexServer
{
    /// <summary>
    /// One form part: its field name, the file name when it is a file, and its bytes.
    /// </summary>
    public class MultipartPart
    {
        public string Name { get; set; }

        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public string Text => Encoding.UTF8.GetString(Data);
    }

    /// <summary>
    /// Splits a multipart body on its boundary. Names and file names may be quoted or not (.NET
    /// Framework and Mono write them differently). A later part with the same name wins.
    /// </summary>
    public static class Multipart
    {
        public static Dictionary<string, MultipartPart> Parse(string contentType, byte[] body)
        {
            string boundary = null;
            foreach (string piece in (contentType ?? "").Split(';'))
            {
                string p = piece.Trim();
                if (p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                {
                    boundary = p.Substring("boundary=".Length).Trim('"');
                }
            }
            if (string.IsNullOrEmpty(boundary))
            {
                throw new FormatException("multipart boundary missing");
            }

            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            var parts = new Dictionary<string, MultipartPart>();
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int start = pos + delimiter.Length;
                // "--" right after a delimiter closes the body.
                if (start + 1 >= body.Length || (body[start] == '-' && body[start + 1] == '-'))
                {
                    break;
                }
                start += 2;
                int headersEnd = IndexOf(body, headerEnd, start);
                if (headersEnd < 0)
                {
                    break;
                }
                int dataStart = headersEnd + headerEnd.Length;
                int next = IndexOf(body, delimiter, dataStart);
                if (next < 0)
                {
                    break;
                }
                // The CRLF before the next delimiter belongs to the delimiter.
                int dataLength = Math.Max(0, next - 2 - dataStart);
                var part = new MultipartPart { Data = new byte[dataLength] };
                Buffer.BlockCopy(body, dataStart, part.Data, 0, dataLength);

                string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
                foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    foreach (string param in line.Split(';'))
                    {
                        int eq = param.IndexOf('=');
                        if (eq < 0)
                        {
                            continue;
                        }
                        string key = param.Substring(0, eq).Trim().ToLowerInvariant();
                        string value = param.Substring(eq + 1).Trim().Trim('"');
                        if (key == "name")
                        {
                            part.Name = value;
                        }
                        else if (key == "filename")
                        {
                            part.FileName = value;
                        }
                    }
                }
                if (part.Name != null)
                {
                    parts[part.Name] = part;
                }
                pos = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
