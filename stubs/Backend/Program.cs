// Stand-in for the Talratro backend and blob storage: one HttpListener on 127.0.0.1 serving the REST API
// under /api/ and the blob storage under /storage/, both computed from a data folder.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratro.Backend
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var port) || !Directory.Exists(args[1]))
            {
                Console.Error.WriteLine("usage: mono Talratro.Backend.exe PORT DATADIR [STATEFILE]");
                return 2;
            }

            var dataDir = Path.GetFullPath(args[1]);
            var api = new Api(dataDir, args.Length > 2 ? Path.GetFullPath(args[2]) : null);
            var storage = new Storage(Path.Combine(dataDir, "storage"));

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Talratro backend on http://127.0.0.1:{port}/api/ and http://127.0.0.1:{port}/storage/ (data {dataDir})");

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context, api, storage));
            }
        }

        private static void Handle(HttpListenerContext context, Api api, Storage storage)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            try
            {
                if (path.StartsWith("/api/"))
                {
                    api.Handle(context, Unescape(path.Substring(5)));
                }
                else if (path.StartsWith("/storage/"))
                {
                    storage.Handle(context, Unescape(path.Substring(9)));
                }
                else
                {
                    Http.Error(context, 404, "NotFound", "No such resource: " + path);
                }
            }
            catch (HttpError e)
            {
                Http.Error(context, e.Status, e.Code, e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { Http.Error(context, 500, "InternalError", e.Message); } catch { }
            }

            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} -> {context.Response.StatusCode}");
            try { context.Response.Close(); } catch { }
        }

        private static string[] Unescape(string path)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < parts.Length; i++)
            {
                parts[i] = Uri.UnescapeDataString(parts[i]);
                if (parts[i] == ".." || parts[i] == "." || parts[i].IndexOfAny(new[] { '/', '\\' }) >= 0)
                {
                    throw new HttpError(400, "InvalidPath", "Invalid path segment");
                }
            }

            return parts;
        }
    }

    /// <summary>An error answered to the client; the API shapes it as {"responseStatus":{errorCode,message}}.</summary>
    internal class HttpError : Exception
    {
        public HttpError(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public int Status { get; }
        public string Code { get; }
    }

    internal static class Http
    {
        public static void Error(HttpListenerContext context, int status, string code, string message)
        {
            var body = new JObject { ["responseStatus"] = new JObject { ["errorCode"] = code, ["message"] = message } };
            Json(context, body, status);
        }

        /// <summary>Answers JSON, gzipped when the client accepts it (BaseService asks for gzip).</summary>
        public static void Json(HttpListenerContext context, JToken body, int status = 200)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            if ((context.Request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
            {
                using (var buffer = new MemoryStream())
                {
                    using (var gzip = new GZipStream(buffer, CompressionMode.Compress, true))
                    {
                        gzip.Write(bytes, 0, bytes.Length);
                    }

                    bytes = buffer.ToArray();
                }

                response.AddHeader("Content-Encoding", "gzip");
            }

            Bytes(response, bytes);
        }

        public static void Bytes(HttpListenerResponse response, byte[] bytes)
        {
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public static string Body(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
