/*
 * A singleton module that holds the current FENREREN user shared by all handlers. Awake caches
 * ModuleStatus and loads UserCustomData, and StartModule marks the module ready. UpdateCustomData
 * pushes all custom data through the handler's UpdateProfile and subscribes ProfileUpdated for
 * that one call. ProfileUpdated then hides the spinner and relays the result.
 */
using FENREREN.Core;
using FENREREN.Core.Users;
using UnityEngine;

/// <summary>
/// User core.
/// Uses 
/// - UserCustomData,
/// - FENRERENUserDataHandler,
/// - ModuleStatus,
/// 
/// for user functions.
/// 
/// </summary>
/// 
[RequireComponent(typeof(ModuleStatus))]
[LORVINOR.Base.Prefab("UserCore")]
public sealed class UserCore : LORVINOR.Base.Singleton<UserCore>, IModule 
{
	public FENRERENUserDataHandler fenrerenUserDataHandler;

	/// <summary>
	/// Null until a create or retrieve call on the handler succeeds; every handler reads it from
	/// here.
	/// </summary>
	public User mUser;

	public event System.Action<FENRERENError> OnUpdateProfileDone;
	private ModuleStatus moduleStatus;

	void Awake()
	{
		moduleStatus = GetComponent<ModuleStatus>();
		UserCustomData.Instance.Load(gameObject);
	}

	public void StartModule()
	{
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

	public void UpdateCustomData(bool shouldShowLoadingSpinner = true)
	{
		if (shouldShowLoadingSpinner)
		{
			LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		}

		// Subscribes before the request so that the callback is caught; ProfileUpdated removes
		// itself once it has run.
		fenrerenUserDataHandler.OnUpdateProfileDone += ProfileUpdated;
		fenrerenUserDataHandler.UpdateProfile(UserCustomData.Instance.GetAllData());
	}

	void ProfileUpdated(FENRERENError error)
	{
        GameObject standardGachaObject = GameObject.Find("StandardGachaAnimationv2(Clone)");
		GameObject premiumGachaObject = GameObject.Find("PremiumGachaAnimationv2(Clone)");

		// The spinner stays on while either gacha animation clone is present in the scene.
		if (standardGachaObject == null && premiumGachaObject == null)
		{
			LoadingSpinner.Instance.DisableLoadingSpinner();
		}

		fenrerenUserDataHandler.OnUpdateProfileDone -= ProfileUpdated;
		if (OnUpdateProfileDone != null)
			OnUpdateProfileDone(error);
	}
}
