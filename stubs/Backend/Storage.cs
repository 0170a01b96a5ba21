// Stand-in for the Talratro backend and blob storage, storage part: each folder of storage/ is a container, each file a blob.
// A blob's metadata sits beside it in "{blob}.meta" (key=value lines) and is answered as x-ms-meta-*
// headers; .meta files are never listed or served. ETags are computed from the content.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Talratro.Backend
{
    internal class Storage
    {
        private const string MetaExtension = ".meta";

        private readonly string root;

        public Storage(string root)
        {
            this.root = root;
        }

        public void Handle(HttpListenerContext context, string[] path)
        {
            var request = context.Request;
            // HEAD is refused here too, although Azure answers it with the blob's headers and no
            // body.
            if (request.HttpMethod != "GET")
            {
                throw new HttpError(405, "UnsupportedHttpVerb", "Storage is read-only");
            }

            var container = path.Length > 0 ? path[0] : string.Empty;
            var containerDir = Path.Combine(root, container);
            if (!Regex.IsMatch(container, "^[a-z0-9-]{3,63}$") || !Directory.Exists(containerDir))
            {
                throw new HttpError(404, "ContainerNotFound", "The specified container does not exist.");
            }

            if (path.Length == 1 && request.QueryString["restype"] == "container" && request.QueryString["comp"] == "list")
            {
                List(context, container, containerDir, request.QueryString["prefix"] ?? string.Empty);
                return;
            }

            // A blob name holding '/' gives 404 here, although Azure allows such names.
            var file = path.Length == 2 && !path[1].EndsWith(MetaExtension) ? Path.Combine(containerDir, path[1]) : null;
            if (file == null || !File.Exists(file))
            {
                throw new HttpError(404, "BlobNotFound", "The specified blob does not exist.");
            }

            var content = File.ReadAllBytes(file);
            var etag = ETag(content);
            var response = context.Response;
            response.AddHeader("ETag", etag);
            if (request.Headers["If-None-Match"] == etag)
            {
                response.StatusCode = 304;
                return;
            }

            // Azure returns the Content-Type stored with the blob; this stub guesses it from the
            // file extension.
            response.ContentType = ContentType(file);
            if (File.Exists(file + MetaExtension))
            {
                foreach (var line in File.ReadAllLines(file + MetaExtension))
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0 && !line.StartsWith("#"))
                    {
                        response.AddHeader("x-ms-meta-" + line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
                    }
                }
            }

            Http.Bytes(response, content);
        }

        /// <summary>
        /// Answers the EnumerationResults listing (Name, Url, Properties/Etag) of the blobs whose
        /// names start with the prefix, in name order.
        /// </summary>
        private static void List(HttpListenerContext context, string container, string containerDir, string prefix)
        {
            var baseUrl = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/storage/" + container;
            var blobs = Directory.GetFiles(containerDir)
                .Select(Path.GetFileName)
                .Where(name => name.StartsWith(prefix, StringComparison.Ordinal) && !name.EndsWith(MetaExtension))
                .OrderBy(name => name, StringComparer.Ordinal)
                .Select(name =>
                {
                    return new XElement("Blob",
                        new XElement("Name", name),
                        new XElement("Url", baseUrl + "/" + Uri.EscapeDataString(name)),
                        new XElement("Properties", new XElement("Etag", ETag(File.ReadAllBytes(Path.Combine(containerDir, name))))));
                });

            // Azure's listing also carries the ContainerName attribute, Prefix and marker
            // elements, and more blob properties such as Last-Modified and Content-Length; this
            // stub answers only these.
            var document = new XDocument(
                new XDeclaration("1.0", "utf-8", null),
                new XElement("EnumerationResults", new XElement("Blobs", blobs)));

            var bytes = Encoding.UTF8.GetBytes(document.Declaration + "\n" + document.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "application/xml";
            Http.Bytes(context.Response, bytes);
        }

        /// <summary>"0x" and the first 8 bytes of the content's MD5 in hex: no quotes and no dots, as the client keeps it in file names.</summary>
        private static string ETag(byte[] content)
        {
            using (var md5 = MD5.Create())
            {
                return "0x" + string.Concat(md5.ComputeHash(content).Take(8).Select(b => b.ToString("X2")));
            }
        }

        private static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".html":
                case ".htm":
                    return "text/html; charset=utf-8";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
