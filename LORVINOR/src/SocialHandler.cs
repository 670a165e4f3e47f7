/*
 * Service module for social logins. InitService subscribes to SocialService's init callback, then
 * loads and starts the service. CheckInitStatus records which network finished and marks the
 * module ready once Facebook has. Google+ readiness is recorded but not required.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

[RequireComponent(typeof(ModuleStatus))]
public class SocialHandler : Singleton<SocialHandler>, IService {
	private bool isFacebookInitReady;
	private bool isGPlusInitReady;

	private ModuleStatus moduleStatus;
    
	void Awake()
	{
		moduleStatus = GetComponent<ModuleStatus>();
	}

	void OnDestroy()
	{
		SetStop();
	}

	private void CheckInitStatus(SocialType socialType)
	{
		if(socialType == SocialType.Facebook)
		{
			DLog.Log("FacebookInitReady");
			isFacebookInitReady = true;
		}

		if(socialType == SocialType.GooglePlus)
		{
			DLog.Log("GPlusInitReady");
			isGPlusInitReady = true;
		}

		if(isFacebookInitReady)
		{
			SetReady();
		}
	}

	#region IService implementation

	public void InitService()
	{
		// Subscribed before loading and starting so an init callback raised during start is not
		// missed.
		Singleton<SocialService>.Instance.onInitComplete += CheckInitStatus;
		Singleton<SocialService>.Instance.Load(gameObject);

		SocialService.SocialStart();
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
}
