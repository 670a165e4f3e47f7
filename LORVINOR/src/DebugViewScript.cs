/*
 * A debug popup that shows the build number, platform and content versions, environment label and
 * current profile id. Instance builds the view lazily from the PDebugPrefab resource on first
 * access. ShowPauseView only stores a callback object and method. The quit button destroys the
 * view at once, while CloseAnimation destroys it after the close clip ends.
 */
using UnityEngine;
using System.Collections;

using FENREREN.Core;
using LORVINOR.Base;

public class DebugViewScript : MonoBehaviour {
	private static DebugViewScript _instance;
	private GameObject callbackObj; // The object to receive the action when the user makes a selection
	private string callbackMethod; // The method to call when the user makes a selection
	private bool callbackParam; // The parameter to return when calling callbackMethod. Depends on whether 'okay', 'yes' or 'no' was selected.

	public GameObject popupContainer;

    public UILabel buildLabel;
    public UILabel platformLabel;
    public UILabel contentLabel;
    public UILabel environmentLabel;
    public UILabel userIdLabel;

    public static DebugViewScript Instance
	{
		get
		{
			if(_instance==null)
			{
				// A new copy is made whenever _instance is null, including after the last view was
				// destroyed, because Unity objects compare equal to null once destroyed.
				GameObject prefab = (GameObject)Instantiate(Resources.Load("PDebugPrefab") as GameObject);
				prefab.name = "__DebugPrefab";
				_instance = prefab.GetComponent<DebugViewScript>();
			}
			return _instance;
		}
    }

    void Start()
    {
        buildLabel.text = AppConfig.Instance.BuildNumber;
        platformLabel.text = Singleton<AppController>.Instance.PLATFORM_VERSION;
        contentLabel.text = Singleton<AppController>.Instance.CDN_VERSION;
        environmentLabel.text = AppConfig.EnvLabel;
        // Shows the id of the current profile of the user held by UserCore.
        userIdLabel.text = Singleton<UserCore>.Instance.mUser.Profiles.Current.Id;
    }

    void QuitButtonPressed()
    {
        callbackParam = false;
        CloseView();
    }

	private void OpenAnimation () {
		StartCoroutine (_PlayAnimation ("AlertViewOpenAnimation"));
	}
	public void CloseAnimation () {
		StartCoroutine (_PlayAnimation ("AlertViewCloseAnimation", new Callback(
			delegate() {
				DestroyView();
			}
		)));
	}

	/// <summary>
	/// Plays the clip once on this object's Animation and checks at each frame end until it stops,
	/// then runs the callback. This lets CloseAnimation destroy the view only after the close clip
	/// has finished.
	/// </summary>
	private IEnumerator _PlayAnimation (string _name, Callback callback = null) {
		animation.wrapMode = WrapMode.Once;
		animation.Play (_name);
		while (animation.IsPlaying (_name)) {
			yield return new WaitForEndOfFrame ();
		}
		if (callback != null)
			callback ();
	}

	private void DestroyView()
	{
		Destroy(gameObject);
	}

	public static void ShowPauseView(GameObject _callbackObj, string _callbackMethod)
	{
		Instance._ShowPausedView(_callbackObj, _callbackMethod);
	}

	private void _ShowPausedView(GameObject _callbackObj, string _callbackMethod)
	{
		callbackObj = _callbackObj;
		callbackMethod = _callbackMethod;
	}

	private void CloseView()
	{
		DestroyView ();
	}
}
