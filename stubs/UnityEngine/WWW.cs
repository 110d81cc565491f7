// Stand-in for Unity's WWW/WWWForm: real HTTP; hosts ending in ".example" go to GAME_SERVER_URL when it is set.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        StringBuilder m_Data = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (m_Data.Length > 0) m_Data.Append('&');
            m_Data.Append(HttpUtility.UrlEncode(fieldName)).Append('=').Append(HttpUtility.UrlEncode(value ?? ""));
        }

        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public byte[] data { get { return Encoding.UTF8.GetBytes(m_Data.ToString()); } }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// Requests here fail with an error after 10 seconds, while Unity's WWW sets no timeout of
        /// its own.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        internal static int s_InFlight;

        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        Texture2D m_Texture;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            HttpRequestMessage request;
            try
            {
                request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Rewrite(url));
            }
            catch (Exception e) when (e is UriFormatException || e is ArgumentException || e is InvalidOperationException)
            {
                m_Error = e.Message;
                m_Done = true;
                return;
            }
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            Interlocked.Increment(ref s_InFlight);
            Task.Run(() => Send(request));
        }

        // GAME_SERVER_URL stands in for the game's fixed hosts (*.example)
        static Uri Rewrite(string url)
        {
            Uri u = new Uri(url);
            string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
            if (string.IsNullOrEmpty(server) || !u.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase)) return u;
            return new Uri(server.TrimEnd('/') + u.PathAndQuery);
        }

        async Task Send(HttpRequestMessage request)
        {
            try
            {
                using (HttpResponseMessage response = await s_Client.SendAsync(request))
                {
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            finally
            {
                request.Dispose();
                m_Done = true;
                Interlocked.Decrement(ref s_InFlight);
            }
        }

        // the frame loop waits (real time) for requests in flight before it advances simulated time
        internal static void WaitForRequests(int milliseconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (Volatile.Read(ref s_InFlight) > 0 && sw.ElapsedMilliseconds < milliseconds) Thread.Sleep(1);
        }

        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
        public Texture2D texture { get { return m_Texture ?? (m_Texture = new Texture2D(8, 8)); } }

        public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }

        /// <summary>
        /// Does nothing, whereas Unity's Dispose aborts a request still running; here Send goes on
        /// and still fills the fields.
        /// </summary>
        public void Dispose() { }
    }
}
