/*
 * A pause popup that Instance creates lazily from the PausedPrefab resource. ShowPauseView stores
 * the object and method to notify. Resume sends false. Quit first shows a localized confirm alert
 * answered through OnQuitReturn, and on confirmation sends true. Each answer goes out through
 * SendMessage before the view is destroyed, and cancelling the alert leaves the view open. On
 * destruction the view re-enables the "2DCamera" UI camera through UIPositionHelpUtil.
 */
using UnityEngine;
using System.Collections;

using LORVINOR.Base;
using LORVINOR.Services;

public class PausedViewScript : MonoBehaviour {
	private static PausedViewScript _instance;
	
	private GameObject callbackObj; // The object to receive the action when the user makes a selection
	private string callbackMethod; // The method to call when the user makes a selection
	private bool callbackParam; // The parameter to return when calling callbackMethod. Depends on whether 'okay', 'yes' or 'no' was selected.

	public GameObject popupContainer;

	public static PausedViewScript Instance
	{
		get
		{
			if(_instance==null)
			{
				// A destroyed instance compares equal to null, so the first access after closing
				// builds a fresh view.
				GameObject prefab = (GameObject)Instantiate(Resources.Load("PausedPrefab") as GameObject);
				prefab.name = "__PausedPrefab";
				_instance = prefab.GetComponent<PausedViewScript>();
			}
			return _instance;
		}
	}
	
	void ResumeButtonPressed()
	{
		callbackParam = false;
		CloseView();
	}
	
	void QuitButtonPressed()
	{
        AlertService.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_QUIT_BUTTON"), Language.Get("LOC_ALERT_CANCEL_BUTTON"), Language.Get("LOC_ALERT_QUIT_BUTTON"), Language.Get("LOC_ALERT_PVP_QUIT_DETAIL"), gameObject, "OnQuitReturn", AlertSizeType.MID);
	}
	
	void OnQuitReturn(bool quit)
	{
		if(quit)
		{
			callbackParam = true;
			CloseView();
		}
		else
		{
			callbackParam = false;
		}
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
	/// Plays once and waits frame by frame until the clip ends, so CloseAnimation destroys the view
	/// only after the close clip has finished.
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
		// Requires ShowPauseView to have run first, because callbackObj is otherwise null; a
		// target without the method is ignored.
		callbackObj.SendMessage(callbackMethod, callbackParam, SendMessageOptions.DontRequireReceiver);
		DestroyView ();
	}
    
    void OnDestroy()
    {
        popupContainer = null;

        UIPositionHelpUtil.EnableUICamera("2DCamera", true, true);
    }
}
