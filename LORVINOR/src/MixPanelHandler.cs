/*
 * Sends analytics events to Mixpanel. InitService ties OnStart and OnStop to the module status,
 * loads and starts the Mixpanel service, and registers with AnalyticsManager. The module becomes
 * ready only when StartSession raises OnStart. The two-argument PostEvent converts string values
 * to objects for SendEvent, while the one-argument overload and the purchase event do nothing.
 */
using System;
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core.Analytics;
using System.Collections.Generic;

[RequireComponent(typeof(ModuleStatus))]
public class MixPanelHandler : Singleton<MixPanelHandler>, IService, IAnalyticsService {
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
		// Ends the session on destroy only if it is still open, so no duplicate end event is
		// posted.
		if(inSession)
		{
			EndSession();
		}
	}

	#region IService implementation

	public void InitService()
	{
		OnStart += SetReady;
		OnStop += SetStop;

		Singleton<MixpanelService>.Instance.Load(gameObject);

		Singleton<MixpanelService>.Instance.StartService();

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
		// Posted before the flag and OnStart, so ready status follows the start event.
		AnalyticsManager.Instance.PostEvent("MixPanelStart");

		inSession = true;
		if (OnStart != null)
		{
			OnStart();
		}
	}

	public void PostEvent(string key)
	{
	}

	public void PostEvent(string key, Dictionary<string, string> parameters)
	{
		if (parameters == null)
		{
			Singleton<MixpanelService>.Instance.SendEvent(key, null);
		}
		else
		{
			// SendEvent takes object values, so each string value is copied across under the same
			// key.
			Dictionary<string, object> tempDict = new Dictionary<string, object>();
			foreach( KeyValuePair<string, string> kvp in parameters )
			{
				string tempKey = kvp.Key;
				object tempKeyValue = kvp.Value;

				tempDict[tempKey] = tempKeyValue;
			}

			Singleton<MixpanelService>.Instance.SendEvent(key, tempDict);
		}
	}

	public void InAppPurchaseEvent(string productId, int quantity, string price, string currencyType, string description = "")
	{
	}

	public void EndSession()
	{
		AnalyticsManager.Instance.PostEvent("MixPanelEnd");

		inSession = false;
		if (OnStop != null)
		{
			OnStop();
		}
	}

	#endregion
}
