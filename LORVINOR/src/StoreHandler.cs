/*
 * Store service module that loads StoreService on this GameObject and marks itself ready at once;
 * destruction marks it stopped.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

[RequireComponent(typeof(ModuleStatus))]
public class StoreHandler : Singleton<StoreHandler>, IService {
	private ModuleStatus moduleStatus;

	void Awake()
	{
		moduleStatus = GetComponent<ModuleStatus>();
	}
	
	void OnDestroy()
	{
		SetStop();
	}

	#region IService implementation

	public void InitService()
	{
		Singleton<StoreService>.Instance.Load(gameObject);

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
}
