// Stand-in for the Flurry Analytics Unity plug-in's agent (reached through the game's FlurryService.flurryAgent):
// analytics can't be had here, so sessions and events are logged and nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public class FlurryAgent
{
	bool logEnabled;
	string session;

	public void SetContinueSessionMillis(long millis) { Log("continue session after " + millis + " ms"); }
	public void SetAge(int age) { Log("age " + age); }
	public void SetUserId(string userId) { Log("user " + userId); }
	public void SetLogEnabled(bool enabled) { logEnabled = enabled; }

	public void OnStartSession(string apiKey, bool enableErrorReporting, bool enableLocation)
	{
		session = apiKey;
		Log("session start " + apiKey);
	}

	public void LogEvent(string eventName, bool timed)
	{
		Log("event " + eventName + (timed ? " (timed)" : string.Empty));
	}

	public void LogEventWithParameters(string eventName, Dictionary<string, string> parameters, bool timed)
	{
		List<string> parts = new List<string>();
		if (parameters != null) foreach (KeyValuePair<string, string> kv in parameters) parts.Add(kv.Key + "=" + kv.Value);
		Log("event " + eventName + " {" + string.Join(", ", parts.ToArray()) + "}" + (timed ? " (timed)" : string.Empty));
	}

	public void onEndSession()
	{
		Log("session end " + session);
		session = null;
	}

	void Log(string message)
	{
		Debug.Log("Flurry (stand-in): " + message + (logEnabled ? " [log on]" : string.Empty));
	}
}
