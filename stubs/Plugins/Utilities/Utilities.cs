// Stand-in for the small Unity utility library the game's BaaS client imports (namespace Utilities):
// cookies kept in PlayerPrefs, coroutines run on a throw-away object, a dictionary lookup with a default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;

namespace Utilities
{
	/// <summary>
	/// One cookie jar for the HTTP client, saved in PlayerPrefs under the key it was last loaded from.
	/// The HTTP client reads GetCookieHeader(uri) and hands each Set-Cookie header to SetCookies(uri, header),
	/// from any thread.
	/// </summary>
	public static class Cookies
	{
		public static readonly CookieContainer Jar = new CookieContainer();
		static readonly HashSet<string> uris = new HashSet<string>();
		static string prefsKey;

		/// <summary>Reads the saved "uri TAB cookie" lines into the jar.</summary>
		public static void LoadCookiesFromPrefs(string key)
		{
			lock (uris) {
				prefsKey = key;
				foreach (string line in PlayerPrefs.GetString(key, string.Empty).Split('\n')) {
					int tab = line.IndexOf('\t');
					if (tab > 0) Add(line.Substring(0, tab), line.Substring(tab + 1));
				}
			}
		}

		public static void SetCookies(string uri, string setCookieHeader)
		{
			lock (uris) {
				Add(uri, setCookieHeader);
				if (prefsKey != null) Save(prefsKey);
			}
		}

		public static string GetCookieHeader(string uri)
		{
			return Jar.GetCookieHeader(new Uri(uri));
		}

		/// <summary>Drops the cookies sent to uri from the jar and from the saved copy.</summary>
		public static void UnloadAndDeleteCookiesForUri(string key, string uri)
		{
			lock (uris) {
				foreach (Cookie c in Jar.GetCookies(new Uri(uri))) c.Expired = true;
				Save(key);
			}
		}

		static void Add(string uri, string header)
		{
			try {
				Jar.SetCookies(new Uri(uri), header);
				uris.Add(uri);
			} catch (Exception e) {
				Debug.LogWarning("Cookies: " + e.Message);
			}
		}

		static void Save(string key)
		{
			StringBuilder sb = new StringBuilder();
			HashSet<string> saved = new HashSet<string>();
			foreach (string uri in uris) {
				foreach (Cookie c in Jar.GetCookies(new Uri(uri))) {
					if (!c.Expired && saved.Add(c.Domain + c.Path + ";" + c.Name)) sb.Append(uri).Append('\t').Append(c.Name).Append('=').Append(c.Value).Append("; path=").Append(c.Path).Append('\n');
				}
			}
			PlayerPrefs.SetString(key, sb.ToString());
			PlayerPrefs.Save();
		}
	}

	/// <summary>Runs a coroutine on its own object named after it, which goes away when the routine ends.</summary>
	public class Coroutiner : MonoBehaviour
	{
		public static Coroutine StartCoroutine(string name, IEnumerator routine, Action onComplete)
		{
			GameObject go = new GameObject(name);
			DontDestroyOnLoad(go);
			Coroutiner runner = go.AddComponent<Coroutiner>();
			return runner.StartCoroutine(runner.Run(routine, onComplete));
		}

		IEnumerator Run(IEnumerator routine, Action onComplete)
		{
			yield return StartCoroutine(routine);
			if (onComplete != null) onComplete();
			Destroy(gameObject);
		}
	}

	public static class DictionaryExtensions
	{
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : defaultValue;
		}
	}
}
