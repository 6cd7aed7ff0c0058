// Stand-in replacement of the Lannolia server for local runs and tests: an HttpListener on
// 127.0.0.1 answering the calls the add-in makes (API under {ServerUrl}{org}/api/, organisation
// check, connectivity ping, versions feed, CRM proxy calls, files it hands out) from the in-memory
// Store. This file holds the life cycle, the dispatch and the shared helpers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lannolia.Stubs.LannoliaServer
{
    public sealed partial class LannoliaServer : IDisposable
    {
        private readonly int _requestedPort;
        private HttpListener _listener;
        private Thread _acceptThread;

        public LannoliaServer(int port = 0)
            : this(Store.LoadSeed(), port)
        {
        }

        public LannoliaServer(Store store, int port = 0)
        {
            Store = store;
            _requestedPort = port;
        }

        public Store Store { get; }

        public int Port { get; private set; }

        /// <summary>The ServerUrl to give the add-in, e.g. http://127.0.0.1:PORT/.</summary>
        public string Url => $"http://127.0.0.1:{Port}/";

        /// <summary>Channels, collection pages and files answer 304 to a matching If-None-Match when set.</summary>
        public bool UseETags { get; set; } = true;

        public void Start()
        {
            if (_listener != null)
            {
                return;
            }

            for (var attempt = 0; ; attempt++)
            {
                // A restart keeps the address the add-in was given.
                var port = _requestedPort != 0 ? _requestedPort : Port != 0 && attempt == 0 ? Port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    listener.Start();
                    Port = port;
                    _listener = listener;
                    break;
                }
                catch (HttpListenerException) when (_requestedPort == 0 && attempt < 5)
                {
                    listener.Close();
                }
            }

            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "LannoliaServer" };
            _acceptThread.Start();
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null)
            {
                return;
            }

            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Makes current bearer tokens unknown so the next data call answers 401 and the add-in refreshes.</summary>
        public void RevokeAccessTokens(bool alsoRefreshTokens = false)
        {
            Store.RevokeAccessTokens(alsoRefreshTokens);
        }

        private static int FreePort()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        private void AcceptLoop()
        {
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            Result result;
            try
            {
                var request = Req.From(context, Url);
                lock (Store.SyncRoot)
                {
                    result = Route(request);
                }

                if (UseETags && result.UseETag && result.Status == 200)
                {
                    // The meta block carries the server time: the tag covers the response only.
                    var tagged = result.Json == null ? Convert.ToBase64String(result.Bytes) : (result.Json["response"] ?? result.Json).ToString(Formatting.None);
                    var etag = "\"" + Hash(tagged) + "\"";
                    result.Headers["ETag"] = etag;
                    if (request.Header("If-None-Match") == etag)
                    {
                        result = new Result { Status = 304 };
                        result.Headers["ETag"] = etag;
                    }
                }
            }
            catch (Exception ex)
            {
                result = Error(500, 50000, ex.Message);
            }

            Write(context, result);
        }

        private static void Write(HttpListenerContext context, Result result)
        {
            var response = context.Response;
            try
            {
                response.StatusCode = result.Status;
                foreach (var header in result.Headers)
                {
                    if (header.Key == "Location")
                    {
                        response.RedirectLocation = header.Value;
                    }
                    else
                    {
                        response.AddHeader(header.Key, header.Value);
                    }
                }

                var body = result.Bytes;
                var contentType = result.ContentType;
                if (result.Json != null)
                {
                    body = Encoding.UTF8.GetBytes(result.Json.ToString(Formatting.None));
                    contentType = "application/json; charset=utf-8";
                }

                if (body != null && result.Status != 304)
                {
                    response.ContentType = contentType;
                    response.ContentLength64 = body.Length;
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        response.OutputStream.Write(body, 0, body.Length);
                    }
                }
                else
                {
                    response.ContentLength64 = 0;
                }
            }
            catch (Exception)
            {
                // The client went away.
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        private static string Hash(string text)
        {
            using (var sha = SHA1.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        // ---- top-level routing ----

        private Result Route(Req r)
        {
            var s = r.Segments;
            if (s.Length == 0)
            {
                // Connectivity ping.
                return r.Method == "GET" || r.Method == "HEAD" ? Text(200, "OK") : Error(405, 40500, "Method not allowed.");
            }

            if (s[0] == "outlook-desktop-plugin")
            {
                if (r.Method == "GET" && s.Length == 2 && s[1] == "versions.json")
                {
                    return Json(200, Store.Versions);
                }

                if (r.Method == "GET" && s.Length == 3 && s[1] == "pre-production" && s[2] == "versions.json")
                {
                    return Json(200, Store.PreProductionVersions);
                }

                return NotFound();
            }

            if (s[0] == "v3" && s.Length == 4 && s[1] == "login" && s[2] == "options" && r.Method == "GET")
            {
                return LoginOptions(r, s[3]);
            }

            if (s[0] == "files" && s.Length == 3 && r.Method == "GET")
            {
                var file = File(s[1], s[2]);
                file.UseETag = true;
                return file;
            }

            var org = s[0];
            if (!Store.IsKnownOrganisation(org))
            {
                return Error(404, 40402, "Organization not found.");
            }

            r.Org = org;
            if (s.Length >= 2 && s[1] == "api")
            {
                r.ApiSegments = s.Skip(2).ToArray();
                return Api(r);
            }

            if ((s.Length == 3 || s.Length == 4) && s[1] == "share" && r.Method == "GET")
            {
                return SharePage(s[2], s.Length == 4 ? s[3] : null);
            }

            if (s.Length == 3 && s[1] == "experience" && r.Method == "GET")
            {
                return ExperiencePage(r, s[2]);
            }

            return NotFound();
        }

        private Result LoginOptions(Req r, string org)
        {
            if (!Store.IsKnownOrganisation(org))
            {
                return Error(404, 40402, "Organization not found.");
            }

            return Json(200, new JObject
            {
                ["organisation"] = org,
                ["options"] = new JArray
                {
                    new JObject
                    {
                        ["loginUrl"] = $"{r.ServerUrl}{org}/api/v2/oauth2/authorize",
                        ["name"] = Store.Organisation.Name,
                        ["type"] = "lannolia"
                    }
                }
            });
        }

        // ---- files the server hands out ----

        private Result File(string assetId, string fileName)
        {
            var asset = Store.FindAsset(assetId);
            var ext = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
            if (asset == null && assetId != "logo" && assetId != "channel")
            {
                return NotFound();
            }

            // A file that moved, as storage services answer: a redirect to the asset's thumbnail.
            if (fileName == "moved.png")
            {
                return Redirect("thumbnail.png");
            }

            if (asset?.Content != null && fileName.StartsWith("download"))
            {
                return Bytes(200, asset.Content, ContentTypeOf(asset.Extension));
            }

            switch (ext)
            {
                case "png":
                    return Bytes(200, Png, "image/png");
                case "pdf":
                    return Bytes(200, Pdf(asset?.Name ?? fileName, asset?.NumberOfPages ?? 1), "application/pdf");
                default:
                    return Bytes(200, Encoding.UTF8.GetBytes($"Stand-in content of {asset?.Name ?? fileName}\n"), ContentTypeOf(ext));
            }
        }

        private static string ContentTypeOf(string extension)
        {
            switch ((extension ?? "").ToLowerInvariant())
            {
                case "png": return "image/png";
                case "jpg":
                case "jpeg": return "image/jpeg";
                case "gif": return "image/gif";
                case "pdf": return "application/pdf";
                case "mp4": return "video/mp4";
                case "mp3": return "audio/mpeg";
                default: return "application/octet-stream";
            }
        }

        /// <summary>A valid 1x1 PNG (one grey pixel).</summary>
        internal static readonly byte[] Png = BuildPng();

        private static byte[] BuildPng()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            WriteChunk(ms, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 0, 0, 0, 0 });
            // zlib stream of one scanline: filter 0, grey 0x80 (stored block).
            var raw = new byte[] { 0x00, 0x80 };
            var zlib = new List<byte> { 0x78, 0x01, 0x01, 0x02, 0x00, 0xFD, 0xFF };
            zlib.AddRange(raw);
            uint a = 1, b = 0;
            foreach (var x in raw)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }

            var adler = (b << 16) | a;
            zlib.AddRange(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler });
            WriteChunk(ms, "IDAT", zlib.ToArray());
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var typeBytes = Encoding.ASCII.GetBytes(type);
            WriteUInt(stream, (uint)data.Length);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            WriteUInt(stream, Crc32(typeBytes.Concat(data).ToArray()));
        }

        private static void WriteUInt(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var x in data)
            {
                crc ^= x;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }

            return ~crc;
        }

        /// <summary>A small valid PDF with one line of text per page.</summary>
        internal static byte[] Pdf(string title, int pages)
        {
            pages = Math.Max(1, pages);
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(i => $"{4 + i * 2} 0 R")) + $"] /Count {pages} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var safeTitle = new string((title ?? "").Where(c => c >= 32 && c < 127 && c != '(' && c != ')' && c != '\\').ToArray());
            for (var i = 0; i < pages; i++)
            {
                var text = $"BT /F1 18 Tf 50 750 Td ({safeTitle} - page {i + 1}) Tj ET";
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + i * 2} 0 R >>");
                objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
            }

            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(sb.Length);
                sb.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            var xref = sb.Length;
            sb.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                sb.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }

            sb.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        // ---- small pages ----

        /// <summary>A catalog's share page, or with an index (share/{id}/{index}) one of its items.</summary>
        private Result SharePage(string catalogId, string index)
        {
            var catalog = Store.FindCatalog(catalogId);
            if (catalog == null || index != null && (!int.TryParse(index, out var item) || item < 0 || item >= catalog.Assets.Count))
            {
                return NotFound();
            }

            var items = string.Join("", catalog.Assets.Select(a => $"<li>{HttpUtility.HtmlEncode(Store.FindAsset(a.Id)?.Name ?? a.Id)}</li>"));
            return Html($"<html><body><h1>{HttpUtility.HtmlEncode(catalog.Title)}</h1><ul>{items}</ul></body></html>");
        }

        private Result ExperiencePage(Req r, string channelId)
        {
            var channel = Store.FindChannel(channelId);
            if (channel == null)
            {
                return NotFound();
            }

            return Html($"<html><body><h1>{HttpUtility.HtmlEncode(channel.Name)}</h1></body></html>");
        }

        // ---- results ----

        private sealed class Result
        {
            public int Status { get; set; } = 200;
            public JToken Json { get; set; }
            public byte[] Bytes { get; set; }
            public string ContentType { get; set; }
            public bool UseETag { get; set; }
            public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        }

        private static Result Json(int status, JToken json) => new Result { Status = status, Json = json ?? JValue.CreateNull() };

        private static Result Text(int status, string text) => Bytes(status, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");

        private static Result Html(string html) => Bytes(200, Encoding.UTF8.GetBytes(html), "text/html; charset=utf-8");

        private static Result Bytes(int status, byte[] bytes, string contentType) => new Result { Status = status, Bytes = bytes, ContentType = contentType };

        private static Result Error(int status, int code, string message) =>
            Json(status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });

        private static Result NotFound() => Error(404, 40400, "Not found.");

        private static Result Redirect(string location)
        {
            var result = new Result { Status = 302 };
            result.Headers["Location"] = location;
            return result;
        }

        private static JObject Meta(int code = 200)
        {
            var now = DateTime.UtcNow;
            return new JObject
            {
                ["code"] = code,
                ["message"] = "OK",
                ["serverTime"] = now,
                ["lastUpdatedTime"] = now,
                ["requestRateLimit"] = 10000,
                ["requestRateLimitReset"] = 3600,
                ["requestsRemaining"] = 9999
            };
        }

        /// <summary>{meta, response: item} (SingleItemResponse).</summary>
        private static Result Single(JToken item, int status = 200) => Json(status, new JObject { ["meta"] = Meta(status), ["response"] = item });

        /// <summary>{count, items} of one page of the list (CollectionResponse).</summary>
        private static JObject Page(Req r, IEnumerable<JToken> all, bool countAll = true)
        {
            var list = all.ToList();
            var page = Paged(r, list).ToList();
            return new JObject { ["count"] = countAll ? list.Count : page.Count, ["items"] = new JArray(page) };
        }

        /// <summary>{meta, response:{count, items}} (CollectionResponseBody).</summary>
        private static Result Collection(Req r, IEnumerable<JToken> all, bool useETag = false)
        {
            var result = Json(200, new JObject { ["meta"] = Meta(), ["response"] = Page(r, all) });
            result.UseETag = useETag;
            return result;
        }

        private static IEnumerable<T> Paged<T>(Req r, IEnumerable<T> items)
        {
            var offsetText = r.Query["offset"];
            var limitText = r.Query["limit"];
            if (int.TryParse(offsetText, out var offset) && offset > 0)
            {
                items = items.Skip(offset);
            }

            if (int.TryParse(limitText, out var limit) && limit > 0)
            {
                items = items.Take(limit);
            }

            return items;
        }

        // ---- request ----

        private sealed class Req
        {
            public string Method { get; private set; }
            public string[] Segments { get; private set; }
            public NameValueCollection Query { get; private set; }
            public string Body { get; set; }
            public byte[] RawBody { get; private set; }
            public string ContentType { get; private set; }
            public string ServerUrl { get; private set; }
            public string Org { get; set; }
            public string[] ApiSegments { get; set; }
            private NameValueCollection Headers { get; set; }

            public string Header(string name) => Headers?[name];

            /// <summary>The API base of this organisation, e.g. http://127.0.0.1:PORT/acme/api/.</summary>
            public string Api => $"{ServerUrl}{Org}/api/";

            public static Req From(HttpListenerContext context, string serverUrl)
            {
                var request = context.Request;
                byte[] raw;
                using (var ms = new MemoryStream())
                {
                    if (request.HasEntityBody)
                    {
                        request.InputStream.CopyTo(ms);
                    }

                    raw = ms.ToArray();
                }

                var req = Parse(request.HttpMethod, request.RawUrl, serverUrl);
                req.RawBody = raw;
                req.Body = Encoding.UTF8.GetString(raw);
                req.ContentType = request.ContentType;
                req.Headers = request.Headers;
                return req;
            }

            /// <summary>Builds a request from a method and a path with query (absolute URLs are reduced to their path).</summary>
            public static Req Parse(string method, string url, string serverUrl)
            {
                var schemeEnd = url.IndexOf("://", StringComparison.Ordinal);
                if (schemeEnd >= 0)
                {
                    var pathStart = url.IndexOf('/', schemeEnd + 3);
                    url = pathStart < 0 ? "/" : url.Substring(pathStart);
                }

                var queryStart = url.IndexOf('?');
                var path = queryStart < 0 ? url : url.Substring(0, queryStart);
                var query = queryStart < 0 ? "" : url.Substring(queryStart + 1);
                return new Req
                {
                    Method = method.ToUpperInvariant(),
                    Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                    Query = HttpUtility.ParseQueryString(query),
                    ServerUrl = serverUrl,
                    RawBody = new byte[0],
                    Body = ""
                };
            }

            public Req Inner(string method, string url)
            {
                var inner = Parse(method, url, ServerUrl);
                inner.Headers = Headers;
                return inner;
            }

            public string Bearer
            {
                get
                {
                    var header = Header("Authorization");
                    const string prefix = "Bearer ";
                    return header != null && header.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? header.Substring(prefix.Length).Trim() : null;
                }
            }

            public NameValueCollection Form => HttpUtility.ParseQueryString(Body ?? "");

            public JObject JsonBody
            {
                get
                {
                    try
                    {
                        return string.IsNullOrWhiteSpace(Body) ? new JObject() : JObject.Parse(Body);
                    }
                    catch (JsonException)
                    {
                        return new JObject();
                    }
                }
            }
        }
    }
}
