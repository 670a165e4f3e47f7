// Stand-in for the HockeyApp SDK for Unity (Android): crash reporting and updates can't be had here,
// so the component logs the settings it is given and reports nothing.
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public string appID;
	public string packageID;
	public string serverURL;
	public bool autoUpload;
	public bool exceptionLogging;
	public bool updateManager;
	public string buildNumber;

	void OnEnable()
	{
		Debug.Log("HockeyApp (stand-in): app " + appID + " package " + packageID + " build " + buildNumber + " server '" + serverURL + "' autoUpload " + autoUpload + " exceptions " + exceptionLogging + " updates " + updateManager);
	}
}
