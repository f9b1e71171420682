// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, DownloadHandler, UnityWebRequestAsyncOperation): real HTTP through
// HttpClient. The request runs in the background; its operation completes on the main thread (posted to the engine stand-in, whose loop
// or the editor's tick runs it), as Unity completes requests in its player loop.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data => m_Data;
        public string text => m_Data == null ? null : System.Text.Encoding.UTF8.GetString(m_Data);
        public bool isDone { get; internal set; }
        public string error { get; internal set; }

        public void Dispose() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public void Dispose() { }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal void Complete() => SetDone();
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress = 0,
            Success = 1,
            ConnectionError = 2,
            ProtocolError = 3,
            DataProcessingError = 4
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_Client = new HttpClient();

        readonly System.Collections.Generic.Dictionary<string, string> m_Headers = new System.Collections.Generic.Dictionary<string, string>();

        public UnityWebRequest() { }

        public UnityWebRequest(string url) => this.url = url;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public Uri uri
        {
            get => url == null ? null : new Uri(url);
            set => url = value?.ToString();
        }

        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public float downloadProgress { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var upload = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? string.Empty)) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;

        static int s_InFlight;

        /// <summary>
        /// Waits until each request sent has finished and posted its completion to the main thread (or
        /// the timeout passes): the editor's tick stands for the time the real editor ticks meanwhile.
        /// </summary>
        internal static bool WaitForRequestsInFlight(int millisecondsTimeout) =>
            System.Threading.SpinWait.SpinUntil(() => System.Threading.Volatile.Read(ref s_InFlight) == 0, millisecondsTimeout);

        /// <summary>
        /// Each call starts a new HTTP send, even on a request already sent, whereas Unity throws
        /// an InvalidOperationException when a request is sent a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            System.Threading.Interlocked.Increment(ref s_InFlight);
            Task.Run(() => Send(operation));
            return operation;
        }

        async Task Send(UnityWebRequestAsyncOperation operation)
        {
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
                foreach (var h in m_Headers)
                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (uploadHandler?.data != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                    if (uploadHandler.contentType != null)
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                using var cts = timeout > 0 ? new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new System.Threading.CancellationTokenSource();
                using var response = await s_Client.SendAsync(request, cts.Token).ConfigureAwait(false);
                var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                downloadedBytes = (ulong)bytes.Length;
                if (downloadHandler != null)
                {
                    downloadHandler.m_Data = bytes;
                    downloadHandler.isDone = true;
                }
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
            downloadProgress = 1f;
            isDone = true;
            Engine.PostToMainThread(operation.Complete);
            System.Threading.Interlocked.Decrement(ref s_InFlight);
        }

        /// <summary>
        /// This only marks result and error, and the HTTP send keeps running: when it ends it sets
        /// result again and completes the operation. Unity's Abort stops the request itself.
        /// </summary>
        public void Abort()
        {
            if (isDone)
                return;
            result = Result.ConnectionError;
            error = "Request aborted";
        }

        /// <summary>
        /// This only disposes the handlers, so a request still in flight keeps running, whereas
        /// Unity's Dispose also aborts it.
        /// </summary>
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose)
                downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose)
                uploadHandler?.Dispose();
        }
    }
}

namespace UnityEngine
{
    /// <summary>Lets code await an AsyncOperation: the continuation runs when the operation completes.</summary>
    public static class AsyncOperationAwaitableExtensions
    {
        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation op) => new AsyncOperationAwaiter(op);
    }

    public readonly struct AsyncOperationAwaiter : System.Runtime.CompilerServices.INotifyCompletion
    {
        readonly AsyncOperation m_Operation;

        public AsyncOperationAwaiter(AsyncOperation operation) => m_Operation = operation;

        public bool IsCompleted => m_Operation == null || m_Operation.isDone;

        public void OnCompleted(Action continuation) => m_Operation.completed += _ => continuation();

        public void GetResult() { }
    }
}
