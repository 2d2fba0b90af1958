// Stand-in for the app's backend: a plain HttpListener on 127.0.0.1 that answers every call with
// an OperationResult<string> whose Data tells what it received. Usage: ApiServer PORT [PINGPATH]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace ApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var pingPath = "/" + (args.Length > 1 ? args[1] : "ping").TrimStart('/');
            var prefix = $"http://127.0.0.1:{port}/";

            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine($"ApiServer listening on {prefix}");

            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, pingPath);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    context.Response.Abort();
                }
            }
        }

        private static void Answer(HttpListenerContext context, string pingPath)
        {
            var request = context.Request;
            var response = context.Response;
            response.StatusCode = 200;

            if (request.Url.AbsolutePath == pingPath && (request.HttpMethod == "HEAD" || request.HttpMethod == "GET"))
            {
                response.Close();
                return;
            }

            var answer = new { IsError = false, Message = (string)null, IsAuthorizationError = false, Data = Describe(request) };
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            response.ContentType = "application/json; charset=utf-8";
            response.Close(bytes, false);
        }

        /// <summary>
        /// "GET /echo?Name=Fox token=abc body=..." from the request line, the bearer token and the body.
        /// </summary>
        private static string Describe(HttpListenerRequest request)
        {
            var authorization = request.Headers["Authorization"];
            var token = authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? authorization.Substring("Bearer ".Length)
                : "none";

            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            var contentType = request.ContentType ?? "";
            var content = contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase)
                ? "image=" + (ImagePartSize(body, contentType)?.ToString() ?? "missing") + " bytes"
                : "body=" + (body.Length == 0 ? "none" : Encoding.UTF8.GetString(body));

            return $"{request.HttpMethod} {request.Url.PathAndQuery} token={token} {content}";
        }

        /// <summary>
        /// Splits a multipart body at its boundary and gives the size of the part named "image".
        /// </summary>
        private static int? ImagePartSize(byte[] body, string contentType)
        {
            var boundary = contentType.Split(';').Select(x => x.Trim())
                .FirstOrDefault(x => x.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                ?.Substring("boundary=".Length).Trim('"');
            if (boundary == null) return null;

            // Latin1 maps each byte to one char, so string positions are byte positions.
            var text = Encoding.Latin1.GetString(body);
            foreach (var part in text.Split("--" + boundary).Skip(1))
            {
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                var headers = part.Substring(0, headerEnd);
                var isImage = headers.Split("\r\n").Any(h =>
                    h.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase) &&
                    h.Split(';').Select(x => x.Trim()).Any(x => x == "name=image" || x == "name=\"image\""));
                if (!isImage) continue;
                // The part's data ends before the CRLF that precedes the next boundary.
                return part.Length - (headerEnd + 4) - 2;
            }
            return null;
        }
    }
}
