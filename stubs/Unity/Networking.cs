// Stand-in de Unity (UnityEngine.Networking) : UnityWebRequest passe la main à HttpClient.
// Réglage UNITY_WEB_HOST (ex. http://127.0.0.1:5080) : remplace le schéma, l'hôte et le port de chaque requête.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        private static readonly HttpClient client = new() { Timeout = Timeout.InfiniteTimeSpan };
        private readonly HttpRequestMessage request;
        private HttpResponseMessage response;
        private long received;
        private string contentType;
        private UnityWebRequestAsyncOperation operation;

        public string url { get; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
        public bool isDone => operation is { isDone: true };

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            request = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
        }

        public static UnityWebRequest Get(string url) => new(url, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        private static Uri Redirect(string url)
        {
            var host = Environment.GetEnvironmentVariable("UNITY_WEB_HOST");
            if (string.IsNullOrEmpty(host)) return new Uri(url);
            var target = new Uri(host);
            return new UriBuilder(url) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = value;
            else request.Headers.TryAddWithoutValidation(name, value);
        }

        public string GetResponseHeader(string name)
        {
            if (response == null) return null;
            if (response.Headers.TryGetValues(name, out var values)) return string.Join(",", values);
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) return response.Content.Headers.ContentLength?.ToString();
            return response.Content.Headers.TryGetValues(name, out values) ? string.Join(",", values) : null;
        }

        // Part en arrière-plan : l'opération se termine d'elle-même, même si personne n'attend
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Nothing here stops a second call on the same request, whereas Unity throws
            // InvalidOperationException when SendWebRequest is called again.
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data);
                if (contentType != null) request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            Task.Run(Send);
            return operation;
        }

        private async Task Send()
        {
            using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token);
                responseCode = (long)response.StatusCode;
                var body = new MemoryStream();
                await using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var buffer = new byte[16384];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, cancel.Token)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        Interlocked.Add(ref received, read);
                    }
                }
                if (downloadHandler != null) downloadHandler.data = body.ToArray();
                if (responseCode >= 400)
                {
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
                else result = Result.Success;
            }
            catch (OperationCanceledException)
            {
                Fail(Result.ConnectionError, "Request timeout");
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.HostNotFound or SocketError.TryAgain })
            {
                Fail(Result.ConnectionError, "Cannot resolve destination host");
            }
            catch (HttpRequestException) when (response == null)
            {
                Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(Result.DataProcessingError, e.Message);
            }
            operation.done = true;
        }

        private void Fail(Result failure, string message)
        {
            result = failure;
            error = message;
        }

        /// <summary>
        /// Only the HttpRequestMessage is disposed, whereas Unity's Dispose also disposes the
        /// attached upload and download handlers by default.
        /// </summary>
        public void Dispose() => request.Dispose();
    }
}
