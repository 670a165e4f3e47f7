using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Collections;
using LORVINOR.Base;
using UnityEngine;

/// <summary>
/// The player's game data. It lives in the FENREREN profile custom data under the keys of
/// GetAllData (saved by UserCore.UpdateCustomData); progress and unlocked pets are mirrored to the
/// BaaS user record, PVP stats live only in the BaaS PVP record.
/// A team is a List of 3 entitlement ids, "yet" marking an empty slot.
/// </summary>
public class UserCustomData : Singleton<UserCustomData>
{
    private const string EMPTY_SLOT = "yet";

    public List<object> teamsList = new List<object>();
    public int petInventorySpace = 20;
    public int maxPetInventorySpace = 100;
    public List<object> unlockedAssetInfoNames = new List<object>();
    // SubLevel.resource -> stars (0-3)
    public Dictionary<string, object> ratingsDictionary = new Dictionary<string, object>();
    public string screenName = "Guest";
    public bool isGuest = true;
    public bool allLevelFinished = false;
    public PVPStats playerPVPStats = new PVPStats();
    // BaaS "User" record of this player ("objectId", "level", "sublevel", "Pets", "Tutorials").
    public Dictionary<string, object> userBaaSData;

    // The next playable level; main 0 / sub 1 is the tutorial level.
    private int mainProgressLevel = 0;
    private int subProgressLevel = 1;
    // The user whose profile SetCustomData read last: the data above is that user's.
    private string dataUserId;
    private bool saveAsked;

    /// <summary>
    /// Raised by SetCustomData once the data is read and, for a player without teams, the default
    /// team is made.
    /// </summary>
    public event Action OnDefaultTeamCreated;

    public Dictionary<string, object> GetAllData()
    {
        // Starts from the profile's own custom data so keys written by others (e.g. "enabled") stay.
        Dictionary<string, object> data = UserCore.Instance.mUser.Profiles.Current.GetAllCustom();
        data["teamsList"] = teamsList;
        data["petInventorySpace"] = petInventorySpace;
        data["maxPetInventorySpace"] = maxPetInventorySpace;
        data["unlockedAssetInfoNames"] = unlockedAssetInfoNames;
        data["ratingsDictionary"] = ratingsDictionary;
        data["mainProgressLevel"] = mainProgressLevel;
        data["subProgressLevel"] = subProgressLevel;
        data["screenName"] = screenName;
        data["isGuest"] = isGuest;
        data["allLevelFinished"] = allLevelFinished;
        return data;
    }

    /// <summary>
    /// Reads the current profile's custom data. A player with no team gets one made of three owned
    /// pets and two empty ones, the three teams the team screens page through (entitlements are
    /// loaded for it), and saved; OnDefaultTeamCreated follows in every case.
    /// </summary>
    public void SetCustomData()
    {
        var profile = UserCore.Instance.mUser.Profiles.Current;
        dataUserId = UserCore.Instance.mUser.UserId;
        BaaSManager.Instance.OnCreateUser -= WriteToNewRecord;
        BaaSManager.Instance.OnCreateUser += WriteToNewRecord;
        teamsList = (profile.GetCustom("teamsList") as List<object>) ?? new List<object>();
        petInventorySpace = Convert.ToInt32(profile.GetCustom("petInventorySpace", petInventorySpace));
        maxPetInventorySpace = Convert.ToInt32(profile.GetCustom("maxPetInventorySpace", maxPetInventorySpace));
        unlockedAssetInfoNames = (profile.GetCustom("unlockedAssetInfoNames") as List<object>) ?? new List<object>();
        ratingsDictionary = (profile.GetCustom("ratingsDictionary") as Dictionary<string, object>) ?? new Dictionary<string, object>();
        mainProgressLevel = Convert.ToInt32(profile.GetCustom("mainProgressLevel", 0));
        subProgressLevel = Convert.ToInt32(profile.GetCustom("subProgressLevel", 1));
        screenName = (string)profile.GetCustom("screenName", screenName);
        isGuest = Convert.ToBoolean(profile.GetCustom("isGuest", true));
        allLevelFinished = Convert.ToBoolean(profile.GetCustom("allLevelFinished", false));

        if (teamsList.Count > 0)
        {
            RaiseDefaultTeamCreated();
            return;
        }
        CollectionCore.Instance.OnLoadAllEntitlements -= CreateDefaultTeam;
        CollectionCore.Instance.OnLoadAllEntitlements += CreateDefaultTeam;
        CollectionCore.Instance.RefreshEntitlements();
    }

    private void CreateDefaultTeam()
    {
        CollectionCore.Instance.OnLoadAllEntitlements -= CreateDefaultTeam;
        List<object> team = new List<object>();
        foreach (Entitlement entitlement in CollectionCore.Instance.GetAllEntitlements().Values)
        {
            AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName);
            if (team.Count < 3 && assetInfo != null && assetInfo.asset.AssetType == "Pets")
            {
                team.Add(entitlement.Id);
            }
        }
        // Without three pets there is no default team; the team screens then make an empty one.
        if (teamsList.Count == 0 && team.Count == 3)
        {
            teamsList.Add(team);
            CreateEmptyTeam();
            CreateEmptyTeam();
            UserCore.Instance.UpdateCustomData(false);
        }
        RaiseDefaultTeamCreated();
    }

    private void RaiseDefaultTeamCreated()
    {
        if (OnDefaultTeamCreated != null)
        {
            OnDefaultTeamCreated();
        }
    }

    /// <summary>
    /// A new BaaS user record (CreateUserById: ids and name) gets this player's level, unlocked pets and
    /// tutorials at once, as a Facebook login on another device reads them all from it.
    /// </summary>
    private void WriteToNewRecord(Dictionary<string, object> record)
    {
        if (record == null)
        {
            return;
        }
        string objectId = record["objectId"].ToString();
        BaaSManager.Instance.UpdateUserProgression(objectId, mainProgressLevel.ToString(), subProgressLevel.ToString());
        BaaSManager.Instance.UpdateUserUnlockedPets(objectId, unlockedAssetInfoNames);
        List<object> tutorials = new List<object>();
        foreach (Tutorial_Parent tutorial in TutorialDataManager.Instance.tutorialData)
        {
            tutorials.Add(tutorial.parentObject + "," + CustomPlayerPrefs.GetTutorial("tutorial_" + tutorial.parentObject));
        }
        BaaSManager.Instance.UpdateTutorialProgression(objectId, tutorials);
    }

    public void CreateEmptyTeam()
    {
        teamsList.Add(new List<object> { EMPTY_SLOT, EMPTY_SLOT, EMPTY_SLOT });
    }

    /// <summary>
    /// Sets one slot, adding empty teams and slots up to it. Saved with the teams on leaving the collection.
    /// </summary>
    public void UpdateTeamsList(int teamIndex, int slotIndex, string entitlementId)
    {
        while (teamsList.Count <= teamIndex)
        {
            CreateEmptyTeam();
        }
        List<object> team = (List<object>)teamsList[teamIndex];
        while (team.Count <= slotIndex)
        {
            team.Add(EMPTY_SLOT);
        }
        team[slotIndex] = entitlementId;
    }

    public int GetMainProgressLevel()
    {
        return mainProgressLevel;
    }

    public int GetSubProgressLevel()
    {
        return subProgressLevel;
    }

    public void SetProgressionLevelDictionary(int mainLevel, int subLevel, bool save)
    {
        mainProgressLevel = mainLevel;
        subProgressLevel = subLevel;
        if (save)
        {
            Save();
            if (userBaaSData != null)
            {
                BaaSManager.Instance.UpdateUserProgression(userBaaSData["objectId"].ToString(), mainLevel.ToString(), subLevel.ToString());
            }
        }
    }

    /// <summary>
    /// Keeps the best rating of the level.
    /// </summary>
    public void UpdateRating(string resource, int stars)
    {
        if (!ratingsDictionary.ContainsKey(resource) || Convert.ToInt32(ratingsDictionary[resource]) < stars)
        {
            ratingsDictionary[resource] = stars;
            Save();
        }
    }

    public void IncreasePetInventoryLimit(int count, bool save)
    {
        petInventorySpace = Mathf.Min(petInventorySpace + count, maxPetInventorySpace);
        if (save)
        {
            Save();
        }
    }

    /// <summary>
    /// Adds the asset names of all owned entitlements; saves (profile and BaaS "Pets") only when one was new.
    /// </summary>
    public void UpdateUnlockedAssetInfoNames(bool save)
    {
        bool added = false;
        foreach (Entitlement entitlement in CollectionCore.Instance.GetAllEntitlements().Values)
        {
            if (!unlockedAssetInfoNames.Contains(entitlement.AssetName))
            {
                unlockedAssetInfoNames.Add(entitlement.AssetName);
                added = true;
            }
        }
        if (added && save)
        {
            Save();
            if (userBaaSData != null)
            {
                BaaSManager.Instance.UpdateUserUnlockedPets(userBaaSData["objectId"].ToString(), unlockedAssetInfoNames);
            }
        }
    }

    /// <summary>
    /// Adds the names kept in the BaaS user record ("Pets").
    /// </summary>
    public void UpdateUnlockedAssetInfoNames(List<object> names)
    {
        if (names == null)
        {
            return;
        }
        foreach (object name in names)
        {
            if (!unlockedAssetInfoNames.Contains(name.ToString()))
            {
                unlockedAssetInfoNames.Add(name.ToString());
            }
        }
    }

    public void SetScreenName(string name, bool save)
    {
        screenName = name;
        if (save)
        {
            Save();
        }
    }

    public void SetGuest(bool guest, bool save)
    {
        isGuest = guest;
        if (save)
        {
            Save();
        }
    }

    public void SetAllLevelFinished(bool finished)
    {
        allLevelFinished = finished;
        Save();
    }

    public void UpdatePVPStats()
    {
        BaaSManager.Instance.UpdatePVPData(UserCore.Instance.mUser.UserId, playerPVPStats);
    }

    /// <summary>
    /// The profile takes the data at once (SetCustomData may read it again in the same frame); the server gets it
    /// at the end of the frame, once for all that changed in it, as two saves sent together may land in either
    /// order and leave the older data. After a switch of user, until SetCustomData reads the new profile, the
    /// data is the previous user's and is not saved over it.
    /// </summary>
    private void Save()
    {
        if (dataUserId != UserCore.Instance.mUser.UserId)
        {
            return;
        }
        UserCore.Instance.mUser.Profiles.Current.SetAllCustom(GetAllData());
        if (!saveAsked)
        {
            saveAsked = true;
            StartCoroutine(SaveAtEndOfFrame());
        }
    }

    private IEnumerator SaveAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        saveAsked = false;
        if (dataUserId == UserCore.Instance.mUser.UserId)
        {
            UserCore.Instance.UpdateCustomData(false);
        }
    }
}
