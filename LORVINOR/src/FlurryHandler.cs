/*
 * Sends analytics events to Flurry. InitService falls back to the device identifier when no user
 * id is set, ties OnStart and OnStop to the module status, and registers with AnalyticsManager.
 * The SDK is loaded only in StartSession. That call reads the key from config, sets session
 * continuation, age, user id and logging, opens the session, posts "FlurryStart" and raises
 * OnStart. EndSession posts "FlurryEnd", closes the session and raises OnStop.
 */
using System;
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core.Analytics;
using System.Collections.Generic;

[RequireComponent(typeof(ModuleStatus))]
public class FlurryHandler : Singleton<FlurryHandler>, IService, IAnalyticsService {
	private string FLURRY_API;
	private int age;
	private string userId = string.Empty;
	private string gender = string.Empty;
	public event Action OnStart;
	public event Action OnStop;

	private bool inSession;
	private ModuleStatus moduleStatus;

	void Awake()
	{
		moduleStatus = GetComponent<ModuleStatus>();
	}

	void OnDestroy()
	{
		if(inSession)
		{
			EndSession();
		}
	}

	/// <summary>
	/// Age and user id reach the agent only in StartSession, so this call must happen before then
	/// to take effect.
	/// </summary>
	public void SetUserInfo(string _userId, int _age, string _gender) {
		userId = _userId;
		age = _age;
		gender = _gender;
	}

	/// <summary>
	/// Returns null until StartSession has read the key.
	/// </summary>
	public string GetAPIKey() {
		return FLURRY_API;
	}

	#region IService implementation

	public void InitService()
	{
		// Covers both a null and an empty user id.
		if(string.IsNullOrEmpty(userId))
		{
			userId = SystemInfo.deviceUniqueIdentifier;
		}

		OnStart += SetReady;
		OnStop += SetStop;

		SetUserInfo(userId, age, gender);

		AnalyticsManager.Instance.Register(this);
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
		Singleton<FlurryService>.Instance.Load(gameObject);

		FLURRY_API = FlurryConfig.FlurryKey;
		DLog.Log("Flurry key: " + FLURRY_API);

		// 900000 ms is 15 minutes.
		Singleton<FlurryService>.Instance.flurryAgent.SetContinueSessionMillis (900000);
		Singleton<FlurryService>.Instance.flurryAgent.SetAge(age);
		Singleton<FlurryService>.Instance.flurryAgent.SetUserId(userId);
		Singleton<FlurryService>.Instance.flurryAgent.SetLogEnabled(FlurryConfig.Instance.SetLogEnabled);

		Singleton<FlurryService>.Instance.flurryAgent.OnStartSession(FLURRY_API, false, false);

		AnalyticsManager.Instance.PostEvent("FlurryStart");

		inSession = true;
		if (OnStart != null) OnStart();
	}

	public void PostEvent(string key)
	{
	}

	public void PostEvent(string key, Dictionary<string, string> parameters)
	{
		if (parameters == null)
		{
			Singleton<FlurryService>.Instance.flurryAgent.LogEvent(key, false);
		}
		else
		{
			Singleton<FlurryService>.Instance.flurryAgent.LogEventWithParameters(key, parameters, false);
		}
	}

	public void InAppPurchaseEvent(string productId, int quantity, string price, string currencyType, string description = "")
	{
	}

	public void EndSession()
	{
		// Posted while the Flurry session is still open, before onEndSession closes it.
		AnalyticsManager.Instance.PostEvent("FlurryEnd");

		inSession = false;
		Singleton<FlurryService>.Instance.flurryAgent.onEndSession();
		if (OnStop != null) OnStop();
	}
	#endregion
}
