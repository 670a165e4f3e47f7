/*
 * Runs one HTTP exchange off the main thread. Send clears the last result and queues Perform on
 * the thread pool. Perform builds an HttpWebRequest from the public fields, sends the body and
 * reads the reply into a Response. The worker stores either response or exception, then sets the
 * volatile done flag last, so a caller that sees isDone true finds the outcome already written.
 * Cookies are attached before sending and stored from the reply before its body is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace FENREREN.Lib.HTTP
{
    /// <summary>
    /// One HTTP request. Send runs it on a pool thread; poll isDone, then read response (status,
    /// message, Text) or exception. An HTTP error status is a response, not an exception. Cookies
    /// come from and go to the shared jar of Utilities.Cookies.
    /// </summary>
    public class Request
    {
        public string method;
        public Uri uri;
        public byte[] bytes;
        public Headers headers = new Headers();
        /// <summary>
        /// Seconds; zero or less means no limit.
        /// </summary>
        public float timeout;
        public Response response;
        public Exception exception;
        private volatile bool mIsDone;

        public Request(string method, string uri, byte[] bytes = null)
        {
            this.method = method;
            this.uri = new Uri(uri);
            this.bytes = bytes;
        }

        public bool isDone
        {
            get { return mIsDone; }
        }

        public void Send()
        {
            // Cleared before queuing, so a poller does not take the previous run's result for this
            // one's.
            mIsDone = false;
            response = null;
            exception = null;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    response = Perform();
                }
                catch (Exception e)
                {
                    exception = e;
                }
                // Reached after either branch, so isDone turns true on failure as well; this write
                // comes after the result field writes.
                mIsDone = true;
            });
        }

        private Response Perform()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            if (timeout > 0)
            {
                // Converts seconds to milliseconds for both the response wait and each stream read
                // or write, so 2.5 becomes 2500.
                request.Timeout = request.ReadWriteTimeout = (int)(timeout * 1000);
            }
            if (!string.IsNullOrEmpty(uri.UserInfo))
            {
                // User info such as "user:p%40ss" is unescaped to "user:p@ss" before Base64
                // encoding into a Basic header.
                string credentials = Uri.UnescapeDataString(uri.UserInfo);
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            }
            string cookies = Utilities.Cookies.GetCookieHeader(uri.AbsoluteUri);
            if (cookies.Length > 0)
            {
                request.Headers["Cookie"] = cookies;
            }
            foreach (KeyValuePair<string, string> header in headers.All())
            {
                // Content-Type and User-Agent must be set through the HttpWebRequest properties,
                // because adding them to Headers directly throws.
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    request.ContentType = header.Value;
                }
                else if (header.Key.Equals("User-Agent", StringComparison.OrdinalIgnoreCase))
                {
                    request.UserAgent = header.Value;
                }
                else
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            if (bytes != null)
            {
                request.ContentLength = bytes.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(bytes, 0, bytes.Length);
                }
            }
            else if (method == "POST" || method == "PUT")
            {
                // A request without a body still says so (an empty POST, such as the cloud store's login).
                request.ContentLength = 0;
            }
            HttpWebResponse reply;
            try
            {
                // GetResponse throws WebException for error statuses such as 404; the catch below
                // turns those into ordinary responses.
                reply = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response == null)
                {
                    // With no reply at all (failed name lookup, timeout, refused connection) the
                    // exception propagates to Send, which stores it in exception.
                    throw;
                }
                reply = (HttpWebResponse)e.Response;
            }
            if (reply.Headers["Set-Cookie"] != null)
            {
                Utilities.Cookies.SetCookies(uri.AbsoluteUri, reply.Headers["Set-Cookie"]);
            }
            using (reply)
            using (StreamReader reader = new StreamReader(reply.GetResponseStream(), Encoding.UTF8))
            {
                // The body is decoded as UTF-8 whatever charset the reply declares; the cast gives
                // the numeric status, e.g. 404.
                return new Response((int)reply.StatusCode, reply.StatusDescription, reader.ReadToEnd());
            }
        }
    }
}
