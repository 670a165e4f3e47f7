/*
 * Lets a press-and-hold on a UI button spawn a copy that follows a single touch, and broadcasts
 * where that copy was released. OnPress records the press state and the starting position. After
 * half a second of holding with the button unmoved, Update clones the button, shows a loading
 * object and asynchronously loads a 3D model from an asset bundle, then moves all three objects
 * with the finger every frame. Release broadcasts the copy's position with aEntitlement, destroys
 * the copies and clears aEntitlement. Subclasses hook in at three points: after each press change,
 * just before cloning (aEntitlement is read right after, so it must be set there), and when the
 * copy is made or released.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ButtonCopyReaction : MonoBehaviour {

	public bool isPressed;
	private bool isFloated;
	private float timer;
	public GameObject copiedObjectPrefab;
	private GameObject copiedObject;
	private GameObject pet3DObj;

	public Camera camera;
	private Vector3 buttonOriginPos;

	public FENREREN.Collections.Entitlement aEntitlement;

	private GameObject loadingObject;
	public GameObject loadingPrefab;

	public Camera pet3dCamera;

	// Use this for initialization
	void Awake () {
		// A scene object tagged Collection3DPetCamera must exist when Awake runs, because the
		// lookup result is dereferenced directly.
		camera = GameObject.FindWithTag("Collection3DPetCamera").GetComponent<Camera>();
		pet3dCamera = FindPet3DCamera();
	}

	void OnPress(bool _isPressed)
	{
		isPressed = _isPressed;

		if(isPressed == false)
		{
			// A copy exists only if the hold passed the threshold, so a short tap broadcasts
			// nothing.
			if (copiedObject != null)
			{
				Messenger<Vector3,FENREREN.Collections.Entitlement>.Broadcast("CollectionButtonreleased",copiedObject.transform.position,aEntitlement,MessengerMode.DONT_REQUIRE_LISTENER);
			}
			// Resetting the timer and isFloated lets the next press start a fresh half-second
			// hold.
			timer = 0.0f;
			isFloated = false;
			DestroyCopiedObject();
			// On release the subclass is told the copy is gone only after 0.5 seconds plus one
			// frame.
			StartCoroutine(DisableButton(false));
			// Clearing aEntitlement means the next copy relies on DoUpdateCustomAction to supply
			// it again.
			aEntitlement = null;
		}
		else
		{
			// Update compares against this press-down position to tell a still hold from a drag or
			// scroll.
			buttonOriginPos = transform.position;
		}
		
		// This runs after isPressed is stored, so an override can read it and can set it back to
		// false to cancel the hold.
		OnPressedAction();
	}
	
	// Update is called once per frame
	void Update () {
		if(isPressed)
		{

			timer+=Time.deltaTime;
			
			AssetInfo assetInfo;
			
			// isFloated is set true after this block even when no copy was made, so each press
			// gets only one attempt.
			if(timer > 0.5f && isFloated == false)
			{	
				// Only x and y are compared, and they must match exactly; any movement of the
				// button since press-down cancels the copy.
				if (buttonOriginPos.y == transform.position.y && buttonOriginPos.x == transform.position.x)
				{

					DoUpdateCustomAction();
					copiedObject = (GameObject)Instantiate(gameObject);
					copiedObject.transform.parent = GameObject.Find("Panel").transform;
					copiedObject.transform.localScale = Vector3.one;
					copiedObject.tag = "CopiedCollectionButton";
					copiedObject.layer = transform.parent.parent.parent.parent.gameObject.layer;
					// GetComponentsInChildren includes the root itself and, without the true
					// argument, only active children.
					Transform[] allChildren3 = copiedObject.GetComponentsInChildren<Transform>();
					// GameObject.Find only returns active objects, so an active object named
					// 3DPetCamera is needed here or the layer loop throws.
					pet3dCamera = FindPet3DCamera();
					foreach (Transform child3 in allChildren3) {
						child3.gameObject.layer = pet3dCamera.gameObject.layer;
					}

					assetInfo = LORVINOR.Base.Singleton<CollectionCore>.Instance.GetAssetInfoByName(aEntitlement.AssetName);
					string resource = (string) assetInfo.asset.GetCustom("Resource", null);
					// Keeps the part after the first slash: for "abc/def" index is 3 and
					// Substring(4, 7-3-1) gives "def"; with no slash index is -1 and the whole
					// string is kept.
					int index = resource.IndexOf('/');
					string filename = resource.Substring(index + 1, resource.Length - index - 1);
					string bundleName = LORVINOR.Services.BundleManager.GetBundleName(filename);	
					string assetBundlePath = LORVINOR.Services.BundleManager.GetBundlePath(filename); 
					// Without bundle data no loading object or model is created, the copy stays
					// visible and the button is not reported as copied.
					if (LORVINOR.Base.Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict.ContainsKey(bundleName))
					{
						AssetBundleDataInfo bundleDataInfo = LORVINOR.Base.Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[bundleName];
						string md5 = bundleDataInfo.md5;

						loadingObject = (GameObject)Instantiate(loadingPrefab);
						loadingObject.transform.parent= GameObject.Find("Panel").transform;
						loadingObject.transform.localScale = Vector3.one;
						loadingObject.GetComponent<CollectionPetLoadingScript>().SetPetIcon(assetInfo);

						Transform[] allChildren4 = loadingObject.GetComponentsInChildren<Transform>();
						foreach (Transform child4 in allChildren4) {
							child4.gameObject.layer = pet3dCamera.gameObject.layer;
						}

						// The callback can fire after the finger has lifted, which is why it
						// checks loadingObject and isPressed before acting.
						LORVINOR.Base.Singleton<LORVINOR.Services.BundleManager>.Instance.LoadAssetBundle(assetBundlePath, md5, (string error, AssetBundle _assetBundle)=>
						                                                                                      {
							if (string.IsNullOrEmpty(error))
							{
								// If the bundle has no GameObject of this name, the loading object
								// stays visible until release.
								GameObject obj = _assetBundle.Load(filename, typeof(GameObject)) as GameObject;
								if (obj != null)
								{
									if (loadingObject != null){
										loadingObject.SetActive(false);
									}
									
									pet3DObj = (GameObject) Instantiate(obj);
									pet3DObj.transform.parent = GameObject.Find("Panel").transform;
									pet3DObj.transform.localScale = new Vector3(600.0f,600.0f,600.0f);
									pet3DObj.transform.localPosition = new Vector3(pet3DObj.transform.localPosition.x,pet3DObj.transform.localPosition.y,0.0f);
									pet3DObj.transform.localEulerAngles = new Vector3(0.0f,180.0f,0.0f);
									
									pet3dCamera = FindPet3DCamera();
									pet3DObj.layer = pet3dCamera.gameObject.layer;
									
									Transform[] allChildren = pet3DObj.GetComponentsInChildren<Transform>(true);
									foreach(Transform child3 in allChildren)
									{
										child3.gameObject.layer =pet3dCamera.gameObject.layer;
									}
									
								}
								// If release happened during loading, OnPress already destroyed
								// the copies before this model existed, so this second call
								// removes the new model.
								if (isPressed == false){
									DestroyCopiedObject();
								}
								
								// The bundle is removed after every successful load, whether or
								// not the asset was found; on error nothing here runs.
								LORVINOR.Base.Singleton<LORVINOR.Services.BundleManager>.Instance.RemoveBundle(assetBundlePath);
							}
						},gameObject.name);
						
						// The 2D copy is only hidden, not destroyed, because its position drives
						// the loading object and model and is sent in the release broadcast.
						copiedObject.SetActive(false);
						
						StartCoroutine(DisableButton(true));
					}
				}
				
				isFloated = true;
			}

			Vector3 copiedObjectNguiLocalPosition = Vector3.zero;


			// The objects follow only while exactly one touch is down; with zero or several
			// touches they stay where they were.
			if(isFloated && copiedObject != null && Input.touchCount == 1)
			{

				// Maps touch pixels to UI units, x across GetScreenWidth and y across a fixed
				// 1280: a touch at (540, 960) on a 1080x1920 screen gives x = half that width and
				// y = 640.
				copiedObjectNguiLocalPosition = new Vector3(UIRelatedHelper.GetScreenWidth() * Input.GetTouch(0).position.x / Screen.width,1280.0f * Input.GetTouch(0).position.y / Screen.height,gameObject.transform.localPosition.z - 26);
				copiedObject.transform.localPosition = copiedObjectNguiLocalPosition;
				if (pet3DObj != null)
				{
					// The two-argument Vector3 sets z to 0, and the model is offset 10 left and
					// 100 down from the copy.
					pet3DObj.transform.localPosition = new Vector3(copiedObjectNguiLocalPosition.x - 10,copiedObjectNguiLocalPosition.y - 100);
				}
				if (loadingObject != null)
				{
					loadingObject.transform.localPosition = new Vector3(copiedObjectNguiLocalPosition.x - 100,copiedObjectNguiLocalPosition.y);
				}
				
			}
			
		}
	}

	private Camera FindPet3DCamera(){
		GameObject CameraObject = GameObject.Find("3DPetCamera");
		if (CameraObject != null){
			return CameraObject.GetComponent<Camera>();
		}
		return null;
	}

	private void DestroyCopiedObject(){
		Destroy(copiedObject);
		Destroy(loadingObject);
		Destroy(pet3DObj);
	}

	/// <summary>
	/// Release (false) waits 0.5 seconds and then one frame; copy creation (true) waits only one
	/// frame.
	/// </summary>
	private IEnumerator DisableButton(bool isDisabled){
		if (!isDisabled) {
			yield return new WaitForSeconds(0.5f);
		}
		yield return null;
		OnDisableButtonAction(isDisabled);
	}

	public virtual void OnPressedAction(){}
	public virtual void DoUpdateCustomAction(){}
	public virtual void OnDisableButtonAction(bool isDisabled){}

	void OnDestroy(){
		copiedObjectPrefab = null;
		camera = null;
		loadingPrefab = null;
	}
}
