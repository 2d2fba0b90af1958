/*
 * Provides the loopback HTTP backend, a recording tracker and an account helper shared by the
 * Meltezo tests. TestBackend is also the IApiRouteProvider handed to DefaultApiCallService, so the
 * service's base URL and ping path come from it. The constructor starts an HttpListener and an
 * unawaited Serve loop that hands each request to its own task. Pings are counted and answered
 * with PingStatus; every other request is captured as a Received before Answer writes the
 * response. NewApi builds the real service and waits for its first successful ping, so most tests
 * start from a reachable API.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Meltezo.App.Services;
using Meltezo.Common.Services;
using LogLevel = Meltezo.Common.Services.LogLevel;

namespace Spicy.Tests.Meltezo
{
    /// <summary>
    /// Snapshot of one non-ping request; Body holds the raw bytes as sent.
    /// </summary>
    internal sealed class Received
    {
        public string Method, PathAndQuery, Authorization, ContentType;
        public byte[] Body;

        public string Text => Encoding.UTF8.GetString(Body);

        // The data of the one multipart part with this name.
        public byte[] Part(string name)
        {
            // Latin-1 maps each byte to one char and back, so binary data survives the split. The
            // body is cut on "--" plus the boundary taken from ContentType, with quotes trimmed.
            var parts = Encoding.Latin1.GetString(Body).Split("--" + ContentType.Split("boundary=")[1].Trim('"'));
            // The name may be quoted and must be followed by ";" or CR, so "image" does not match
            // a longer name. Single throws unless exactly one part matches.
            var part = parts.Single(x => Regex.IsMatch(x, $"name=\"?{name}\"?[;\r]"));
            // Data starts after the CRLFCRLF that ends the part headers (+4), and ^2 drops the
            // CRLF before the next delimiter. For example, "\r\nContent-Disposition:
            // x\r\n\r\nABC\r\n" yields ABC.
            return Encoding.Latin1.GetBytes(part[(part.IndexOf("\r\n\r\n") + 4)..^2]);
        }
    }

    /// <summary>
    /// A backend on 127.0.0.1 and a free port: /ping answers PingStatus; any other request is kept
    /// and answered by Answer (by default a success with Data "ok").
    /// </summary>
    internal sealed class TestBackend : IApiRouteProvider, IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// A public field rather than a property, so Interlocked.Increment can take it by ref.
        /// </summary>
        public int Pings;

        public TestBackend()
        {
            // Port 0 lets the OS pick a free port, which is read and then released for
            // HttpListener to bind.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            // The trailing slash is required by HttpListener prefixes and gives URLs such as base
            // + "ping".
            ApiBaseUrl = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
            socket.Stop();
            _listener.Prefixes.Add(ApiBaseUrl);
            _listener.Start();
            _ = Task.Run(Serve);
        }

        public string ApiBaseUrl { get; }
        public string ApiPingPath => "ping";
        public int PingStatus { get; set; } = 200;
        public ConcurrentQueue<Received> Requests { get; } = new ConcurrentQueue<Received>();
        /// <summary>
        /// Tests replace this to script a reply; it runs only after the request is recorded.
        /// </summary>
        public Func<HttpListenerContext, Task> Answer { get; set; } = context => Reply(context, 200, Ok("ok"));

        /// <summary>
        /// The data is wrapped in quotes without escaping; null gives JSON null. For example,
        /// Ok("ok") ends in "Data":"ok"}.
        /// </summary>
        public static string Ok(string data) =>
            "{\"IsError\":false,\"Message\":null,\"IsAuthorizationError\":false,\"Data\":" + (data == null ? "null" : $"\"{data}\"") + "}";

        public static Task Reply(HttpListenerContext context, int status, string body)
        {
            context.Response.StatusCode = status;
            // Writes the body and closes the response; false asks Close not to block the caller.
            context.Response.Close(Encoding.UTF8.GetBytes(body), false);
            return Task.CompletedTask;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContextAsync throws and the loop ends.
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                // Each request runs on its own task, so a slow Answer such as the 3 s delay does
                // not hold up later requests or pings.
                _ = Task.Run(async () =>
                {
                    var request = context.Request;
                    try
                    {
                        if (request.Url.AbsolutePath == "/ping")
                        {
                            Interlocked.Increment(ref Pings);
                            await Reply(context, PingStatus, "");
                            return;
                        }
                        // The whole body is read and enqueued before Answer runs, so a test that
                        // has awaited its result sees the request in Requests.
                        var body = new MemoryStream();
                        await request.InputStream.CopyToAsync(body);
                        Requests.Enqueue(new Received
                        {
                            Method = request.HttpMethod, PathAndQuery = request.Url.PathAndQuery, Authorization = request.Headers["Authorization"],
                            ContentType = request.ContentType, Body = body.ToArray()
                        });
                        await Answer(context);
                    }
                    catch { /* the client has gone (timeouts) */ }
                });
            }
        }

        /// <summary>
        /// Static, so it is shared by every backend in the process; once one warm-up ping succeeds,
        /// later NewApi calls skip it.
        /// </summary>
        private static bool _warm;

        /// <summary>
        /// The real service against this backend, once its constructor's ping (1 s limit, so warmed up first) has landed.
        /// </summary>
        public DefaultApiCallService NewApi(IAccountService accounts = null, ITracker tracker = null, TimeSpan? defaultTimeout = null)
        {
            // A default store with fresh keys, so the service starts logged out.
            accounts ??= Accounts.NewSecure();
            DefaultApiCallService New() => new DefaultApiCallService(tracker ?? new RecordingTracker(), accounts, this,
                new HttpClientFactoryService(defaultTimeout ?? TimeSpan.FromSeconds(10)));
            if (!_warm)
                using (var warmUp = New()) _warm = warmUp.GetHostReachableAsync(ApiBaseUrl + ApiPingPath).Result;
            var api = New();
            // Waits only when the ping will succeed, for at most 5 s. A timeout is swallowed so
            // the test's own assertions decide.
            if (PingStatus == 200)
                try { api.ApiReachable.Where(x => x).FirstAsync().Timeout(TimeSpan.FromSeconds(5)).Wait(); }
                catch (TimeoutException) { }
            return api;
        }

        /// <summary>
        /// Closing the listener also ends the Serve loop.
        /// </summary>
        public void Dispose() => _listener.Close();
    }

    internal sealed class RecordingTracker : ITracker
    {
        /// <summary>
        /// Keeps level, message and exception only; the other LogAsync arguments are dropped.
        /// </summary>
        public ConcurrentQueue<(LogLevel Level, string Message, Exception Exception)> Lines { get; } =
            new ConcurrentQueue<(LogLevel, string, Exception)>();

        public Task LogAsync(LogLevel level, string message, Exception exception, object data, string category,
            IDictionary<string, string> properties, string callerMember, string sourceFilePath, int sourceLineNumber)
        {
            Lines.Enqueue((level, message, exception));
            return Task.CompletedTask;
        }
    }

    internal static class Accounts
    {
        // Keys of its own, so it starts logged out.
        public static DefaultSecureStorageAccountService NewSecure(string keys = null)
        {
            // Passing the same keys reopens the same stored account, which the 401 test relies on.
            keys ??= Guid.NewGuid().ToString("N");
            return new DefaultSecureStorageAccountService(keys + ".token", keys + ".user");
        }
    }
}
