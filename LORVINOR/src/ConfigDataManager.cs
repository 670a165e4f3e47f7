using System;
using System.Collections.Generic;
using FENREREN.Collections;
using FENREREN.Core;
using LORVINOR.Base;
using UnityEngine;
using FENREREN.Lib.JsonUtil;

[Prefab("ConfigDataManager")]
public class ConfigDataManager : Singleton<ConfigDataManager>
{
    // json file that storing the common configuration
    public TextAsset localConfigFile;

    // store the configuration, which can be local or global one
    // if using old value, be care of type casting, otherwize exception would raise
    private Dictionary<string, object> configData;

    #region Unity Func

    void Awake()
    {

        #region Reset Config Data Manager
		// A second copy of this manager is dropped here, so only the first instance survives scene
		// loads and keeps its config.
		if ( GameObjectRemoveHelper.FindAndRemoveGameObject(gameObject, "ConfigDataManager") == true )
		{
			return;
		}

        // Keeps the config alive across scene changes.
        DontDestroyOnLoad(gameObject);
        #endregion

        DLog.Log("Config Data Manager On", DLogColor.YELLOW);
        configData = new Dictionary<string, object>();
    }

    #endregion

    //Shoud load Local Config before step in scene
    //In another word, before file downloaded from Global Config
    public void LoadLocalConfig()
    {
        string jsonString = localConfigFile.text;
        Dictionary<string, object> jsonLoad = JsonUtil.Deserialize(jsonString);
        Dictionary<string, object> jsonForInitial = jsonLoad["properties"] as Dictionary<string, object>;
        foreach (KeyValuePair<string, object> pair in jsonForInitial)
        {
            // Add throws on a duplicate key, so calling this twice on the same instance fails; it
            // must run once, before the global merge.
            configData.Add(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// Global values override local ones with the same key; new keys are added, except the two
    /// module routing keys, which are kept only if the local file already had them.
    /// </summary>
    public void LoadGlobalConfig(Dictionary<string, object> dict)
    {
        foreach(KeyValuePair<string, object> pair in dict)
        {
            if(configData.ContainsKey(pair.Key))
            {
                configData[pair.Key] = pair.Value;
            }
            else if( pair.Key != "controlModuleName" && pair.Key != "parseFunctionName" )
            {
                configData.Add(pair.Key, pair.Value);
            }
        }
    }

    /// <summary>
    /// return the most updated value
    /// if the key does not exist in configData, defaultVal is returned
    /// </summary>
    public object GetConfigValue(string key, object defaultVal = null)
    {
        // Values keep whatever type the JSON parser gave them, so a cast by the caller can throw
        // if the remote type differs from the local one.
        if (configData.ContainsKey(key))
        {
            return configData[key];
        }
        else
        {
            return defaultVal;
        }
    }
}
