// Stand-in for the Unity engine: UnityWebRequest doing real HTTP (System.Net.Http), with a host map to this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;

        public byte[] data
        {
            get { return bytes; }
        }

        public string text
        {
            get { return bytes is null ? "" : Encoding.UTF8.GetString(bytes); }
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] payload;

        public byte[] data
        {
            get { return payload; }
        }

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            payload = data;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        // Host name -> "scheme://host:port" that serves it on this machine; applied to every request URL.
        public static Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation op;
        CancellationTokenSource cancel;
        volatile bool disposed;
        long received, expected = -1;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public bool isDone
        {
            get { return op is not null && op.isDone; }
        }

        public float downloadProgress
        {
            get { return isDone ? 1f : expected > 0 ? (float)Interlocked.Read(ref received) / expected : 0f; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op is not null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin another request");
            op = new UnityWebRequestAsyncOperation();
            cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            // Unlike Unity, which contacts the host as written, the request goes to the address
            // HostMap gives for its host. The URL is mapped once here, so later HostMap changes
            // don't affect this request.
            string target = MapUrl(url);
            Task.Run(() => Run(target));
            return op;
        }

        // The URL with its host replaced as HostMap says; no scheme means http, as in Unity.
        internal static string MapUrl(string u)
        {
            if (string.IsNullOrEmpty(u)) return u;
            if (!u.Contains("://")) u = "http://" + u;
            if (!Uri.TryCreate(u, UriKind.Absolute, out Uri uri) || !HostMap.TryGetValue(uri.Host, out string replacement)) return u;
            return replacement.TrimEnd('/') + uri.PathAndQuery + uri.Fragment;
        }

        async Task Run(string target)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), target);
                byte[] body = uploadHandler?.data;
                if (body is not null)
                {
                    msg.Content = new ByteArrayContent(body);
                    string type = headers.TryGetValue("Content-Type", out string t) ? t : "application/octet-stream";
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using HttpResponseMessage resp = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)resp.StatusCode;
                expected = resp.Content.Headers.ContentLength ?? -1;
                var data = new MemoryStream();
                using (Stream s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buffer = new byte[16384];
                    int n;
                    while ((n = await s.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                    {
                        data.Write(buffer, 0, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                if (downloadHandler is not null) downloadHandler.bytes = data.ToArray();
                if (responseCode >= 400)
                {
                    isHttpError = true;
                    error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                }
            }
            catch (OperationCanceledException)
            {
                isNetworkError = true;
                error = disposed ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                isNetworkError = true;
                error = e.InnerException is SocketException se && se.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e) when (e is UriFormatException || e is InvalidOperationException || e is ArgumentException)
            {
                isNetworkError = true;
                error = "Malformed URL";
            }
            catch (Exception e)
            {
                // Any other failure reports the exception's own message, where Unity gives one of
                // its fixed error strings.
                isNetworkError = true;
                error = e.Message;
            }
            op.done = true;
        }

        public void Dispose()
        {
            disposed = true;
            if (op is not null && !op.isDone) cancel.Cancel();
        }
    }
}
