// Stand-in for the Adjust Unity SDK (namespace com.adjust.sdk): attribution and event tracking is a
// service that can't be had here, so every call is logged and nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public static class AdjustUtil
	{
		public enum AdjustEnvironment { Sandbox, Production }
		public enum LogLevel { Verbose = 1, Debug, Info, Warn, Error, Assert }
	}

	/// <summary>What the SDK reports back for each tracked activity.</summary>
	public class ResponseData
	{
		public bool success;
		public bool willRetry;
		public string activityKindString;
		public string trackerName;
		public string trackerToken;
		public string network;
		public string campaign;
		public string adgroup;
		public string creative;
		public string error;
	}

	public static class Adjust
	{
		static bool enabled = true;

		public static void appDidLaunch(string appToken, AdjustUtil.AdjustEnvironment environment, AdjustUtil.LogLevel logLevel, bool eventBuffering)
		{
			Debug.Log("Adjust (stand-in): launch " + appToken + " " + environment + " log " + logLevel + " buffering " + eventBuffering);
		}

		public static bool isEnabled() { return enabled; }

		public static void setEnabled(bool enable)
		{
			enabled = enable;
			Debug.Log("Adjust (stand-in): enabled " + enable);
		}

		public static void trackEvent(string eventToken, Dictionary<string, string> parameters = null)
		{
			if (!enabled) return;
			Debug.Log("Adjust (stand-in): event " + eventToken + Describe(parameters));
		}

		public static void trackRevenue(double cents, string eventToken = null, Dictionary<string, string> parameters = null)
		{
			if (!enabled) return;
			Debug.Log("Adjust (stand-in): revenue " + cents + " " + eventToken + Describe(parameters));
		}

		/// <summary>The delegate would hear the server's answer to each activity; nothing is sent, so it is never called.</summary>
		public static void setResponseDelegate(Action<ResponseData> responseDelegate, string sceneName = null)
		{
			Debug.Log("Adjust (stand-in): response delegate set" + (sceneName == null ? string.Empty : " on " + sceneName));
		}

		static string Describe(Dictionary<string, string> parameters)
		{
			if (parameters == null) return string.Empty;
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, string> kv in parameters) parts.Add(kv.Key + "=" + kv.Value);
			return " {" + string.Join(", ", parts.ToArray()) + "}";
		}
	}
}
