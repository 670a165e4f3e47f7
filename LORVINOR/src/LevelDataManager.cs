using System;
using System.Collections.Generic;
using LORVINOR.Base;
using UnityEngine;

/// <summary>
/// PVE level data from the CDN levels file: { "mainLevels": [ MainLevel, ... ] }. Levels are
/// found by their requirement numbers, which are also the progress numbers (main 0 / sub 1 is the
/// tutorial level).
/// </summary>
[Prefab("LevelDataManager")]
public class LevelDataManager : Singleton<LevelDataManager>
{
    public List<MainLevel> mainLevels = new List<MainLevel>();

    void Awake()
    {
        if (GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject, "LevelDataManager"))
        {
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Replaces the levels with those of the file.
    /// </summary>
    public void LoadLevelData(Dictionary<string, object> dict)
    {
        mainLevels.Clear();
        foreach (object mainLevel in (List<object>)dict["mainLevels"])
        {
            mainLevels.Add(new MainLevel((Dictionary<string, object>)mainLevel));
        }
    }

    /// <summary>
    /// Null if no main level has this requirement.
    /// </summary>
    public MainLevel GetMainLevel(int requirement)
    {
        return mainLevels.Find(level => level.requirement == requirement);
    }

    public SubLevel GetSubLevel(int mainRequirement, int subRequirement)
    {
        MainLevel mainLevel = GetMainLevel(mainRequirement);
        return mainLevel == null ? null : mainLevel.subLevels.Find(level => level.requirement == subRequirement);
    }

    internal static string[] ToStrings(object list)
    {
        return ((List<object>)list).ConvertAll(item => item.ToString()).ToArray();
    }
}

public class MainLevel
{
    public string name;
    public int requirement;
    public List<SubLevel> subLevels = new List<SubLevel>();

    public MainLevel(Dictionary<string, object> data)
    {
        name = (string)data["name"];
        requirement = Convert.ToInt32(data["requirement"]);
        foreach (object subLevel in (List<object>)data["subLevels"])
        {
            subLevels.Add(new SubLevel((Dictionary<string, object>)subLevel));
        }
    }
}

public class SubLevel
{
    public string name;
    public int requirement;
    // Key of the level's stars in UserCustomData.ratingsDictionary.
    public string resource;
    // Bundle (and asset) names of the backdrop and of the SlingGameField prefabs.
    public string background;
    public string[] fields;
    // One pool is rolled by poolChance out of totalPoolChance.
    public List<SpawnPool> pools = new List<SpawnPool>();
    public float totalPoolChance;
    public int standardCurrencyReward;
    public int premiumCurrencyReward;
    public int heartReward;
    public int standardCurrencyLostReward;

    public SubLevel(Dictionary<string, object> data)
    {
        name = (string)data["name"];
        requirement = Convert.ToInt32(data["requirement"]);
        resource = (string)data["resource"];
        background = (string)data["background"];
        fields = LevelDataManager.ToStrings(data["fields"]);
        foreach (object pool in (List<object>)data["pools"])
        {
            pools.Add(new SpawnPool((Dictionary<string, object>)pool));
            totalPoolChance += pools[pools.Count - 1].poolChance;
        }
        standardCurrencyReward = Convert.ToInt32(data["standardCurrencyReward"]);
        premiumCurrencyReward = Convert.ToInt32(data["premiumCurrencyReward"]);
        heartReward = Convert.ToInt32(data["heartReward"]);
        standardCurrencyLostReward = Convert.ToInt32(data["standardCurrencyLostReward"]);
    }
}

/// <summary>
/// A level's possible line-up: enemy pets, reward pets and the enemy AI tuning.
/// </summary>
public class SpawnPool
{
    public float poolChance;
    public string[] pets;
    public string[] enemies;
    public string stage_name;
    // Multipliers of the enemy's attack and of half its max health (shield).
    public float minAttackMultiplier;
    public float maxAttackMultiplier;
    public float minDef;
    public float maxDef;
    public float attackSpeed;
    public float attackSpeedVariance;

    public SpawnPool(Dictionary<string, object> data)
    {
        poolChance = Convert.ToSingle(data["poolChance"]);
        pets = LevelDataManager.ToStrings(data["pets"]);
        enemies = LevelDataManager.ToStrings(data["enemies"]);
        stage_name = (string)data["stage_name"];
        minAttackMultiplier = Convert.ToSingle(data["minAttackMultiplier"]);
        maxAttackMultiplier = Convert.ToSingle(data["maxAttackMultiplier"]);
        minDef = Convert.ToSingle(data["minDef"]);
        maxDef = Convert.ToSingle(data["maxDef"]);
        attackSpeed = Convert.ToSingle(data["attackSpeed"]);
        attackSpeedVariance = Convert.ToSingle(data["attackSpeedVariance"]);
    }
}
