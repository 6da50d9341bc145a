// Stand-in for the Unity engine's UnityWebRequest family: requests handed to HttpClient, file:// addresses read from disk.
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
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        readonly string url, method;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        Task task; CancellationTokenSource cts; volatile bool aborted; bool applied;
        // Written by the request's task, copied to the public state on the main thread once it is done.
        long wCode; byte[] wBody; string wError; Result wResult;
        Result _result; long _code; string _error;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method ?? "GET"; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone => Poll();
        public Result result { get { Poll(); return _result; } }
        public long responseCode { get { Poll(); return _code; } }
        public string error { get { Poll(); return _error; } }
        public void SetRequestHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            var ct = cts.Token;
            task = Task.Run(() => Run(ct));
            return new UnityWebRequestAsyncOperation(this);
        }

        bool Poll()
        {
            if (task == null || !task.IsCompleted) return false;
            if (applied) return true;
            applied = true;
            _code = wCode; _error = wError; _result = wResult;
            if (downloadHandler != null)
            {
                downloadHandler.data = wBody;
                string e = _result == Result.Success ? downloadHandler.Process(url) : null;
                if (e != null) { _result = Result.DataProcessingError; _error = e; }
            }
            return true;
        }

        async Task Run(CancellationToken ct)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    string path = uri.LocalPath;
                    if (!File.Exists(path)) { Fail("Cannot connect to destination host"); return; }
                    wBody = await File.ReadAllBytesAsync(path, ct);
                    wCode = 200; wResult = Result.Success;
                    return;
                }
                using (var req = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (uploadHandler != null)
                    {
                        req.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType ?? "application/octet-stream");
                    }
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        { req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                    using (var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct))
                    {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync(ct);
                        wCode = (long)resp.StatusCode; wBody = body;
                        if (wCode >= 200 && wCode < 300) wResult = Result.Success;
                        else { wResult = Result.ProtocolError; wError = "HTTP/1.1 " + wCode + " " + resp.ReasonPhrase; }
                    }
                }
            }
            catch (OperationCanceledException) { Fail(aborted ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException e) when (e.InnerException is SocketException s && s.SocketErrorCode == SocketError.HostNotFound)
            { Fail("Cannot resolve destination host"); }
            catch (Exception) { Fail("Cannot connect to destination host"); }
        }

        void Fail(string message) { wCode = 0; wBody = null; wError = message; wResult = Result.ConnectionError; }

        public void Dispose()
        {
            if (task != null && !task.IsCompleted) { aborted = true; cts.Cancel(); }
            downloadHandler?.Dispose(); uploadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public override bool isDone => webRequest.isDone;
    }

    public class DownloadHandler : IDisposable
    {
        internal DownloadHandler() { }
        public byte[] data { get; internal set; }
        public string text
        {
            get
            {
                if (data == null) return "";
                int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, bom, data.Length - bom);
            }
        }
        // Turns the received bytes into the handler's content; returns an error text when they do not decode.
        internal virtual string Process(string url) => null;
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture => tex;
        internal override string Process(string url) => (tex = Texture2D.FromImageBytes(data ?? new byte[0])) == null ? "Failed to decode texture" : null;
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType type; AudioClip clip;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { type = audioType; }
        public AudioClip audioClip => clip;
        internal override string Process(string url)
        {
            string name = Path.GetFileNameWithoutExtension(Uri.TryCreate(url, UriKind.Absolute, out var u) ? Uri.UnescapeDataString(u.AbsolutePath) : url);
            clip = AudioClip.FromBytes(name, data, type);
            return clip == null ? "Failed to decode audio clip" : null;
        }
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public class UploadHandler : IDisposable
    {
        internal UploadHandler() { }
        public byte[] data { get; internal set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture(!nonReadable) };
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
    }
}
