/*
 * Sends analytics events to Facebook app events. InitService ties OnStart and OnStop to the module
 * status, registers with AnalyticsManager and asks it to start sessions. The module becomes ready
 * only when StartSession raises OnStart. Only the two-argument PostEvent logs anything; the
 * one-argument overload and the purchase event do nothing.
 */
using System;
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using FENREREN.Core.Analytics;
using System.Collections.Generic;

[RequireComponent(typeof(ModuleStatus))]
public class FBAppEventHandler : Singleton<FBAppEventHandler>, IService, IAnalyticsService {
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
        // The guard keeps a destroy after EndSession from posting a second end event.
        if(inSession)
        {
            EndSession();
        }
	}

	#region IService implementation

	public void InitService()
	{
		// Subscribed before the session starts so that the OnStart raised by StartSession marks
		// the module ready.
		OnStart += SetReady;
		OnStop += SetStop;

		AnalyticsManager.Instance.Register(this);
		AnalyticsManager.Instance.StartSession();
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
        AnalyticsManager.Instance.PostEvent("FBAppEventStart");

		inSession = true;
		if (OnStart != null) OnStart();
	}

	public void PostEvent(string key)
	{
	}

	public void PostEvent(string key, Dictionary<string, string> parameters)
	{
		// Events are dropped silently until the Facebook SDK is initialized.
		if( FB.IsInitialized )
		{
			if (parameters == null)
			{
				FB.AppEvents.LogEvent(key);
			}
			else
			{
				// Copies the values into an object-valued dictionary for LogEvent, with a
				// value-to-sum of 0.
				Dictionary<string, object> tempDict = new Dictionary<string, object>();
				foreach( KeyValuePair<string, string> kvp in parameters )
				{
					string tempKey = kvp.Key;
					object tempKeyValue = kvp.Value;

					tempDict[tempKey] = tempKeyValue;
				}

				FB.AppEvents.LogEvent(key, 0f, tempDict);
			}
		}
	}

	public void InAppPurchaseEvent(string productId, int quantity, string price, string currencyType, string description = "")
	{
	}

	public void EndSession()
	{
		AnalyticsManager.Instance.PostEvent("FBAppEventEnded");

		inSession = false;
		if (OnStop != null) OnStop();
	}
	#endregion
}
