/*
 * Tests drive the SDK's REST client against an in-process HTTP server on a free loopback port.
 * Each test's handler picks a status and body from the request path and a counter, and the server
 * logs every request it receives. The test runs Frames until the client's callback fires, then
 * compares the log with the exact sequence of token and resource calls expected. The last test
 * builds ResponseData straight from hand-made replies, with no network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FENREREN.Core;
using FENREREN.Core.Network;
using FENREREN.Lib.MiniJSON;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The SDK's REST layer against a local HttpListener: request building, the GET retry after a
/// 500, the token refresh after a 401, and how ResponseData classifies replies.
/// </summary>
public class SdkNetworkTests
{
    /// <summary>
    /// An empty component that exists only to own the coroutines started by the client and the
    /// token provider; each test adds one to a new GameObject.
    /// </summary>
    private class Host : MonoBehaviour { }

    /// <summary>
    /// Answers each request with the handler's (status, body) and logs
    /// "METHOD path?query token=.. type=.. body".
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        /// <summary>
        /// The listener thread appends here under a lock on the list itself, and the tests read it
        /// once the callback has fired.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        public readonly string Url;

        public LocalServer(Func<HttpListenerRequest, Tuple<int, string>> handler)
        {
            // Binding to port 0 makes the system choose a free port, and stopping the probe
            // releases that port so the HttpListener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            mListener.Prefixes.Add(Url);
            mListener.Start();
            new Thread(() =>
            {
                while (mListener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, and returning here ends
                    // the background thread quietly.
                    try { context = mListener.GetContext(); } catch (Exception) { return; }
                    // A GET has an empty body, so its log line ends in a bare space, as the
                    // expected strings show.
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (Log)
                    {
                        // A missing access_token header concatenates as empty text, which gives
                        // the "token=" seen on the token request.
                        Log.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " token=" + context.Request.Headers["access_token"]
                            + " type=" + context.Request.ContentType + " " + body);
                    }
                    // The handler runs only after the request is logged, so rejected requests
                    // (500, 401) still appear in the log.
                    Tuple<int, string> reply = handler(context.Request);
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                    context.Response.StatusCode = reply.Item1;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            mListener.Close();
        }
    }

    private static Tuple<int, string> Reply(int status, string body)
    {
        return Tuple.Create(status, body);
    }

    private static Dictionary<string, ITokenProvider> Tokens(string server, MonoBehaviour host)
    {
        return new Dictionary<string, ITokenProvider> { { "access_token", new Auth("app", "secret", server, host) } };
    }

    [Fact]
    public void GetSendsQueryAndTokenAndIsRetriedAfter500()
    {
        Frames.Reset();
        int gets = 0;
        // The token path always succeeds, the first resource request gets a 500, and later ones
        // get 200 with two string resources.
        using (LocalServer server = new LocalServer(request =>
            request.Url.AbsolutePath == "/oauth/token" ? Reply(200, "{\"access_token\":\"t1\"}")
            : ++gets == 1 ? Reply(500, "") : Reply(200, "{\"resources\":[\"a\",\"b\"]}")))
        {
            Host host = new GameObject("host").AddComponent<Host>();
            RestClient client = new RestClient(server.Url, Tokens(server.Url, host), host);
            List<HttpResponse> responses = new List<HttpResponse>();
            // The expected log shows that query parameters keep insertion order, that the int 2
            // becomes "2", and that & and = inside a value are encoded as %26 and %3D.
            host.StartCoroutine(client.getMethod("/v1/items", ContentType.APPLICATION_JSON, null,
                new Dictionary<string, object> { { "count", 2 }, { "name", "x" }, { "q", "a&b=c" } }, responses.Add));

            Assert.True(Frames.RunUntil(() => responses.Count > 0, 20));
            // Running on after the first response gives a second callback the chance to appear,
            // which Assert.Single would catch.
            Frames.Run(0.5f);

            Assert.Single(responses);
            Assert.Equal(200, responses[0].Status);
            // There is one token fetch and then the identical GET twice: the 500 causes one retry
            // with the same token and query, and only the retry's 200 reaches the callback.
            Assert.Equal(new[] {
                "POST /oauth/token token= type=application/x-www-form-urlencoded client_id=app&client_secret=secret&grant_type=client_credentials",
                "GET /v1/items?count=2&name=x&q=a%26b%3Dc token=t1 type=application/json ",
                "GET /v1/items?count=2&name=x&q=a%26b%3Dc token=t1 type=application/json " }, server.Log);
        }
    }

    [Fact]
    public void PostGetsANewTokenAfter401()
    {
        Frames.Reset();
        int tokens = 0;
        // Token requests return t1, t2 and so on in order, and any resource request that does not
        // carry t2 is refused with 401.
        using (LocalServer server = new LocalServer(request =>
            request.Url.AbsolutePath == "/oauth/token" ? Reply(200, "{\"access_token\":\"t" + ++tokens + "\"}")
            : request.Headers["access_token"] != "t2" ? Reply(401, "") : Reply(201, "{\"resources\":[{\"n\":1}]}")))
        {
            Host host = new GameObject("host").AddComponent<Host>();
            FENRERENRestClient client = new FENRERENRestClient("app", "1.0", server.Url, Tokens(server.Url, host), host);
            ResponseData reply = null;
            // GetUrl builds /v1/app/{appId}/version/{version}/profiles from the constructor's
            // "app" and "1.0", as the log assertions show.
            host.StartCoroutine(client.postMethod(client.GetUrl(UrlVersion.V1, "profiles"), ContentType.APPLICATION_JSON, null,
                new Dictionary<string, object> { { "custom", new Dictionary<string, object> { { "k", "v" } } } }, data => reply = data));

            Assert.True(Frames.RunUntil(() => reply != null, 20));

            Assert.Null(reply.Error);
            // MiniJSON reads whole numbers as long, so 1L is compared, not 1.
            Assert.Equal(1L, reply.resources[0]["n"]);
            // The four requests are: token t1, the POST refused with 401, a fresh token, and the
            // POST again with t2, which gets 201.
            Assert.Equal(4, server.Log.Count);
            Assert.StartsWith("POST /v1/app/app/version/1.0/profiles token=t1 type=application/json ", server.Log[1]);
            Assert.StartsWith("POST /oauth/token", server.Log[2]);
            Assert.StartsWith("POST /v1/app/app/version/1.0/profiles token=t2 ", server.Log[3]);
            // The prefix of a log line has no brace, so the body JSON starts at the first '{'.
            Dictionary<string, object> body = (Dictionary<string, object>)Json.Deserialize(server.Log[3].Substring(server.Log[3].IndexOf('{')));
            // The client adds lastUpdatedBy "sdk" to the posted body and keeps the caller's custom
            // map.
            Assert.Equal("sdk", body["lastUpdatedBy"]);
            Assert.Equal("v", ((Dictionary<string, object>)body["custom"])["k"]);
        }
    }

    private static ResponseData Parse(int status, string text, string exception = null)
    {
        // Message "Reason" is the text that the error falls back to when the body carries no
        // messages.
        return new ResponseData(new HttpResponse { Status = status, Text = text, Exception = exception, Message = "Reason" });
    }

    [Fact]
    public void ResponseDataErrorRules()
    {
        // A 404 with a JSON body is not treated as an error: its resources and nextPage are read,
        // and its errorMessages are not turned into an Error.
        ResponseData notFound = Parse(404, "{\"errorMessages\":[\"gone\"],\"resources\":[{\"a\":1}],\"nextPage\":\"/x?last=5\"}");
        Assert.Null(notFound.Error);
        Assert.Equal(1L, notFound.resources[0]["a"]);
        Assert.Equal("/x?last=5", notFound.nextPage);

        // A 200 whose body has errorMessages becomes an error with OTHER_ERROR_CODE, and the
        // messages are kept.
        ResponseData okWithMessages = Parse(200, "{\"errorMessages\":[\"Insufficient funds\"]}");
        Assert.Equal(FENRERENError.Code.OTHER_ERROR_CODE, okWithMessages.Error.ErrorCode);
        Assert.Equal(new List<string> { "Insufficient funds" }, okWithMessages.Error.Messages);

        // The "NotReachable" exception and a 500 each map to a shared error instance, and the 500
        // does so whatever its body holds.
        Assert.Same(FENRERENError.NETWORK_NOT_REACHABLE_ERROR, Parse(500, null, "NotReachable").Error);
        Assert.Same(FENRERENError.INTERNAL_SERVER_ERROR, Parse(500, "{\"resources\":[]}").Error);
        Assert.Equal(new List<string> { "Reason" }, Parse(403, "").Error.Messages);
        // With status 0 the exception text is kept as RequestException.
        Assert.Equal("lost", Parse(0, null, "lost").Error.RequestException);

        ResponseData strings = Parse(200, "{\"resources\":[\"x\",\"y\"]}");
        Assert.Null(strings.Error);
        // Resources that are all strings go to resourceStrings and leave resources empty; mixing a
        // string with an object is an error.
        Assert.True(strings.IsResourcesEmpty());
        Assert.Equal(new List<string> { "x", "y" }, strings.resourceStrings);
        Assert.NotNull(Parse(200, "{\"resources\":[\"x\",{}]}").Error);
    }
}
