// Stand-in for the Mixpanel Unity plug-in (behind the game's MixpanelService): analytics can't be had
// here, so events are logged with the super properties they would carry, and nothing is sent.
using System.Collections.Generic;
using UnityEngine;

public static class Mixpanel
{
	static readonly Dictionary<string, object> superProperties = new Dictionary<string, object>();
	static string token;

	public static void Init(string projectToken)
	{
		token = projectToken;
		Debug.Log("Mixpanel (stand-in): init " + projectToken);
	}

	public static void Register(Dictionary<string, object> properties)
	{
		if (properties != null) foreach (KeyValuePair<string, object> kv in properties) superProperties[kv.Key] = kv.Value;
	}

	public static void Track(string eventName, Dictionary<string, object> properties)
	{
		List<string> parts = new List<string>();
		foreach (KeyValuePair<string, object> kv in superProperties) {
			if (properties == null || !properties.ContainsKey(kv.Key)) parts.Add(kv.Key + "=" + kv.Value);
		}
		if (properties != null) foreach (KeyValuePair<string, object> kv in properties) parts.Add(kv.Key + "=" + kv.Value);
		Debug.Log("Mixpanel (stand-in): " + (token == null ? "(no init) " : string.Empty) + eventName + " {" + string.Join(", ", parts.ToArray()) + "}");
	}
}
