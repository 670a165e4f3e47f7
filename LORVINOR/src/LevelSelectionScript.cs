/*
 * Handles taps on a level marker in the map menu. It loads the marker's next-map prefab from an
 * asset bundle, tells a drag apart from a tap, and on release passes the target position, load
 * type, level numbers and prefab to the camera controller. MAIN_LEVEL markers wait for the
 * StartLoadingWayPoint message before loading the bundle, while SUB_LEVEL markers load it at
 * Start. OnMouseDown arms a press and records where the touch began; the MouseIsDragging message,
 * subscribed while the marker is enabled, flags a drag; and OnMouseUp acts only when a press was
 * armed and no drag happened. AutoLoadGamePreview and LoadMainMapFromTutorial fake a press so that
 * code can run the same release path.
 */
using UnityEngine;
using System;
using LORVINOR.Services;
using LORVINOR.Base;

public class LevelSelectionScript : MonoBehaviour {
	
	#region vars
	
	/// <summary>
	/// Found by the MapCamera tag in Start. While its isCameraMovingToTarget is true, new presses
	/// are ignored, and ObjectSelected receives each selection.
	/// </summary>
	public MainMenuMapCameraController aMainMenuMapCameraController;
	public bool isGoingMainLevelMap;
	public MENULOADTYPE menuLoadType;
	/// <summary>
	/// Filled by the bundle callbacks and null until a load succeeds. OnMouseUp passes whatever it
	/// holds at the moment of release.
	/// </summary>
	public GameObject NextMapPrefab;
	/// <summary>
	/// Guards against a second selection while OnMouseUp's selection branch runs; that branch
	/// resets it, and so does OnEnable.
	/// </summary>
	bool isClicked;
	public SCENE_TRANSITION_TYPE sceneTransitionType;
	
	//per level config
	public string levelName = "Collections";
	public float fadeOutTime = 1.0f;
	public float fadeInTime = 0.5f;
	bool isMouseDragging;
	/// <summary>
	/// Once set to true it stays true, so later releases skip the four tutorial-container lookups.
	/// </summary>
	bool isStoryTutorialDone; // determine if current tutorial is story tutorial; and to know if story tutorial is done
	
	public Vector3 regionOnly_CameraPosition;
	public Vector3 cameraPosition;
	/// <summary>
	/// Screen position of the single touch at press time. It is left unchanged when the press had
	/// more or fewer than one touch.
	/// </summary>
	private Vector3 dragOrigin = Vector3.zero;
	
	/// <summary>
	/// Both loaders return early when this is empty, so such a marker never gets NextMapPrefab from
	/// a bundle.
	/// </summary>
	public string bundleName;


	
	#endregion
	
	#region init
	
	/// <summary>
	/// Set by OnMouseDown or by the scripted entry points. OnMouseUp does nothing unless it is
	/// true, and clears it after acting.
	/// </summary>
	bool isMouseDown;
	
	/// <summary>
	/// An object tagged MapCamera must exist, because GetComponent is called straight on the result
	/// of FindWithTag.
	/// </summary>
	void Start () {
		aMainMenuMapCameraController = GameObject.FindWithTag("MapCamera").GetComponent<MainMenuMapCameraController>();
		
		if (menuLoadType == MENULOADTYPE.MAIN_LEVEL) {
			// Main-level markers defer loading until StartLoadingWayPoint is sent; OnDestroy
			// removes this listener.
			Messenger.AddListener("StartLoadingWayPoint",LoadBundle);
			LevelCheckInMap a = GetComponent<LevelCheckInMap>();
		}
		else if (menuLoadType == MENULOADTYPE.SUB_LEVEL) {
			LoadBundle();	
		}
		
	}
	
	/// <summary>
	/// Same lookup and load as LoadBundle, but on success it also hands the prefab to cb. On
	/// failure cb is not called; instead an alert is shown that names RetryDownloading as its
	/// handler on this object. It returns without calling cb when bundleName is empty or the bundle
	/// is not listed.
	/// </summary>
	public void LoadAssetBundle(LoadLevelCallback cb = null)
	{
		Debug.LogError("start loading bundle => " + bundleName);
		if (string.IsNullOrEmpty(this.bundleName))
			return;
		string filename = this.bundleName;
		string name = BundleManager.GetBundleName(filename);
		string bundlePath = BundleManager.GetBundlePath(filename);
		// The download's md5 comes from this dictionary, so a bundle that is not listed is skipped
		// without any message.
		if (!Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict.ContainsKey(name))
			return;
		AssetBundleDataInfo assetBundleDataInfo = Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[name];
		string md5 = assetBundleDataInfo.md5;
		Singleton<BundleManager>.Instance.LoadAssetBundle(bundlePath, md5, delegate ( string error, AssetBundle _assetBundle ) {
			if (string.IsNullOrEmpty(error))
			{
				// The asset inside the bundle has the same name as the bundle file, so filename
				// both locates the bundle and selects the GameObject in it.
				NextMapPrefab = _assetBundle.Load(filename, typeof(GameObject)) as GameObject;
				// The bundle is removed from the manager only after the prefab has been read out
				// of it.
				Singleton<BundleManager>.Instance.RemoveBundle(bundlePath);
				if (cb != null)
					cb(error, this.NextMapPrefab);
			}
			else
			{
				Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), base.gameObject, "RetryDownloading", AlertSizeType.MID);
			}
			// Runs on both outcomes, so the spinner is turned off once the load reports back.
			Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
		}, null);
	}
	
	/// <summary>
	/// Fills NextMapPrefab without notifying anyone. It is called at Start for sub-levels and on
	/// the StartLoadingWayPoint message for main levels.
	/// </summary>
	public void LoadBundle()
	{
		if (string.IsNullOrEmpty(this.bundleName))
			return;
		
		string filename = this.bundleName;
		string name = BundleManager.GetBundleName(filename);
		string bundlePath = BundleManager.GetBundlePath(filename);
		if (!Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict.ContainsKey(name))
			return;
		AssetBundleDataInfo assetBundleDataInfo = Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[name];
		string md5 = assetBundleDataInfo.md5;
		Singleton<BundleManager>.Instance.LoadAssetBundle(bundlePath, md5, delegate ( string error, AssetBundle _assetBundle ) {
			if (string.IsNullOrEmpty(error))
			{
				NextMapPrefab = _assetBundle.Load(filename, typeof(GameObject)) as GameObject;
				Singleton<BundleManager>.Instance.RemoveBundle(bundlePath);
			}
			else
			{
				Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), base.gameObject, "RetryDownloading", AlertSizeType.MID);
			}
			Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
		}, null);
	}

	#endregion
	
	#region behavior

	/// <summary>
	/// Ignores the press while a splashfgbosses object exists or the camera is still moving. With
	/// no Tutorial-tagged object, it disables this marker's BoxCollider so the press cannot repeat;
	/// MouseIsDragging or OnEnable turns the collider back on.
	/// </summary>
	void OnMouseDown() {

		GameObject canvasObject = GameObject.Find("splashfgbosses");
		
		//check if need to wait for download
		if (canvasObject != null)
		{
			return;
		}
		
		if (aMainMenuMapCameraController.isCameraMovingToTarget) {
			return;
		}
		
		isMouseDown = true;
		isMouseDragging = false;
		if (Input.touchCount == 1)
		{
			Touch aTouch = Input.GetTouch(0);
			Vector3 aScreenPosition = aTouch.position;
			dragOrigin = aScreenPosition;
		}
		
		// Records which marker was pressed. MouseIsDragging reacts only while this matches the
		// object's name, and OnMouseUp clears it.
		currentLevelName = gameObject.name;
		
		//disable collider and prepare for transition
		GameObject aTutorial = GameObject.FindGameObjectWithTag("Tutorial");
		if (aTutorial == null)
		{
			BoxCollider aBoxCollider = gameObject.collider as BoxCollider;
			if (aBoxCollider != null)
			{
				aBoxCollider.enabled = false;			
			}
		}
	}
	
	string currentLevelName;
	/// <summary>
	/// Compares the current single touch against dragOrigin. A move of more than 14 on either axis
	/// counts as a drag and re-enables the collider; for example, going from (100,100) to (115,102)
	/// differs by 15 on x. With zero or several touches, the state is left as it is.
	/// </summary>
	void MouseIsDragging() {
		Vector3 dragCurrent = Vector3.zero;
		if (Input.touchCount == 1)
		{
			Touch aTouch = Input.GetTouch(0);
			Vector3 aScreenPosition = aTouch.position;
			dragCurrent = aScreenPosition;
		}
		else
		{
			return;
		}
		
		if (currentLevelName != null && currentLevelName.Equals(gameObject.name)) {
			Vector3 pos = dragCurrent -	dragOrigin;				
			if (Mathf.Abs(pos.x) > 14 || Mathf.Abs(pos.y) > 14)
			{
				
				isMouseDragging = true;
				
				BoxCollider aBoxCollider = gameObject.collider as BoxCollider;
				if (aBoxCollider != null)
				{
					aBoxCollider.enabled = true;			
				}
			}
		}
	}
	
	/// <summary>
	/// Runs the release path as a LOAD_GAME_PREVIEW selection without any tap. It changes
	/// menuLoadType for this component from then on.
	/// </summary>
	public void AutoLoadGamePreview()
	{
		isMouseDown = true;
		isClicked = false;
		isMouseDragging = false;
		menuLoadType = MENULOADTYPE.LOAD_GAME_PREVIEW;
		OnMouseUp();
	}
	
	/// <summary>
	/// Delays the switch to the main map by half a second; OnDestroy cancels the pending call.
	/// </summary>
	public void LoadMainMenu()
	{
		Invoke("LoadMainMapFromTutorial",0.5f);
	}
	
	void LoadMainMapFromTutorial()
	{
		isMouseDown = true;
		isClicked = false;
		isMouseDragging = false;
		menuLoadType = MENULOADTYPE.MAIN_LEVEL;
		OnMouseUp();
	}
	
	/// <summary>
	/// Tells the camera controller to move only when all of these hold: the press is armed, every
	/// story tutorial container is gone, no drag occurred, and the pointer is not over a UI object
	/// that has a BoxCollider. If a tutorial container still exists, it returns before clearing
	/// isMouseDown, so the press stays armed.
	/// </summary>
	void OnMouseUp() {
		currentLevelName = null;
		if (isMouseDown) {
			if (!isStoryTutorialDone) { // need to wait for story tutorial done
				if (GameObject.Find("Tutorial0Container") == null && 
					GameObject.Find("Tutorial1Container") == null && 
					GameObject.Find("Tutorial2Container") == null && 
					GameObject.Find("Tutorial3Container") == null) {
					
					isStoryTutorialDone = true;
				} else {	// exit if story tutorial not done
					return;	
				}
			}
			
			// A hovered object blocks the selection only if it has a BoxCollider; a hovered object
			// without one does not.
			GameObject hoverObject = UICamera.hoveredObject;
			BoxCollider boxcollider = null;
			if (hoverObject != null) {
				boxcollider = hoverObject.collider as BoxCollider;
			}
			
			if (!isMouseDragging) {
				if (UICamera.hoveredObject == null || boxcollider == null) {
					{
					
						if (!isClicked) {
							SoundManager.StartSound(SoundManager.SFXType.generic_click);
							isClicked = true;
							// Both stay -1 except in LOAD_GAME_PREVIEW, where they come from the
							// level controller and the parent marker.
							int level = -1;
							int sublevel = -1;
							bool isReplay = false;
							
							GameObject levelInfoObjectWorldMap = GameObject.Find("LevelInfoContainerScript");
							
							float countDown = 1;
								
							if (menuLoadType == MENULOADTYPE.MAIN_LEVEL &&
								Singleton<UserCustomData>.Instance.GetMainProgressLevel() == 1) {
								countDown = 1;
							}
							
							if (menuLoadType == MENULOADTYPE.SUB_LEVEL)
							{
								// A sub-level marker writes its own level number into the
								// controller, and preview markers read it back from there.
								GameObject.Find("PVELevelController").GetComponent<MainGameLevelController>().currentLevel = GetComponent<LevelCheckInMap>().level;
								
								if (levelInfoObjectWorldMap != null)
								{
									if (Singleton<LevelInfoContainerScript>.Instance.mainLevel <= Singleton<UserCustomData>.Instance.GetMainProgressLevel())
									{
										if (Singleton<LevelInfoContainerScript>.Instance.subLevel == Singleton<UserCustomData>.Instance.GetSubProgressLevel())
										{
											isReplay = true;
										}
									}
								}
							}
							
							if (menuLoadType == MENULOADTYPE.LOAD_GAME_PREVIEW)
							{
								level = GameObject.Find("PVELevelController").GetComponent<MainGameLevelController>().currentLevel;
								sublevel = this.transform.parent.gameObject.GetComponent<LevelCheckInMap>().level;
								//if go to a new level
								if (levelInfoObjectWorldMap != null)
								{
									// Flags a new level when the chosen main level is not past
									// saved progress and the sub level equals saved sub progress;
									// for example, main 2 with progress 3 and sub 4 with sub
									// progress 4.
									if (level <= Singleton<UserCustomData>.Instance.GetMainProgressLevel())
									{
										if (sublevel == Singleton<UserCustomData>.Instance.GetSubProgressLevel())
										{
											Singleton<LevelInfoContainerScript>.Instance.isGoingToNewLevel = true;
										}
									}
								}
							}
							
							// NextMapPrefab may still be null here if the bundle has not arrived
							// yet.
							aMainMenuMapCameraController.ObjectSelected(cameraPosition, menuLoadType, levelName,
								sceneTransitionType, countDown, fadeOutTime, fadeInTime, NextMapPrefab, level, sublevel);
								
							
							GameObject tutorial = GameObject.FindWithTag("Tutorial");
							if (tutorial != null) {
								LoadedTutorialManager loadedtutorialmanager = tutorial.GetComponent<LoadedTutorialManager>();
								if (loadedtutorialmanager != null) {
									// Advances an active tutorial step after the selection has
									// been sent.
									loadedtutorialmanager.NextButtonPressed();
								}
							}
							isClicked = false;
						}
					}
				}
			}
			// Runs on every release that passed the armed and tutorial checks, so each such
			// release disarms the press and clears the drag flag.
			isMouseDragging = false;
			isMouseDown = false;
		} 
	}

	#endregion
	
	#region on off
	
	/// <summary>
	/// Re-enables the collider that OnMouseDown disabled and clears the UI hover, so a stale
	/// hovered object cannot block the next release. It also subscribes to the drag message, which
	/// OnDisable unsubscribes.
	/// </summary>
	public void OnEnable() {
		BoxCollider aBoxCollider = gameObject.collider as BoxCollider;
		if (aBoxCollider != null)
		{
			aBoxCollider.enabled = true;			
		}
		isClicked = false;
		
		UICamera.hoveredObject = null;
		Messenger.AddListener("MouseIsDragging", MouseIsDragging);
	}
	
	public void OnDisable() {
		Messenger.RemoveListener("MouseIsDragging", MouseIsDragging);
	}
		
	#endregion

	#region cleanup
	
	/// <summary>
	/// Also unsubscribes StartLoadingWayPoint, which Start added only for MAIN_LEVEL markers.
	/// </summary>
	public void OnDestroy() {
		aMainMenuMapCameraController = null;
		NextMapPrefab = null;
		CancelInvoke("LoadMainMapFromTutorial");
		Messenger.RemoveListener("StartLoadingWayPoint",LoadBundle);
	}

	#endregion
	
	
	
	/// <summary>
	/// Result callback for LoadAssetBundle; on success, error is null or empty.
	/// </summary>
	public delegate void LoadLevelCallback( string error, GameObject resultLevel );
}
