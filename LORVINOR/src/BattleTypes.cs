using System;
using System.Collections.Generic;
using UnityEngine;

// Small data types and enums of the battle, matchmaking and battle tutorial.

/// <summary>
/// One shot's result queued for PVEBattleResultManager: who attacked and with what.
/// </summary>
public class BattleEvent
{
    public string playerId;
    public int attackPower;
    public int defPower;
}

/// <summary>
/// One stop of a field's intro camera path (set in the SlingGameField prefabs).
/// </summary>
[Serializable]
public class CameraPoints
{
    public Vector3 startPos;
    public Vector3 direction;
    public float size;
    public float time;
}

/// <summary>
/// A passive skill's condition: the Pet field reqKey compared with reqValue.
/// </summary>
public class SkillRequirement
{
    public string reqKey;
    public string comparator;
    public string reqValue;
}

public class PVPPlayer
{
    public bool isBot;
    public List<Pet> pets = new List<Pet>();
    public string playerName;
}

// Sent by name in the Photon player properties.
public enum PlayerStatus { NONE, JOINED, LOADING, LOADED }

// Names equal the assets' "affinity" values; in this cycle each one is strong against the next.
public enum Affinity { Fire, Water, Earth, Air }

public enum AffinityResult { Same, WeakAgainst, StrongAgainst, Neutral }

public enum FeedType { Attack, Defense, Health, Skill }

public enum FIELD_TUTORIAL_STATE
{
    NONE, WELCOME, GOAL, SLING, SLING_RELEASE, GET_RED, GOT_RED, ATTACKING, OW, GET_BLUE, GOT_BLUE, DEFENDING,
    SHIELD_OW, GET_SPECIAL, GOT_SPECIAL, TAP_SPECIAL, TAPPED_SPECIAL, GET_SWIPE, GOT_SWIPE, SWIPE, DONE
}

// Battle tutorial stages, in order; the stage indexes SlingGameField.tutorialRounds.
public enum FIELD_SPAWN_STATE { RED, BLUE, SPECIAL, SWIPE }

public enum MeterTextStyle { valueOverMax }
