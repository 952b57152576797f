// A plain stand-in for the Unity engine (not Unity): web requests and WWW doing real work,
// http(s) through HttpClient, file:// URLs and plain paths read from disk.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private UnityWebRequestAsyncOperation operation;
        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 or less waits for ever.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; }
        public bool disposeUploadHandlerOnDispose { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Calling this a second time returns the operation already started and sends nothing
            // new. Unity instead throws InvalidOperationException when a request that was already
            // sent is sent again.
            if (operation == null)
                operation = new UnityWebRequestAsyncOperation { webRequest = this, work = Run() };
            return operation;
        }

        private async Task Run()
        {
            var reply = await Transport.Fetch(url, method, uploadHandler?.data, timeout);
            responseCode = reply.code;
            error = reply.error;
            isNetworkError = reply.networkError;
            isHttpError = reply.code >= 400;
            if (downloadHandler != null) downloadHandler.data = reply.data;
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }
    }

    internal sealed class Reply
    {
        public long code;
        public byte[] data;
        public string error;
        public bool networkError;
    }

    internal static class Transport
    {
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// file:// URLs and rooted paths are read from disk; anything else is http, "http://" being
        /// added where the URL has no scheme. A timeout gives the error "Request timeout".
        /// </summary>
        internal static async Task<Reply> Fetch(string url, string method, byte[] body, int timeout)
        {
            var reply = new Reply();
            using var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || (!url.Contains("://") && Path.IsPathRooted(url)))
                {
                    var path = url.Contains("://") ? new Uri(url).LocalPath : url;
                    reply.data = await File.ReadAllBytesAsync(path, cts.Token);
                    reply.code = 200;
                    return reply;
                }
                var request = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), url.Contains("://") ? url : "http://" + url);
                if (body != null) request.Content = new ByteArrayContent(body);
                using var response = await client.SendAsync(request, cts.Token);
                reply.code = (long)response.StatusCode;
                reply.data = await response.Content.ReadAsByteArrayAsync(cts.Token);
                if (reply.code >= 400) reply.error = $"HTTP/1.1 {reply.code} {response.ReasonPhrase}";
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                reply.networkError = true;
                reply.error = "Request timeout";
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException)
            {
                reply.networkError = true;
                reply.error = e.Message;
            }
            return reply;
        }
    }
}

namespace UnityEngine
{
    /// <summary>A download that the coroutine waits for until it is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly AsyncOperation operation;
        private Networking.Reply reply;
        public string url { get; }
        public bool isDone => operation.isDone;
        public string error => isDone ? reply.error : null;
        public byte[] bytes => isDone ? reply.data : null;
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
        public override bool keepWaiting => !isDone;

        public WWW(string url)
        {
            this.url = url;
            operation = new AsyncOperation { work = Fetch() };
        }

        private async Task Fetch() { reply = await Networking.Transport.Fetch(url, "GET", null, 0); }

        public void Dispose() { }
    }
}
