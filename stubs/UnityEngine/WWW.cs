// Stand-in for the Unity engine: WWW over real HTTP (HttpWebRequest on a background thread).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Starts a background thread in the constructor that reads a file URL from disk or sends a GET
    /// or POST over HTTP, and the getters return the result only after that thread sets mDone;
    /// until then they return empty or null values.
    /// </summary>
    public class WWW : IDisposable
    {
        readonly string mUrl;
        volatile bool mDone;
        volatile float mProgress;
        byte[] mBytes = new byte[0];
        string mError;
        Dictionary<string, string> mHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        HttpWebRequest mRequest;
        AssetBundle mBundle;
        Texture2D mTexture;

        public WWW(string url) : this(url, null, (IDictionary)null) { }
        public WWW(string url, byte[] postData) : this(url, postData, (IDictionary)null) { }
        public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, (IDictionary)headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, (IDictionary)headers) { }
        static WWW() { ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, 16); ServicePointManager.Expect100Continue = false; }
        WWW(string url, byte[] postData, IDictionary headers)
        {
            mUrl = url;
            var h = new Dictionary<string, string>();
            if (headers != null) foreach (DictionaryEntry e in headers) h[e.Key.ToString()] = e.Value?.ToString();
            var t = new Thread(() => Fetch(postData, h)) { IsBackground = true, Name = "WWW " + url };
            t.Start();
        }

        void Fetch(byte[] post, Dictionary<string, string> headers)
        {
            try
            {
                var uri = new Uri(mUrl);
                if (uri.IsFile) { mBytes = File.ReadAllBytes(uri.LocalPath); return; }
                var req = mRequest = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = post != null ? "POST" : "GET";
                // A request that gets no response within 60 seconds ends with an error in this
                // stub, while Unity's WWW sets no timeout of its own.
                req.Timeout = 60000;
                foreach (var p in headers)
                {
                    if (string.Equals(p.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) req.ContentType = p.Value;
                    else if (string.Equals(p.Key, "User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = p.Value;
                    else if (string.Equals(p.Key, "Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = p.Value;
                    else req.Headers[p.Key] = p.Value;
                }
                if (post != null)
                {
                    if (req.ContentType == null) req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = post.Length;
                    using (var s = req.GetRequestStream()) s.Write(post, 0, post.Length);
                }
                HttpWebResponse resp;
                try { resp = (HttpWebResponse)req.GetResponse(); }
                catch (WebException we) when (we.Response is HttpWebResponse r) { resp = r; }
                using (resp)
                {
                    int code = (int)resp.StatusCode;
                    mHeaders["STATUS"] = "HTTP/" + resp.ProtocolVersion + " " + code + " " + resp.StatusDescription;
                    foreach (string k in resp.Headers.AllKeys) mHeaders[k.ToUpperInvariant()] = resp.Headers[k];
                    long len = resp.ContentLength;
                    var ms = new MemoryStream();
                    using (var s = resp.GetResponseStream())
                    {
                        var buf = new byte[16384]; int n;
                        while ((n = s.Read(buf, 0, buf.Length)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            if (len > 0) mProgress = Math.Min(0.99f, (float)ms.Length / len);
                        }
                    }
                    mBytes = ms.ToArray();
                    if (code >= 400) mError = code + " " + resp.StatusDescription;
                }
            }
            catch (Exception e) { mError = e is WebException we ? we.Message : e.GetType().Name + ": " + e.Message; }
            finally { mProgress = 1f; mDone = true; }
        }

        public string url { get { return mUrl; } }
        public bool isDone { get { return mDone; } }
        public float progress { get { return mDone ? 1f : mProgress; } }
        public string error { get { return mDone ? mError : null; } }
        public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }
        public string text { get { return mDone ? Encoding.UTF8.GetString(mBytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return mDone ? mHeaders : new Dictionary<string, string>(); } }
        public AssetBundle assetBundle { get { return mDone && mError == null ? mBundle ?? (mBundle = AssetBundle.CreateFromMemoryImmediate(mBytes)) : null; } }
        // No image decoding here: the texture is a blank one of the default size.
        public Texture2D texture { get { return mTexture ?? (mTexture = new Texture2D(8, 8) { name = mUrl }); } }
        public void Dispose() { try { mRequest?.Abort(); } catch (Exception) { } }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e) { return s == null ? null : System.Web.HttpUtility.UrlEncode(s, e); }
    }
}
