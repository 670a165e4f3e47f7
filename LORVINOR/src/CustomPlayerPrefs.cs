/*
 * Wraps PlayerPrefs with typed accessors for settings and progress flags. Booleans are stored as 1
 * or 0, and any nonzero value reads back as true. When a key is absent, the audio and push flags
 * default to true, the launch and first-level flags to false, and the integer settings to 0.
 * Tutorial and announcement entries use caller-supplied strings as keys.
 */
using UnityEngine;

public static class CustomPlayerPrefs {

	static CustomPlayerPrefs() 
	{
	}

	public static void DeleteAllPlayerPrefs()
	{
		// Clears every PlayerPrefs key, not only the ones defined here.
		PlayerPrefs.DeleteAll();
	}

	public static bool BGMEnabled
	{
		get
		{
			return PlayerPrefs.GetInt("bgm enabled", 1) == 0 ? false : true;
		}
		set
		{
			PlayerPrefs.SetInt("bgm enabled", value ? 1 : 0);
		}
	}

	public static bool SFXEnabled
	{
		get
		{
			return PlayerPrefs.GetInt("sfx enabled", 1) == 0 ? false : true;
		}
		set
		{
			PlayerPrefs.SetInt("sfx enabled", value ? 1 : 0);
		}
	}

	public static bool PushEnabled
	{
		get
		{
			return PlayerPrefs.GetInt("push enabled", 1) == 0 ? false : true;
		}
		set
		{
			PlayerPrefs.SetInt("push enabled", value ? 1 : 0);
		}
	}

	public static int CollectionToggle
	{
		get
		{
			return PlayerPrefs.GetInt("collectionToggle", 0);
		}
		set
		{
			PlayerPrefs.SetInt("collectionToggle", value);
		}
	}

	public static int CollectionOrder
	{
		get
		{
			return PlayerPrefs.GetInt("CollectionOrder", 0);
		}
		set
		{
			PlayerPrefs.SetInt("CollectionOrder", value);
		}
	}

	public static int CollectionAffinity
	{
		get
		{
			return PlayerPrefs.GetInt("CollectionAffinity", 0);
		}
		set
		{
			PlayerPrefs.SetInt("CollectionAffinity", value);
		}
	}

	public static bool IsReturningLaunch
	{
		get
		{
			return PlayerPrefs.GetInt("IsReturningLaunch", 0) == 0 ? false : true;
		}
		set
		{
			PlayerPrefs.SetInt("IsReturningLaunch", value ? 1 : 0);
		}
	}

	public static bool IsFirstLevelPlayed
	{
		get
		{
			return PlayerPrefs.GetInt("IsFirstLevelPlayed", 0) == 0 ? false : true;
		}
		set
		{
			PlayerPrefs.SetInt("IsFirstLevelPlayed", value ? 1 : 0);
		}
	}

    public static void SetTutorial(string parentObjectName, int childIndex)
    {
        // The object name itself is the key, so it shares the key space with every other entry in
        // PlayerPrefs.
        PlayerPrefs.SetInt(parentObjectName, childIndex);
    }

    public static int GetTutorial(string parentObjectName)
    {
        return PlayerPrefs.GetInt(parentObjectName,0);
    }

	public static void SetAnnouncementDisabledTime(string announcementUrl, System.DateTime time)
	{
		// Stores the time through DateTime.ToString, which follows the current culture, so readers
		// must parse it with that culture.
		PlayerPrefs.SetString(announcementUrl, time.ToString());
	}

	public static string GetAnnouncementDisabledTime(string announcementUrl)
	{
		// Returns null when no time has been stored under this key.
		return PlayerPrefs.GetString(announcementUrl, null);
	}

	public static void SetAnnouncementViewCount(string announcementUrl)
	{
		// Read-then-write increment: a key never seen counts as 0, so the first call stores 1
		// under announcementUrl + "_count".
		int viewCount = GetAnnouncementViewCount(announcementUrl);
		PlayerPrefs.SetInt(announcementUrl + "_count", viewCount + 1);
	}

	public static int GetAnnouncementViewCount(string announcementUrl)
	{
		return PlayerPrefs.GetInt(announcementUrl + "_count", 0);
	}
}
