// Stand-in for the Facebook SDK for Unity (FB, FB.AppEvents, FBResult, FBSettings). Facebook sign-in can't
// be had here: Login signs in the user named in FBSettings.StandInUser (env FB_STANDIN_USER, "id:First Last"),
// whose friends are FBSettings.StandInFriends (env FB_STANDIN_FRIENDS, "id:Name,id:Name"). With no user set,
// login is cancelled and nobody is logged in. The app id is FBSettings.AppId (env FB_APP_ID, else "standin").
// Graph calls answer "me" and "me/friends" from those settings; app events and requests are logged.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Facebook
{
	public enum HttpMethod { GET, POST, DELETE }
}

public delegate void FacebookDelegate(FBResult result);
public delegate void InitDelegate();

public class FBResult
{
	public FBResult(string text, string error = null) { Text = text; Error = error; }
	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FBSettings
{
	public static string AppId = Environment.GetEnvironmentVariable("FB_APP_ID") ?? "standin";
	public static string StandInUser = Environment.GetEnvironmentVariable("FB_STANDIN_USER");
	public static string StandInFriends = Environment.GetEnvironmentVariable("FB_STANDIN_FRIENDS");

	public static bool IsValidAppId { get { return !string.IsNullOrEmpty(AppId); } }
}

public static class FB
{
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get; private set; }
	public static string UserId { get; private set; }
	public static string AccessToken { get; private set; }

	public static void Init(InitDelegate onInitComplete)
	{
		IsInitialized = true;
		if (onInitComplete != null) PluginLoop.Post(() => onInitComplete());
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		string[] user = Split(FBSettings.StandInUser);
		if (!IsInitialized || user == null) {
			Answer(callback, "{\"is_logged_in\":false,\"cancelled\":true}", null);
			return;
		}
		IsLoggedIn = true;
		UserId = user[0];
		AccessToken = "standin-" + Guid.NewGuid().ToString("N");
		Answer(callback, "{\"is_logged_in\":true,\"user_id\":\"" + Esc(UserId) + "\",\"access_token\":\"" + AccessToken + "\"}", null);
	}

	/// <summary>Graph API: "me" and "me/friends" of the stand-in user.</summary>
	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
	{
		string path = (query ?? string.Empty).Split('?')[0].Trim('/');
		string[] user = Split(FBSettings.StandInUser);
		if (!IsLoggedIn || user == null) { Answer(callback, null, "not logged in"); return; }
		if (path == "me" || path == UserId) {
			string name = user[1];
			int space = name.IndexOf(' ');
			string first = space < 0 ? name : name.Substring(0, space);
			string last = space < 0 ? string.Empty : name.Substring(space + 1);
			Answer(callback, "{\"id\":\"" + Esc(user[0]) + "\",\"name\":\"" + Esc(name) + "\",\"first_name\":\"" + Esc(first) + "\",\"last_name\":\"" + Esc(last) + "\",\"third_party_id\":\"" + Esc(user[0]) + "\"}", null);
		} else if (path == "me/friends") {
			StringBuilder sb = new StringBuilder("{\"data\":[");
			bool first = true;
			foreach (string entry in (FBSettings.StandInFriends ?? string.Empty).Split(',')) {
				string[] friend = Split(entry);
				if (friend == null) continue;
				if (!first) sb.Append(',');
				first = false;
				sb.Append("{\"id\":\"").Append(Esc(friend[0])).Append("\",\"name\":\"").Append(Esc(friend[1])).Append("\"}");
			}
			Answer(callback, sb.Append("]}").ToString(), null);
		} else {
			Answer(callback, null, "unsupported graph path (stand-in): " + path);
		}
	}

	/// <summary>Nobody is there to pick recipients, so the request dialog closes without sending.</summary>
	public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		Debug.Log("FB (stand-in): app request '" + title + "': " + message);
		Answer(callback, "{\"cancelled\":true}", null);
	}

	public static class AppEvents
	{
		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			List<string> parts = new List<string>();
			if (parameters != null) foreach (KeyValuePair<string, object> kv in parameters) parts.Add(kv.Key + "=" + kv.Value);
			Debug.Log("FB (stand-in): app event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : string.Empty) + " {" + string.Join(", ", parts.ToArray()) + "}");
		}
	}

	static void Answer(FacebookDelegate callback, string text, string error)
	{
		if (callback != null) PluginLoop.Post(() => callback(new FBResult(text, error)));
	}

	// "id:Name" → { id, Name }; null when not set.
	static string[] Split(string setting)
	{
		if (string.IsNullOrEmpty(setting)) return null;
		int colon = setting.IndexOf(':');
		if (colon <= 0) return null;
		return new[] { setting.Substring(0, colon).Trim(), setting.Substring(colon + 1).Trim() };
	}

	static string Esc(string s)
	{
		return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
	}
}
