/*
 * Turns the Android back key, which Unity reports as Escape, into navigation. Each accepted press
 * first closes the newest popup registered through SetPopupObject. With no popup open, it asks to
 * quit on the world map, clicks the map's close button elsewhere on the map, or loads MainScene
 * when no MapCamera-tagged object exists. A press counts only while backButtonEnabled is set and
 * no SlingGameManager instance exists. isBackButtonPressed then blocks further presses until
 * ReleaseBackButton runs one second later. The object survives scene loads and deactivates itself
 * on other platforms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LORVINOR.Base;
using LORVINOR.Services;

public class AndroidBackButton : Singleton<AndroidBackButton> {
	public string mainSceneName;
	public GameObject popupObject;
	/// <summary>
	/// Popups stack in registration order, so back closes the most recent one first; PopObject
	/// removes the top entry without destroying it.
	/// </summary>
	public Stack<GameObject> popupObjects = new Stack<GameObject>();
    public bool backButtonEnabled = true;
	private bool isBackButtonPressed = false;

	void Awake()
	{
        if (GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject, "AndroidBackButton"))
        {
            return;
        }
		DontDestroyOnLoad(gameObject);
	}

	void Start () {
		if(Application.platform != RuntimePlatform.Android)
        {
			gameObject.SetActive(false);
		}
	}

	void Update () 
    {
        // GetKey stays true on every frame the key is held, so the flag and its delayed release
        // limit handling to one action per second.
        if (Input.GetKey(KeyCode.Escape) && !isBackButtonPressed && SlingGameManager.instance == null && backButtonEnabled)
        {
            isBackButtonPressed = true;

			// assure key pressing for one time
            Invoke("ReleaseBackButton", 1f);

            GameObject mapCamera = GameObject.FindWithTag("MapCamera");
            if (mapCamera != null)
            {
                if (mapCamera.GetComponent<MainMenuMapCameraController>().isShowingWorldMap)
                {
					if(popupObjects.Count > 0)
					{
						ClosePopUp();
					}
					else
					{
                        // The alert sends its answer back to OnQuitConfirm on this object.
                        AlertService.Instance.ShowConfirmAlertBox("Quit", "Cancel", "Quit", "Are you sure?", gameObject, "OnQuitConfirm", AlertSizeType.MID);
					}
                }
                else
                {
					if(popupObjects.Count > 0)
					{
						ClosePopUp();
					}
					else{
						mapCamera.GetComponent<MainMenuMapCameraController>().closeButton.GetComponent<ButtonAnimationAndFunctionCallHandler>().OnClick();
					}
                }
            }
            else             
            {
                if (popupObjects.Count > 0)
                {
                    ClosePopUp();
                }
                else
                {
                    SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
                }
            }
		}
	}

	private void OnQuitConfirm(bool confirm)
    {
        if (confirm)
        {
            Application.Quit();
        }
	}

	public void SetPopupObject(GameObject obj)
	{
		popupObjects.Push(obj);
	}

	private void ClosePopUp()
	{
		// Only the top popup is handled: if it has an Animation it is destroyed after the close
		// clip ends, otherwise at once.
		if(popupObjects!=null && popupObjects.Peek()!=null && popupObjects.Peek().animation!=null)
		{
			StartCoroutine(TriggerAnimation(popupObjects.Peek(), "AlertViewCloseAnimation", new Callback(
				delegate() {
                    DestroyPopUp();
				}
			)));
		}
		else
		{
			DestroyPopUp();
		}
    }

    private void DestroyPopUp()
    {
        if (popupObjects.Count > 0)
        {
            Destroy(popupObjects.Pop());
            popupObject = null;
        }
	}

	public void PopObject()
	{
		if(popupObjects.Count>0){
			popupObjects.Pop();
			popupObject = null;
		}
	}

	private IEnumerator TriggerAnimation(GameObject gameObj, string animationName, Callback callback = null) {
		gameObj.animation.wrapMode = WrapMode.Once;
		gameObj.animation.Play (animationName);
		while (gameObj.animation.IsPlaying (animationName)) {
			yield return new WaitForEndOfFrame ();
		}
		if (callback != null)
			callback ();
	}

	private void ReleaseBackButton()
	{
		isBackButtonPressed = false;
	}

    void OnDestroy()
    {
        // Drops a release still pending from the last press.
        CancelInvoke("ReleaseBackButton");
    }
}
