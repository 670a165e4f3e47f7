// Stand-in for the UniWebView plug-in (UniWebView, UniWebViewMessage). No web view can be shown here:
// Load fetches the page over HTTP (WWW) and keeps its text. The page talks to the game through
// "uniwebview://path?key=value" links; tapping the view (OnClick, as NGUI sends it) follows the page's
// first such link and raises OnReceivedMessage with it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class UniWebViewMessage
{
	public string rawMessage { get; private set; }
	public string path { get; private set; }
	public Dictionary<string, string> args { get; private set; }

	public UniWebViewMessage(string rawMessage)
	{
		this.rawMessage = rawMessage;
		args = new Dictionary<string, string>();
		string rest = rawMessage;
		int colon = rest.IndexOf("://", StringComparison.Ordinal);
		if (colon >= 0) rest = rest.Substring(colon + 3);
		int q = rest.IndexOf('?');
		path = Uri.UnescapeDataString(q < 0 ? rest : rest.Substring(0, q));
		if (q < 0) return;
		foreach (string pair in rest.Substring(q + 1).Split('&')) {
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
			args[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
		}
	}
}

public class UniWebView : MonoBehaviour
{
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);

	public event ReceivedMessageDelegate OnReceivedMessage;

	public string url;

	string content;

	public void Load()
	{
		StartCoroutine(Fetch(url));
	}

	IEnumerator Fetch(string pageUrl)
	{
		WWW www = new WWW(pageUrl);
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogWarning("UniWebView (stand-in): could not load " + pageUrl + ": " + www.error);
			yield break;
		}
		content = www.text;
	}

	void OnClick()
	{
		if (content == null) return;
		Match link = Regex.Match(content, "uniwebview://[^\"'<>\\s]+");
		if (link.Success && OnReceivedMessage != null) {
			OnReceivedMessage(this, new UniWebViewMessage(System.Net.WebUtility.HtmlDecode(link.Value)));
		}
	}
}
