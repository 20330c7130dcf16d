// Stand-in for the Unity engine: UnityWebRequest over HttpClient. The setting WEB_REDIRECT=FROM=TO
// (environment) replaces the URL prefix FROM with TO, so a server's address can point at this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        static readonly HttpClient http = new();
        readonly string url, method;
        readonly Dictionary<string, string> headers = new();

        public UploadHandlerRaw uploadHandler { get; set; }
        public DownloadHandlerBuffer downloadHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public AsyncOperation SendWebRequest()
        {
            var operation = new AsyncOperation();
            // The request runs on a task, and isDone, result and error are set from whatever
            // thread it finishes on, unlike Unity, which updates them on the main thread.
            _ = Send(operation);
            return operation;
        }

        async Task Send(AsyncOperation operation)
        {
            using var cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
                if (uploadHandler != null) request.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var (name, value) in headers)
                    if (!request.Headers.TryAddWithoutValidation(name, value)) request.Content?.Headers.TryAddWithoutValidation(name, value);
                using var response = await http.SendAsync(request, cancel.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.data = body;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is OperationCanceledException ? "Request timeout" : e.Message;
            }
            operation.isDone = true;
        }

        static string Redirect(string url)
        {
            var setting = Environment.GetEnvironmentVariable("WEB_REDIRECT")?.Split('=', 2);
            return setting?.Length == 2 && url.StartsWith(setting[0]) ? setting[1] + url.Substring(setting[0].Length) : url;
        }

        /// <summary>
        /// Frees nothing here, unlike Unity, where Dispose releases the request's native resources
        /// and its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UploadHandlerRaw
    {
        public byte[] data { get; }

        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandlerBuffer
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }
}
