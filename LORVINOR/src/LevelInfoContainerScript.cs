/*
 * Keeps the settings for the next battle in one singleton: level numbers, the PvP opponent, enemy
 * pets, the team index and the navigation flags that map waypoints read. LoadBattleBundles loads
 * the field, background and pet asset bundles side by side, tracks each group in its own status
 * field, and has CheckCallBack report the combined outcome. SetLevelInfo and FeedingPreparation
 * need to run first, because the loads read the level numbers, team index and enemy list stored
 * here. UnloadBattleBundles later removes the field and background bundles named during loading.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LORVINOR.Base;
using FENREREN.Collections;

using LORVINOR.Services;
public class LevelInfoContainerScript : Singleton<LevelInfoContainerScript>
{
	public int mainLevel = 0;
	public int subLevel = 0;
	public bool shouldProceedNextLevel = false;
	public bool shouldLoadGamePreview = false;
	public GameObject mainLevelObjectPrefab;
	public GameObject subLevelObjectPrefab;
	public Vector3 mainLevelObjectPosition;
	public Vector3 subLevelObjectPosition;
	public List<Pet> enemyPetList;
	public string rewardPetName;
	public SpawnPool pool;
	public int selectedTeamIndex;
	public bool isPVP;
	public bool isBot;
	public Bot pvpBot;
	public int opponentRating;
	public bool isGoingToNewLevel;
	public bool shouldLoadSameLevel;
	private BundleStatus bgBundleStatus;
	private BundleStatus levelBundleStatus;
	private BundleStatus petBundleStatus;
	private int petsToLoad;
	public bool isComingFromPreviousGame;

	public string loadedFieldBundleName;
	string loadedFieldBGBundleName;

	public void LoadBattleBundles(bool loadLevel, bool loadBG, bool loadPets, System.Action<bool> callback)
	{
		// All three groups start as LOADING, and any group that is not requested is marked SUCCESS
		// at once so it cannot hold back the result.
		levelBundleStatus = BundleStatus.LOADING;
		bgBundleStatus = BundleStatus.LOADING;
		petBundleStatus = BundleStatus.LOADING;
		if (loadLevel)
		{
			LoadLevelBundle (delegate(string error) {
				if(string.IsNullOrEmpty(error))
				{
					levelBundleStatus = BundleStatus.SUCCESS;
					CheckCallBack(callback);
				}
				else
				{
					levelBundleStatus = BundleStatus.FAILED;
					CheckCallBack(callback);
				}
				});
		}
		else
		{
			levelBundleStatus = BundleStatus.SUCCESS;
		}
		if (loadBG)
		{
			LoadBGBundle (delegate(string error) {
				if(string.IsNullOrEmpty(error))
				{
					bgBundleStatus = BundleStatus.SUCCESS;
					CheckCallBack(callback);
				}
				else
				{
					bgBundleStatus = BundleStatus.FAILED;
					CheckCallBack(callback);
				}
			});
		}
		else
		{
			bgBundleStatus = BundleStatus.SUCCESS;
		}
		if (loadPets)
		{
			petsToLoad = 0;
			// Bundle names go into a set, so a bundle shared by the team and the enemies is loaded
			// only once.
			HashSet<string> bundlesToLoad = new HashSet<string>();
			
			List<object> teamEntitlements = LORVINOR.Base.Singleton<UserCustomData>.Instance.teamsList[LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.selectedTeamIndex] as List<object>;
			
			foreach (object entitlementCode in teamEntitlements)
			{
				Entitlement entitlement = CollectionCore.Instance.GetEntitlementById((string)entitlementCode);
				if (entitlement != null)
				{
					AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName);
					string resourceName = assetInfo.asset.GetCustom("Resource", null).ToString();
					// The bundle name is the part of the resource path after the first slash, so
					// "pets/fox" gives "fox". Without a slash, IndexOf returns -1 and the whole
					// string is kept.
					int charLoc = resourceName.IndexOf('/');
					string filename = resourceName.Substring(charLoc + 1, resourceName.Length - charLoc - 1);
					bundlesToLoad.Add(filename);
				}
			}
			
			foreach (Pet pet in enemyPetList)
			{
				string resourceName = pet.prefab;
				int charLoc = resourceName.IndexOf('/');
				string filename = resourceName.Substring(charLoc + 1, resourceName.Length - charLoc - 1);
				bundlesToLoad.Add(filename);
			}
			
			// petsToLoad counts down in each bundle callback. The pet group becomes SUCCESS only
			// when the last bundle returns and none has failed. A failure marks the group FAILED,
			// but the result is still held until every pet bundle has returned.
			petsToLoad = bundlesToLoad.Count;
			foreach (string filename in bundlesToLoad)
			{
				LoadBundle(filename, delegate(string error) {
					petsToLoad--;
					if(string.IsNullOrEmpty(error))
					{
						if(petsToLoad == 0 && petBundleStatus == BundleStatus.LOADING)
						{
							petBundleStatus = BundleStatus.SUCCESS;
							CheckCallBack(callback);
						}
						else if(petsToLoad == 0)
						{
							CheckCallBack(callback);
						}
					}
					else
					{
						petBundleStatus = BundleStatus.FAILED;
						if(petsToLoad == 0)
						{
							CheckCallBack(callback);
						}
					}
				});
			}
		}
		else
		{
			petBundleStatus = BundleStatus.SUCCESS;
		}
		// Reports straight away when every requested group is already settled; otherwise the load
		// callbacks report as their statuses change.
		CheckCallBack(callback);
	}
	/// <summary>
	/// Calls back true only when all three groups succeeded. It calls back false only when at least
	/// one group failed and neither of the others is still loading. While anything is pending it
	/// does nothing, which lets it be called after every status change.
	/// </summary>
	void CheckCallBack(System.Action<bool> callback)
	{
		if(levelBundleStatus == BundleStatus.SUCCESS && bgBundleStatus == BundleStatus.SUCCESS && petBundleStatus == BundleStatus.SUCCESS)
		{
			callback(true);
		}
		else if((levelBundleStatus == BundleStatus.FAILED && bgBundleStatus != BundleStatus.LOADING && petBundleStatus != BundleStatus.LOADING) ||
		   (bgBundleStatus == BundleStatus.FAILED && levelBundleStatus != BundleStatus.LOADING && petBundleStatus != BundleStatus.LOADING) ||
		   (petBundleStatus == BundleStatus.FAILED && levelBundleStatus != BundleStatus.LOADING && bgBundleStatus != BundleStatus.LOADING))
		{
			callback(false);
		}
	}

	#region Battle Resources
	/// <summary>
	/// Looks up the bundle's MD5 by bundle name in the asset bundle data table and passes it, with
	/// the path, to BundleManager. The error string is forwarded unchanged, and callers treat a
	/// null or empty error as success.
	/// </summary>
	void LoadBundle(string filename, System.Action<string> callback)
	{
		string name = BundleManager.GetBundleName(filename);
		string path = BundleManager.GetBundlePath(filename);

		AssetBundleDataInfo assetBundleInfo = Singleton<AssetBundleDataHandler>.Instance.assetBundleDataDict[name] as AssetBundleDataInfo;
		string assetBundleMD5 = assetBundleInfo.md5;

		Singleton<BundleManager>.Instance.LoadAssetBundle(
			path, assetBundleMD5, 
			delegate(string err, AssetBundle _assetBundle) 
			{
				DLog.Log("bundle done: " + err);
				callback(err);
		}, null);
	}
	public void LoadLevelBundle(System.Action<string> callback)
	{
		SubLevel level = LevelDataManager.Instance.GetSubLevel(LevelInfoContainerScript.Instance.mainLevel, LevelInfoContainerScript.Instance.subLevel);
		// Random.Range with int arguments excludes the upper bound, so three fields give index 0,
		// 1 or 2. The chosen name is kept for UnloadBattleBundles.
		int randomIndex = UnityEngine.Random.Range(0, level.fields.Length);
		loadedFieldBundleName = level.fields[randomIndex];
		LoadBundle(loadedFieldBundleName,callback);
	}
	public void LoadBGBundle(System.Action<string> callback)
	{
		SubLevel level = LevelDataManager.Instance.GetSubLevel(LevelInfoContainerScript.Instance.mainLevel, LevelInfoContainerScript.Instance.subLevel);
		loadedFieldBGBundleName = level.background;
		LoadBundle(loadedFieldBGBundleName,callback);
	}
	#endregion

	/// <summary>
	/// An opponent rating of 0, which is also the default, is replaced with
	/// PVPStats.DEFAULT_RATING.
	/// </summary>
	public void SetLevelInfo(int _mainLevel, int _subLevel, bool _isPVP, Bot _pvpBot, int _opponentRating = 0)
	{
		isPVP = _isPVP;
		pvpBot = _pvpBot;
		mainLevel = _mainLevel;
		subLevel = _subLevel;
		opponentRating = _opponentRating == 0 ? PVPStats.DEFAULT_RATING : _opponentRating;
	}

	/// <summary>
	/// Omitted arguments reset shouldLoadGamePreview and shouldLoadSameLevel to false, so each call
	/// sets all three flags.
	/// </summary>
	public void SetShouldProceedNextLevel(bool _shouldProceedNextLevel, bool _shouldLoadGamePreview = false, bool _shouldLoadSameLevel = false)
	{
		shouldProceedNextLevel = _shouldProceedNextLevel;
		shouldLoadGamePreview = _shouldLoadGamePreview;
		shouldLoadSameLevel = _shouldLoadSameLevel;
	}
	
	public void SetMainLevelObjectAndPosition(GameObject prefab, Vector3 pos)
	{
		mainLevelObjectPrefab = prefab;
		mainLevelObjectPosition = pos;
	}
	
	public void SetSubLevelObjectAndPosition(GameObject prefab, Vector3 pos)
	{
		subLevelObjectPrefab = prefab;
		subLevelObjectPosition = pos;
	}
	
	/// <summary>
	/// LoadBattleBundles reads the enemy list stored here to choose pet bundles, together with the
	/// team index read through the singleton.
	/// </summary>
	public void FeedingPreparation(List<Pet> _list, string _rewardPetName, SpawnPool _pool, int _selectedTeamIndex)
	{
		enemyPetList = _list;
		rewardPetName = _rewardPetName;
		selectedTeamIndex = _selectedTeamIndex;
		pool = _pool;
	}
	/// <summary>
	/// Only the field and background names are recorded, so only those two bundles are removed. It
	/// depends on LoadLevelBundle and LoadBGBundle having set the names first.
	/// </summary>
	public void UnloadBattleBundles()
	{
		string path = BundleManager.GetBundlePath(loadedFieldBundleName);
		BundleManager.Instance.RemoveBundle(path);
		path = BundleManager.GetBundlePath(loadedFieldBGBundleName);
		BundleManager.Instance.RemoveBundle(path);
	}

	void OnDestroy()
	{
		mainLevelObjectPrefab = null;
		subLevelObjectPrefab = null;
	}
}
