/*
 * Adds and sets up a HockeyAppAndroid component in Awake, with autoUpload and exceptionLogging on,
 * updateManager off, and package id and build number taken from AppConfig.
 */
using System;
using LORVINOR.Base;

public class HockeyAppManager : UnityEngine.MonoBehaviour
{
	public static string HockeyAppId
	{
		get { return "YOUR_HOCKEYAPP_APP_ID"; }
	}

	public static string HockeyAppSecret
	{
		get { return string.Empty;}
	}

	public static string HockeyAppServerURL
	{
		get { return string.Empty; }
	}

	void Awake()
	{
		AddCustomComponent<HockeyAppAndroid>(t => 
		{
			t.appID = HockeyAppId;
			t.packageID = AppConfig.Instance.BundleId;
			t.serverURL = HockeyAppServerURL;
			t.autoUpload = true;
			t.exceptionLogging = true;
			t.updateManager = false;
			t.buildNumber = AppConfig.Instance.BuildNumber;
		});
	}

    /// <summary>
    /// Adding T while the object is inactive defers the component's Awake until reactivation.
    /// Running the callback in between means that Awake sees the configured fields rather than
    /// their defaults.
    /// </summary>
    public T AddCustomComponent<T>(Action<T> callback) where T : UnityEngine.Component
    {
		// turn-off and turn-on to initialize component
		gameObject.SetActive(false);
		T ret = gameObject.AddComponent<T>();
		if (callback != null) callback(ret);
		gameObject.SetActive(true);
		return ret;
    }
}
