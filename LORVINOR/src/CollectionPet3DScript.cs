/*
 * Shows a pet model that pops in and out in a loop. Start gathers entitlements once, then
 * schedules StartLoadPet after a random delay. StartLoadPet picks an entitlement at random and
 * loads its asset bundle asynchronously. The load callback parents the prefab instance under this
 * object, plays the pop-in and schedules PopoutPet, whose pop-out animation calls StartLoadPet
 * again. HidePet ends the loop by playing the pop-out and then deactivating the parent container,
 * and OnEnable restarts the loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Collections;
using LORVINOR.Base;
using LORVINOR.Services;

//script for randomly load pet.
public class CollectionPet3DScript : MonoBehaviour {
    private float invokeTime = 0;
    List<Entitlement> allEntList = new List<Entitlement>();
    private int randomSeed;
    private GameObject loadingObj;
    public GameObject petObject;
    // Use this for initialization
	void Start () {
        // Seeds the shared UnityEngine.Random state from the clock, so other scripts drawing from
        // it are affected too.
        randomSeed = (int)System.DateTime.Now.Ticks;
        Random.seed = randomSeed;

        // Builds a list of non-"Items" entitlements with no two sharing an asset name.
        // Entitlements whose asset info is missing are skipped.
        foreach (Entitlement ent in Singleton<CollectionCore>.Instance.GetAllEntitlements().Values) {
            AssetInfo aInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(ent.AssetName);
            if (aInfo != null && aInfo.asset.AssetType.Equals("Items") == false) {
                //for excluding duplicated ones added.
                if (allEntList.Find(item => item.AssetName.Equals(ent.AssetName)) == null) {
                    allEntList.Add(ent);
                }
            }
        }

        // Random.Range with ints excludes the upper bound, so seconds is 1 or 2 and tenths is 0 to
        // 8. The first delay is therefore between 1.0 and 2.8 s; for example, 2 and 4 give 2.4 s.
        int seconds = Random.Range(1, 3);
        int tenths = Random.Range(0, 9);
        ///Random wait and start loading and pop in.
        invokeTime = (float)seconds + (float)tenths * 0.1f;
        Invoke("StartLoadPet", invokeTime);
	}

    /// <summary>
    /// Follows the same pattern as the first delay, but seconds runs 5 to 8, so each pet stays
    /// shown between 5.0 and 8.8 s.
    /// </summary>
    float GetRandomTime() {
        // Prevent popping in too often.
        int seconds = Random.Range(5, 9);
        int tenths = Random.Range(0, 9);
        return (float)seconds + (float)tenths * 0.1f;
    }

    public void StartLoadPet() {
        // Destroys the previous pet before a new one is chosen. Unity removes destroyed objects at
        // the end of the frame.
        if (transform.childCount > 0) {
            foreach(Transform child in transform) {
                Destroy(child.gameObject);
            }
        }

        if (loadingObj != null) {
            loadingObj = null;
        }

        // With no entitlements, nothing is scheduled, so the pop-in and pop-out cycle stops here.
        if (allEntList.Count == 0) {
            return;
        }

        //Pick a random entitlement.
        int pickedIndex = Random.Range(0, allEntList.Count);
        Entitlement ent = allEntList[pickedIndex];

        // If this lookup, the bundle data lookup or the bundle load fails, no PopoutPet is
        // scheduled. The loop then resumes only through OnEnable or another StartLoadPet call.
        AssetInfo aInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(ent.AssetName);
        if (aInfo != null) {
            string assetResouce = aInfo.asset.GetCustom("Resource", null).ToString();
            // Keeps the text after the first '/', so "folder/name" gives "name". With no '/',
            // IndexOf returns -1 and the whole string is kept.
            int index = assetResouce.IndexOf('/');
            string filename = assetResouce.Substring(index + 1, assetResouce.Length - index - 1);
            string bundleName = BundleManager.GetBundleName(filename);
            string bundlePath = BundleManager.GetBundlePath(filename);

            //check bundle data exists or not.
            if (Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict.ContainsKey(bundleName)) {

                //Load the prefab from the bundle.
                AssetBundleDataInfo bundleDataInfo = Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[bundleName];
                string md5 = bundleDataInfo.md5;

                Singleton<BundleManager>.Instance.LoadAssetBundle(bundlePath, md5, delegate(string error, AssetBundle _assetBundle) {
                    if (string.IsNullOrEmpty(error) && _assetBundle != null) {
                        loadingObj = _assetBundle.Load(filename, typeof(GameObject)) as GameObject;
                        if (loadingObj != null) {
                            petObject = Instantiate(loadingObj) as GameObject;
                            if (petObject != null) {
                                petObject.transform.parent = this.transform;
                                petObject.transform.localPosition = Vector3.zero;
                                petObject.transform.Rotate(new Vector3(0, 180, 0));
                                // Setting the parent rescales the child to keep its world size, so
                                // the prefab's own local scale is restored after parenting.
                                petObject.transform.localScale = loadingObj.transform.localScale;

                                petObject.layer = this.gameObject.layer;
                                // Only the root and its direct children are moved to this object's
                                // layer; deeper descendants keep their own layer.
                                foreach (Transform child in petObject.transform) {
                                    child.gameObject.layer = this.gameObject.layer;
                                }

                                UIPositionHelpUtil.ResetShader(petObject);
                            }
                        }

                        //remove the bundle to reduce memory consumption.
                        Singleton<BundleManager>.Instance.RemoveBundle(bundlePath);
                        this.animation.Play("collectionpopin_pet1");
                        // invokeTime is only updated here; PopoutPet is scheduled with it.
                        invokeTime = GetRandomTime();
                        Invoke("PopoutPet", invokeTime);
                    }
                }, gameObject.name);
            }
        }
    }

    void PopoutPet() {
        // If this object was deactivated in the meantime, the pop-out is skipped and the loop
        // stops until OnEnable.
        if (this.gameObject.activeInHierarchy) {
            StartCoroutine(TriggerAnimation("collectionpopout_pet1", delegate() {
                StartLoadPet();
            }));
        }
    }

    public void HidePet() {
        // CollectionPet3DContainerScript calls this for the containers it did not pick. An object
        // that is already inactive is left as it is.
        if (this.gameObject.activeInHierarchy) {
            StartCoroutine(TriggerAnimation("collectionpopout_pet1", delegate() {
                //Disable the parent container of this.
                transform.parent.gameObject.SetActive(false);

                if (transform.childCount > 0) {
                    foreach (Transform child in transform) {
                        Destroy(child.gameObject);
                    }
                }

                if (loadingObj != null) {
                    loadingObj = null;
                }
            }));
        }
    }

    public IEnumerator TriggerAnimation(string animationName, Callback callback) {
        this.animation.wrapMode = WrapMode.Once;
        this.animation.Play(animationName);

        // Polls at the end of each frame until the clip stops. A clip that is not playing lets the
        // callback run in the same frame.
        while (this.animation.IsPlaying(animationName)) {
            yield return new WaitForEndOfFrame();
        }

        if (callback != null) {
            callback();
        }
    }

    void OnEnable() {
        // On first activation, OnEnable runs before Start, so the list is still empty and the
        // delayed call from Start does the first load instead.
        if (allEntList.Count > 0) {
            //Load pet when it is enabled and entitlement list was loaded.
            StartLoadPet();
        }
    }

    void OnDestroy() {
        if (petObject != null) {
            Destroy(petObject);
        }
        petObject = null;
        loadingObj = null;
    }
}
