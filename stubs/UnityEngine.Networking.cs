// Stand-in of UnityEngine.Networking (UnityWebRequest and its upload and download handlers), for building and running
// the project outside Unity. Requests are real HTTP through HttpClient. SendWebRequest returns an AsyncOperation that a
// coroutine waits on; it is done once the reply, a transport error or the timeout has come, without blocking a frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly string url;
        readonly string method;

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>Seconds; 0 waits without limit.</summary>
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Calling this again on the same request starts another send in this stub. Unity
            // throws an InvalidOperationException when a request is sent twice.
            var operation = new UnityWebRequestAsyncOperation();
            Send().ContinueWith(_ => operation.Complete());
            return operation;
        }

        async Task Send()
        {
            using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                foreach (var header in headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (message.Content != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                    }
                    else message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using var response = await client.SendAsync(message, cancel.Token);
                byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                downloadHandler?.SetData(body);
                responseCode = (long)response.StatusCode;
                if (response.IsSuccessStatusCode) result = Result.Success;
                else
                {
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
            }
            catch (OperationCanceledException)
            {
                error = "Request timeout";
                result = Result.ConnectionError;
            }
            catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException)
            {
                error = "Cannot connect to destination host";
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// This is empty in this stub. Unity's Dispose frees the request's native resources and its
        /// handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        internal void SetData(byte[] bytes) => data = bytes;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
