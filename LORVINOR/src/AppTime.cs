/*
 * Estimates how far the device clock is from a web server's clock by reading the Date header of an
 * HTTP response, and tries a second host once if the first gives no such header. SyncTime runs the
 * request as a coroutine on the given MonoBehaviour. Until a response arrives, GetDateTime returns
 * device UTC and GetGameTime returns 0; after that, both apply the stored offset.
 */
using UnityEngine;
using System.Collections;
using System;

public class AppTime
{
    private bool ready;
    private DateTime serverDateTime;
    private MonoBehaviour gameObject;

    private float timeOffset;
    /// <summary>
    /// This flag is never reset, so the second host is tried at most once per instance, even across
    /// later SyncTime calls.
    /// </summary>
    private bool usedSecondary = false;

    public AppTime(MonoBehaviour gameObject)
    {
        ready = false;
        this.gameObject = gameObject;
    }

    string TIME_SERVER_URL = "http://www.google.com";
    string TIME_SERVER_URL2 = "http://www.bing.com";

    public void SyncTime()
    {
        gameObject.StartCoroutine(GetServerTime(TIME_SERVER_URL));
    }

    IEnumerator GetServerTime(string url)
    {
        WWW www = new WWW(url);

        yield return www;

        if (www.responseHeaders.ContainsKey("DATE"))
        {
            serverDateTime = DateTime.Parse(www.responseHeaders["DATE"]).ToUniversalTime();
            TimeSpan ts = DateTime.UtcNow - serverDateTime;
            // The offset is device time minus server time, in milliseconds. For example, a device
            // at 12:00:05 and a server at 12:00:00 give 5000, which GetDateTime then subtracts.
            timeOffset = (float)ts.TotalMilliseconds;
            ready = true;
            GetGameTime();
        }
        else if (!usedSecondary)
        {
            usedSecondary = true;
            gameObject.StartCoroutine(GetServerTime(TIME_SERVER_URL2));
        }
        else
        {
            Debug.LogError("Error: Cannot get server time!");
        }
    }

    public DateTime GetDateTime()
    {
        if (ready)
            return DateTime.UtcNow.AddMilliseconds(-timeOffset);
        else
            return DateTime.UtcNow;
    }

    public long GetGameTime()
    {
        if (ready)
        {
            Debug.Log("server time: " + serverDateTime.ToLongTimeString());
            Debug.Log("device time: " + DateTime.UtcNow.ToLongTimeString());
            Debug.Log("app time: " + GetDateTime().ToLongTimeString());
            Debug.Log("time offset: " + timeOffset);

            // The result is in ticks of the corrected UTC time, not milliseconds.
            return GetDateTime().Ticks;
        }
        else
            return 0;
    }
}
