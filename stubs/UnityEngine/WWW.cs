// Stand-in for the Unity engine's WWW (UnityEngine): file:// URLs are read from disk at once; http(s) requests
// go to WWW.redirectHost (this machine; "host" or "host:port") as plain http on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        public static string redirectHost = "127.0.0.1";
        /// <summary>
        /// Unlike Unity's WWW, which follows redirects and has no timeout, here a 3xx reply comes
        /// back as it is with no error. A request that takes over two seconds fails, with the
        /// timeout's message as its error.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(2) };

        volatile bool done;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public WWW(string url)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring(7));
                if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
                else m_Error = "Couldn't open file " + path;
                done = true;
            }
            else if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                string[] hostPort = redirectHost.Split(':');
                UriBuilder target = new UriBuilder(url) { Scheme = "http", Host = hostPort[0], Port = 80 };
                if (hostPort.Length > 1) target.Port = int.Parse(hostPort[1]);
                Task.Run(() => Fetch(target.Uri));
            }
            else
            {
                m_Error = "Unsupported URL " + url;
                done = true;
            }
        }

        // Awaits rather than blocks, so requests never hold the thread pool's few threads.
        async Task Fetch(Uri uri)
        {
            try
            {
                using (HttpResponseMessage r = await client.GetAsync(uri))
                {
                    m_Bytes = await r.Content.ReadAsByteArrayAsync();
                    headers["STATUS"] = "HTTP/" + r.Version + " " + (int)r.StatusCode + " " + r.ReasonPhrase;
                    foreach (var h in r.Headers.Concat(r.Content.Headers)) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if ((int)r.StatusCode >= 400) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e) { m_Error = e.GetBaseException().Message; }
            finally { done = true; }
        }

        public bool isDone { get { return done; } }
        public string error { get { return done ? m_Error : null; } }
        public Dictionary<string, string> responseHeaders { get { return headers; } }

        public string text
        {
            get
            {
                if (!done) return "";
                using (var reader = new StreamReader(new MemoryStream(m_Bytes), Encoding.UTF8, true)) return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Dispose does nothing here, so a running fetch goes on; Unity's WWW aborts it.
        /// </summary>
        public void Dispose() { }
    }
}
