/*
 * Lists the enabled gachas in a scroll panel. SetUpGachaScrollView collects the keys of enabled,
 * unexpired gachas and then starts a coroutine that loads the GachaItems asset bundle. Once the
 * bundle loads, the key list is trimmed and showGacha is set, and Update calls Show on the next
 * frame with the key count. SetUpCell maps each cell index to a key and so to its Gacha. A load
 * failure raises an alert whose retry calls RetryDownloading, and OnDestroy removes the bundle.
 */
using UnityEngine;
using FENREREN;
using System;
using System.Collections;
using System.Collections.Generic;
using LORVINOR.Services;
using LORVINOR.Base;
using FENREREN.Gachas;
using FENREREN.Collections;

public class GachaScrollPanelScript : ScrollPanel {
	private bool showGacha;
	private Dictionary<string, Gacha> gachaDict = new Dictionary<string, Gacha>();
	private List<string> gachaKeyList  = new List<string>();

	/// <summary>
	/// Showing is deferred to Update through the flag; clearing the flag first makes Show run once
	/// per load.
	/// </summary>
	private void Update() {
		if(showGacha && gachaKeyList.Count > 0) {
			showGacha = false;
			Show(gachaKeyList.Count);
		}
	}

	public override void SetUpCell(int currentIndex, GameObject _aCell) {
		GachaScrollCellItemContainerScript container = _aCell.GetComponent<GachaScrollCellItemContainerScript>();
		// currentIndex must lie within gachaKeyList, which Show was given the count of.
		container.SetUpCellItemData(gachaDict[gachaKeyList[currentIndex]], currentIndex, gachaKeyList.Count);
	}

	public override void ClearData() {
		base.ClearData();
	}

	public override void SetUpScrollViewSetting() {
		base.SetUpScrollViewSetting();
	}

	public void SetUpGachaScrollView() {
		gachaDict = Gacha.GetAllCachedByName();
		
		string temp = string.Empty;
		foreach(string docId in gachaDict.Keys) {
			if(gachaDict[docId].Enable) {
				gachaKeyList.Add(docId);

				// An event gacha whose "endTime" is at or before the app time is removed right
				// after being added; e.g. endTime 12:00 at app time 12:00 drops it.
				if(gachaDict[docId].ContainsCustom("isEvent")) {
					if(bool.Parse(gachaDict[docId].GetCustom("isEvent").ToString())) {
						if(gachaDict[docId].ContainsCustom("endTime")) {
							DateTime currentTime = Singleton<AppController>.Instance.GetAppTime().GetDateTime();
							if(DateTime.Parse(gachaDict[docId].GetCustom("endTime").ToString()).CompareTo(currentTime) <= 0) {
								gachaKeyList.Remove(docId);
							}
						}
					}
				}

				// temp holds the previous enabled key, so sorting starts from the second enabled
				// gacha and orders keys by their custom "order" value ascending; a missing or
				// non-numeric "order" throws.
				if(!string.IsNullOrEmpty(temp) && gachaKeyList.Count > 1) {
					gachaKeyList.Sort( delegate(string a, string b) {
						Gacha gachaA = gachaDict[a];
						Gacha gachaB = gachaDict[b];

						int orderA = int.Parse(gachaA.GetCustom("order").ToString());
						int orderB = int.Parse(gachaB.GetCustom("order").ToString());

						return orderA.CompareTo(orderB);
					});
				}
				temp = docId;
			}
		}

		StartCoroutine(StartDownloadAssetBundle());
	}

	IEnumerator StartDownloadAssetBundle()
	{
		// Waits for the end of the frame before loading starts.
		yield return new WaitForEndOfFrame();

		string bundleName = BundleManager.GetBundleName("GachaItems");
		string bundlePath = BundleManager.GetBundlePath("GachaItems");
		// The lookup throws if the bundle is not listed; its md5 is passed as the version.
		AssetBundleDataInfo dataInfo 		= Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[bundleName];
		string versionText  				= dataInfo.md5;
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);

		Singleton<BundleManager>.Instance.LoadAssetBundle (bundlePath, versionText, delegate(string error, AssetBundle _assetBundle) {
			if(string.IsNullOrEmpty(error)) {
				LoadingSpinner.Instance.DisableLoadingSpinner();
				GameObject tutorial = GameObject.FindWithTag("Tutorial");
				// Inside tutorial "01", RemoveRange keeps only the last key, e.g. [a,b,c] becomes
				// [c]; otherwise RemoveAt drops the last key, giving [a,b].
				if(tutorial != null && tutorial.name.Contains("01")) {
					gachaKeyList.RemoveRange(0 , gachaKeyList.Count - 1);
					showGacha = true;
				} else {
					gachaKeyList.RemoveAt(gachaKeyList.Count - 1);
					showGacha = true;
				}
			} else {
				// "RetryDownloading" names the method the alert calls on this gameObject.
				AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE") , Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), this.gameObject, "RetryDownloading", AlertSizeType.MID);
				LoadingSpinner.Instance.DisableLoadingSpinner();
			}
		}, null);
	}

	public void RetryDownloading() {
		StartCoroutine(StartDownloadAssetBundle());
	}

	private void OnDestroy() {
		string bundleName = BundleManager.GetBundleName("GachaItems");
		string bundlePath = BundleManager.GetBundlePath("GachaItems");
		Singleton<BundleManager>.Instance.RemoveBundle(bundlePath);
	}
}
