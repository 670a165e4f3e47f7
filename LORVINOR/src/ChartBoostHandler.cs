/*
 * Wraps ChartBoost as a service module. InitService loads and starts the service on this
 * GameObject and marks the module ready at once, without waiting on the service. Destruction marks
 * it stopped.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

[RequireComponent(typeof(ModuleStatus))]
public class ChartBoostHandler : Singleton<ChartBoostHandler>, IService {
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
		Singleton<ChartBoostService>.Instance.Load(gameObject);

		Singleton<ChartBoostService>.Instance.StartService();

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
