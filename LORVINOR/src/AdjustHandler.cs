/*
 * Connects the Adjust attribution SDK to the app's service and analytics framework. InitService
 * reports the launch, registers with AnalyticsManager and marks the module ready. StartSession
 * does real work only on Android and iOS, and only once. It launches the SDK with the configured
 * key and environment, fills a map from app event names to per-platform tokens, then posts
 * "AdjustStart". PostEvent forwards only names present in that map, and EndSession posts
 * "AdjustEnd" before disabling the SDK.
 */
using System;
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core.Analytics;
using com.adjust.sdk;
using System.Collections.Generic;

[RequireComponent(typeof(ModuleStatus))]
public class AdjustHandler : Singleton<AdjustHandler>, IService, IAnalyticsService {
	private ModuleStatus moduleStatus;
	/// <summary>
	/// Maps app event names to platform tokens. An empty map also means the session has not started
	/// yet.
	/// </summary>
	private Dictionary<string, string> adjustEventKeys = new Dictionary<string, string>();

	void Awake()
	{
		moduleStatus = GetComponent<ModuleStatus>();
	}

	void OnDestroy()
	{
		// After EndSession the SDK is already disabled, so destruction skips a second stop.
		if(AdjustService.isEnabled())
		{
			SetStop();
			AdjustService.setEnabled (false);
		}
	}

	#region IService implementation

	public void InitService()
	{
		AdjustService.appDidLaunch();

		AnalyticsManager.Instance.Register(this);
		SetReady();
	}

	public void SetReady()
	{
		moduleStatus.SetStatusReady();
	}

	public void SetStop()
	{
		moduleStatus.SetStatusStop();
	}

	#endregion

	#region IAnalytics implementation

	public void StartSession()
	{

		// Only an exact, case-sensitive "Production" label selects the production environment; any
		// other label uses sandbox.
		AdjustUtil.AdjustEnvironment adjustEnv = AppConfig.EnvLabel.Equals("Production") ? AdjustUtil.AdjustEnvironment.Production : AdjustUtil.AdjustEnvironment.Sandbox;

		if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
		{
			// The map doubles as a started flag, so a second StartSession call does nothing.
			if(adjustEventKeys.Count == 0)
			{
				Adjust.appDidLaunch ( AdjustConfig.Instance.AdjustKeys[AdjustConfig.Instance.SelectedKeyIndex], adjustEnv, AdjustConfig.LogLevel, false );
				adjustEventKeys.Add("AdjustEnd", Application.platform == RuntimePlatform.Android ? "avtpb9" : "x67j06");
				adjustEventKeys.Add("AdjustStart", Application.platform == RuntimePlatform.Android ? "1wcwix" : "nxh360");
				adjustEventKeys.Add("app_first_launch", Application.platform == RuntimePlatform.Android ? "w7cs6k" : "968lfx");
				adjustEventKeys.Add("app_return_launch", Application.platform == RuntimePlatform.Android ? "8v628o" : "gjb3h5");
				adjustEventKeys.Add("FBAppEventEnded", Application.platform == RuntimePlatform.Android ? "8n9o5k" : "4bkerr");
				adjustEventKeys.Add("FBAppEventStart", Application.platform == RuntimePlatform.Android ? "xc9m09" : "f58ncl");
				adjustEventKeys.Add("gacha_spin", Application.platform == RuntimePlatform.Android ? "akdqx3" : "e1x2w9");
				adjustEventKeys.Add("iap_purchase", Application.platform == RuntimePlatform.Android ? "lvh04w" : "uj6f43");
				adjustEventKeys.Add("iap_redeem", Application.platform == RuntimePlatform.Android ? "mjztl1" : "a8ttd5");
				adjustEventKeys.Add("iap_result", Application.platform == RuntimePlatform.Android ? "l6mb85" : "7uba61");
				adjustEventKeys.Add("increase_space", Application.platform == RuntimePlatform.Android ? "49z051" : "jzcrno");
				adjustEventKeys.Add("login_fb_user", Application.platform == RuntimePlatform.Android ? "tz7j3c" : "xn6o7d");
				adjustEventKeys.Add("pvp_match", Application.platform == RuntimePlatform.Android ? "44166l" : "m41nfq");
				adjustEventKeys.Add("send_heart", Application.platform == RuntimePlatform.Android ? "gnwra8" : "8eoztd");

				// Posted only after the map is filled, because PostEvent drops any name that is
				// not in the map.
				AnalyticsManager.Instance.PostEvent("AdjustStart");
			}
		}
	}

	public void PostEvent(string key, Dictionary<string, string> parameters = null)
	{
		// Unknown names are dropped silently. On platforms other than Android and iOS the map
		// stays empty, so every event is dropped.
		if (adjustEventKeys.ContainsKey(key))
		{
			if (parameters == null)
			{
				AdjustService.trackEvent(adjustEventKeys[key], null);
			}
			else
			{
				AdjustService.trackEvent(adjustEventKeys[key], parameters);
			}
		}
	}

	public void InAppPurchaseEvent(string productId, int quantity, string price, string currencyType, string description = "")
	{
		// double.Parse follows the current culture and throws on text that is not a number.
		// Example: "1.99" with quantity 3 gives 1.99 * 100 * 3 = 597.
		double total = double.Parse(price) * 100 * quantity;

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("productId", productId);
		parameters.Add("currencyType", currencyType);
		parameters.Add("description", description);
		AdjustService.trackRevenue(total, productId, parameters);
	}

	public void EndSession()
	{
		// Posted before the SDK is disabled so the end event can still be tracked.
		AnalyticsManager.Instance.PostEvent("AdjustEnd");

		AdjustService.setEnabled (false);
		SetStop();
	}

	#endregion
	
	public void SetResponseDelegate() {
		// The SDK reports back by the GameObject's name to the method below.
		AdjustService.setResponseDelegate(responseDelegate, gameObject.name);
	}

	/// <summary>
	/// Logs each SDK response and prints only the optional fields that are set.
	/// </summary>
	public void responseDelegate(ResponseData responseData) {
		Debug.Log("Was success? " + responseData.success);
		Debug.Log("Will retry? " + responseData.willRetry);

		if (!string.IsNullOrEmpty(responseData.activityKindString)) {
			Debug.Log("activityKind " + responseData.activityKindString);
		}
		if (responseData.trackerName != null) {
			Debug.Log("trackerName " + responseData.trackerName);
		}
		if (responseData.trackerToken != null) {
			Debug.Log("trackerToken " + responseData.trackerToken);
		}
		if (responseData.network != null) {
			Debug.Log("network " + responseData.network);
		}
		if (responseData.campaign != null) {
			Debug.Log("campaign " + responseData.campaign);
		}
		if (responseData.adgroup != null) {
			Debug.Log("adgroup " + responseData.adgroup);
		}
		if (responseData.creative != null) {
			Debug.Log("creative " + responseData.creative);
		}
		if (responseData.error != null) {
			Debug.Log("error " + responseData.error);
		}
	}
}
