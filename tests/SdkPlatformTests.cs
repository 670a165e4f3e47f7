/*
 * One test runs the SDK's start-up and anonymous sign-in end to end against LocalServer. Settings
 * go in a temporary JSON file named by an environment variable. Platform.Init reports through its
 * callback, and CreateAnonymous then makes the client, identity and profile calls in that order,
 * each one sending the id returned by the call before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FENREREN;
using FENREREN.Core;
using FENREREN.Core.Users;
using FENREREN.Lib.MiniJSON;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// The game's start through Platform.Init, then an anonymous player made through the identity and
/// profile calls, against a local server that the settings file points at.
/// </summary>
public class SdkPlatformTests
{
    /// <summary>
    /// Wraps one JSON object as the only item in the resources array of a 200 reply.
    /// </summary>
    private static Tuple<int, string> Resource(string json)
    {
        return Tuple.Create(200, "{\"resources\":[" + json + "]}");
    }

    [Fact]
    public void InitStartsThePlatformAndCreatesAnAnonymousUser()
    {
        Frames.Reset();
        // A new process has a new tracker: without this the identity goes out with an earlier test's client id.
        typeof(FENREREN.Core.Users.Tracking.UserTrackingManager).GetField("sInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        using (SdkNetworkTests.LocalServer server = new SdkNetworkTests.LocalServer(request =>
        {
            string path = request.Url.AbsolutePath;
            // Paths are matched by suffix, and any path that is neither the token, clients nor
            // identities path gets the profile reply, which is how the profiles call is answered.
            return path == "/oauth/token" ? Tuple.Create(200, "{\"access_token\":\"tok\"}")
                : path.EndsWith("/clients") ? Resource("{\"_id\":{\"$oid\":\"client-1\"},\"deviceIds\":{}}")
                : path.EndsWith("/identities") ? Resource("{\"_id\":{\"$oid\":\"identity-1\"},\"appIds\":[\"game\"]}")
                : Resource("{\"_id\":{\"$oid\":\"profile-1\"},\"appId\":\"game\",\"userId\":\"user-1\",\"custom\":{\"level\":3}}");
        }))
        {
            string settings = Path.GetTempFileName();
            File.WriteAllText(settings, Json.Serialize(new Dictionary<string, object> {
                { "appId", "game" }, { "appSecret", "s" }, { "appVersion", "2" }, { "platformServer", server.Url } }));
            // Init has to read the variable before it returns, because the finally block clears it
            // right after so no later test sees it, even if Init throws.
            Environment.SetEnvironmentVariable("FENREREN_SETTINGS", settings);
            List<FENRERENError> init = new List<FENRERENError>();
            try
            {
                Platform.Init(init.Add);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FENREREN_SETTINGS", null);
            }
            Assert.True(Frames.RunUntil(() => init.Count > 0, 10));
            // A null error in Init's callback means the start-up succeeded.
            Assert.Null(init[0]);

            User user = null;
            User.CreateAnonymous(null, (created, error) => user = created);
            Assert.True(Frames.RunUntil(() => user != null, 10));
            // Extra frames give any late calls the chance to run, so the Single(init) and the
            // four-entry log check also catch duplicate callbacks or requests.
            Frames.Run(0.2f);

            Assert.Same(user, User.Current);
            Assert.Equal("user-1", user.UserId);
            Assert.Equal(3L, User.CurrentProfile.GetCustom("level"));
            Assert.Single(init);
            // Each line is cut before " type=" so that only the method, path and token are
            // compared.
            List<string> calls = server.Log.ConvertAll(line => line.Substring(0, line.IndexOf(" type=")));
            Assert.Equal(new[] {
                "POST /oauth/token token=",
                "POST /v1/app/game/version/2/clients token=tok",
                "POST /v1/app/game/version/2/identities token=tok",
                "POST /v1/app/game/version/2/profiles token=tok" }, calls);
            // Log[2] is the identities request, which carries the client id from the clients
            // reply; Log[3] is the profile request, which carries the identity id.
            Assert.Contains("\"clientId\":\"client-1\"", server.Log[2]);
            Assert.Contains("\"identityId\":\"identity-1\"", server.Log[3]);
        }
    }
}
