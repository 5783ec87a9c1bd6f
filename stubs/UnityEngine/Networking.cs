// Stand-in for UnityEngine.Networking (UnityWebRequest, UnityWebRequestTexture, WWWForm): real
// HTTP through HttpClient; the request's operation is done once the answer has arrived, so a
// coroutine that yields it waits over the engine's frames.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        internal virtual void Received(byte[] bytes) => data = bytes;
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override void Received(byte[] bytes)
        {
            base.Received(bytes);
            var tex = new Texture2D(2, 2);
            texture = tex.LoadImage(bytes) ? tex : null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        volatile bool m_done;
        public override bool isDone { get { return m_done; } internal set { m_done = value; } }
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Requests give up after 30 seconds in this stub, unlike Unity, whose UnityWebRequest
        /// timeout defaults to 0, meaning it waits with no limit.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly string m_url;
        readonly HttpMethod m_method;
        readonly HttpContent m_content;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler = null, HttpContent content = null)
        {
            m_url = url;
            m_method = new HttpMethod(method);
            m_content = content;
            this.downloadHandler = downloadHandler ?? new DownloadHandler();
        }

        public string url => m_url;
        public DownloadHandler downloadHandler { get; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST", null, new FormUrlEncodedContent(formData.m_fields));

        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            // The answer is read on a thread-pool task, so these properties change off the main
            // thread at any point in a frame, unlike Unity, which updates a request on its main
            // thread.
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await s_client.SendAsync(new HttpRequestMessage(m_method, m_url) { Content = m_content }))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler.Received(await response.Content.ReadAsByteArrayAsync());
                        if (isHttpError)
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.InnerException?.Message ?? e.Message;
                }
                isDone = true;
                operation.isDone = true;
            });
            return operation;
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it releases the resources the
        /// request holds.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture());
    }
}
