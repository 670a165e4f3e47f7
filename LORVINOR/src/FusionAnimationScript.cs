/*
 * Stages the fusion result scene. SetupPetInfo hides the collection UI, loads 3D models for the
 * original pet, up to three helper ingredients and the result pet, and fills the result's name,
 * attack, health and affinity widgets. Models load asynchronously from asset bundles through
 * Apply3DPet. When the result model arrives, the loading spinner is turned off and the animator is
 * started. A failed load raises an alert whose retry callback, RetryDownloading, repeats the
 * remembered request. DestroyThis removes the scene after one second, and OnDestroy reactivates
 * everything SetupPetInfo hid.
 */
using UnityEngine;
using System;
using FENREREN.Collections;
using LORVINOR.Base;
using LORVINOR.Services;
public class FusionAnimationScript : MonoBehaviour
{
	/// <summary>
	/// Holds the result only for reading result.Added[0], the asset shown as the fusion outcome.
	/// </summary>
	private ConversionResult result;

	public Animator mAnimator;
	public GameObject originalPetPivot;
	public GameObject HelperPetParent1;
	public GameObject HelperPetParent2;
	public GameObject HelperPetParent3;
	public GameObject HelperPetPivot1;
	public GameObject HelperPetPivot2;
	public GameObject HelperPetPivot3;
	public GameObject resultPetPivot;
	public GameObject resultInfoContainer;
	public Camera fusionCamera;
	public GameObject camera2D;
	public UILabel nameLabel;
	public UILabel healthValue;
	public UILabel attackValue;
	public UISprite affinityIcon;
	public float originalPetScale = 0.25f;
	public float helperPetScale = 0.25f;
	public float resultPetScale = 0.25f;

	/// <summary>
	/// This field and the three below hold the objects that SetupPetInfo deactivates, so OnDestroy
	/// can switch them back on.
	/// </summary>
	private GameObject[] scrollCamera;
	private GameObject filterCamera;
	private GameObject teamManagementBoard;
	private GameObject collectionScroll;
	/// <summary>
	/// Expects original to be non-null and _result to contain at least one Added entitlement. The
	/// two tags searched for below may be absent; the code skips them in that case.
	/// </summary>
	public void SetupPetInfo(Entitlement original, ConversionFormula _formula, ConversionResult _result , GameObject[] _scrollCamera, GameObject _filterCamera)
	{
		scrollCamera = _scrollCamera;
		if(scrollCamera != null)
		{
			foreach (GameObject go in scrollCamera) 
			{
				go.SetActive(false);
			}
		}
		filterCamera = _filterCamera;
		if (filterCamera != null)
		{
			filterCamera.SetActive(false);
		}

		teamManagementBoard = GameObject.FindWithTag("TeamManagementBoard");
		if(teamManagementBoard)
		{
			teamManagementBoard.SetActive(false);
		}

		collectionScroll = GameObject.FindWithTag("CollectionScroll");
		if(collectionScroll)
		{
			collectionScroll.SetActive(false);
		}

		result = _result;
		if(_formula != null)
		{
			for(int i=0;i<_formula.AssetIngredients.Count;i++)
			{
				// Splitting on the double quote makes element 1 the text between the first pair of
				// quotes, which is used as the asset name. A criteria string without a quote
				// throws here.
				string[] assetName = _formula.AssetIngredients[i].Criteria.Split('"');
				AssetInfo info = Singleton<CollectionCore>.Instance.GetAssetInfoByName(assetName[1]);
				int count = (int)_formula.AssetIngredients[i].Count;

				// The original pet counts toward its own ingredient. Example: an ingredient count
				// of 3 that names the original's asset shows 2 helpers.
				if(original.AssetName.Equals(assetName[1]))
				{
					count --;
				}
					
				// Each unit fills the first inactive helper parent. Once all three are active,
				// further units show nothing.
				for(int j=0;j<count;j++)
				{
					if (!HelperPetParent1.activeSelf)
					{
						Apply3DPet(HelperPetPivot1, info, helperPetScale);
						HelperPetParent1.SetActive(true);
					}
					else if (!HelperPetParent2.activeSelf)
					{
						Apply3DPet(HelperPetPivot2, info, helperPetScale);
						HelperPetParent2.SetActive(true);
					} 
					else if (!HelperPetParent3.activeSelf)
					{
						Apply3DPet(HelperPetPivot3, info, helperPetScale);
						HelperPetParent3.SetActive(true);
					}
				}
			}
		}



		AssetInfo originalInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(original.AssetName);
		Apply3DPet(originalPetPivot, originalInfo,originalPetScale);

		AssetInfo resultInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(result.Added[0].AssetName);
		// Only this call passes true, so the animation starts when the result model finishes
		// loading, not when the helpers do.
		Apply3DPet(resultPetPivot, resultInfo,resultPetScale,true);

		// An affinity outside the four handled here leaves the sprite as it was.
		if(resultInfo.asset.GetCustom("affinity").Equals("Fire"))
		{
			affinityIcon.spriteName = "icon_fireSymbol";
		}else if(resultInfo.asset.GetCustom("affinity").Equals("Water"))
		{
			affinityIcon.spriteName = "icon_waterSymbol";	
		}
		else if(resultInfo.asset.GetCustom("affinity").Equals("Earth"))
		{
			affinityIcon.spriteName = "icon_plantSymbol";
		}
		else if(resultInfo.asset.GetCustom("affinity").Equals("Air"))
		{
			affinityIcon.spriteName = "icon_windSymbol";
		}
		// Recomputes the icon's scale through UIPositionHelpUtil from the sprite just chosen.
		affinityIcon.transform.localScale = UIPositionHelpUtil.GetSpriteRelativeSpriteSize(affinityIcon, affinityIcon.transform.localScale);

		nameLabel.text = resultInfo.asset.GetCustom("displayTitle").ToString();
		attackValue.text = resultInfo.asset.GetCustom("attack").ToString();
		healthValue.text = resultInfo.asset.GetCustom("maxHealth").ToString();
	}

	/// <summary>
	/// These fields remember a load request so RetryDownloading can repeat it.
	/// A failed load stores its own request here, so a retry repeats the most recently failed one.
	/// </summary>
	private GameObject downloadingPivot;
	private AssetInfo downloadingAssetInfo;
	private float downloadingScale;
	private bool downlaodingShouldStartAnimation;

	/// <summary>
	/// Every call overwrites the remembered request before loading. Because of this, with several
	/// loads in flight the fields describe the most recent call until a success or failure callback
	/// changes them.
	/// </summary>
	private void Apply3DPet(GameObject pivot,AssetInfo aInfo,float scale,bool shouldStartAnimation = false)
	{
		downloadingPivot = pivot;
		downloadingAssetInfo = aInfo;
		downloadingScale = scale;
		downlaodingShouldStartAnimation = shouldStartAnimation;

		string resourcepath = aInfo.asset.GetCustom("Resource").ToString();
		int index = resourcepath.IndexOf('/');
 
		// Keeps the text after the first '/'. Example: "Pets/Dragon" gives "Dragon". With no
		// slash, IndexOf returns -1 and the whole string is kept.
		string resourcename = resourcepath.Substring (index + 1, resourcepath.Length - index - 1);
		string name = BundleManager.GetBundleName(resourcename);
		string bundlepath = BundleManager.GetBundlePath(resourcename);

		AssetBundleDataInfo bundleDataInfo = Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[name];
		string md5 = bundleDataInfo.md5;

		Singleton<BundleManager>.Instance.LoadAssetBundle(bundlepath, md5, 
			delegate(string error, AssetBundle _assetBundle) {
			if(string.IsNullOrEmpty(error) && _assetBundle != null)
			{
				var gameObj = _assetBundle.Load(resourcename, typeof(GameObject)) as GameObject;
				// If the bundle lacks the object or the pivot is gone, nothing is shown and no
				// alert is raised.
				if (gameObj != null && pivot != null ) {
					gameObj = (GameObject)Instantiate(gameObj);

					gameObj.transform.parent = pivot.transform;
					gameObj.transform.localPosition = Vector3.zero;
					gameObj.transform.localEulerAngles = new Vector3 (0, 180f, 0);
					gameObj.transform.localScale = gameObj.transform.localScale * scale;
					// The pivot's layer is copied to the clone and to each of its children, so the
					// model is drawn by whichever cameras draw the pivot.
					gameObj.layer = pivot.layer;
					Transform[] ts = gameObj.GetComponentsInChildren<Transform>();
					foreach (Transform child in ts)
					{
						child.gameObject.layer = pivot.layer;
					}
					if(shouldStartAnimation)
					{
						Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
						mAnimator.enabled = true;
						fusionCamera.cullingMask = 33;
					}

					// The remembered request is cleared only if it still belongs to this pivot. A
					// later call for another pivot has already overwritten the fields and must
					// keep them.
					if (downloadingPivot == pivot)
					{
						downloadingPivot = null;
						downloadingAssetInfo = null;
						downloadingScale = 0f;
						downlaodingShouldStartAnimation = false;
					}
					// The bundle is released once the model has been instantiated from it.
					Singleton <BundleManager>.Instance.RemoveBundle(bundlepath);
				}
			}
			else
			{
				downloadingPivot = pivot;
				downloadingAssetInfo = aInfo;
				downloadingScale = scale;
				downlaodingShouldStartAnimation = shouldStartAnimation;
				// The alert calls RetryDownloading by name on this GameObject, so renaming that
				// method breaks the retry.
				Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"),Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"),this.gameObject,"RetryDownloading",AlertSizeType.MID);
			}
		})
		;
	}

	/// <summary>
	/// Repeats whichever request was stored last by a failed load, or by a later Apply3DPet call.
	/// </summary>
	public void RetryDownloading()
	{
		Apply3DPet(downloadingPivot, downloadingAssetInfo, downloadingScale, downlaodingShouldStartAnimation);
	}

	public void ShowPetInfo()
	{
		camera2D.SetActive(true);
		resultInfoContainer.SetActive(true);
	}

	public void DestroyThis()
	{
		// Calls DestoryFusion by its string name after a one-second delay.
		Invoke ("DestoryFusion",1f);
	}

	private void DestoryFusion()
	{
		Destroy (this.gameObject);
	}

	/// <summary>
	/// Reactivates the cameras, board and scroll that SetupPetInfo hid. The tagged objects are
	/// restored only if they were found there.
	/// </summary>
	void OnDestroy()
	{
		if(scrollCamera != null)
		{
			foreach (GameObject go in scrollCamera) 
			{
				go.SetActive(true);
			}
		}
		if(teamManagementBoard)
		{
			teamManagementBoard.SetActive(true);
		}
		if(collectionScroll)
		{
			collectionScroll.SetActive(true);
		}
		if (filterCamera != null)
		{
			filterCamera.SetActive(true);
		}
		originalPetPivot=null;
		HelperPetParent1=null;
		HelperPetParent2=null;
		HelperPetParent3=null;
		HelperPetPivot1=null;
		HelperPetPivot2=null;
		HelperPetPivot3=null;
		resultPetPivot=null;
		resultInfoContainer=null;
		nameLabel=null;
		healthValue=null;
		attackValue=null;
		affinityIcon=null;
		fusionCamera=null;
		camera2D=null;
		mAnimator=null;
	}
}
