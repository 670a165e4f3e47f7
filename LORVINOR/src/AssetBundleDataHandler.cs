/*
 * Keeps one record per asset bundle, with its expected md5 and a preload flag, then downloads the
 * preload bundles that are missing or out of date and signals when all of them have a result.
 * ParseVersionData and ParsePreloadData both merge into assetBundleDataDict by bundle name, so
 * either can run first, but DownloadPreloadAssets reads md5 and preload from that dictionary and
 * needs both to have run. Each queued download gets an entry in pendingDownloadFileDict, and the
 * callback passed with the download updates that entry. CheckPendingDownloads then reports
 * progress and sets a flag. Update turns that flag into one OnPreDownloadDone call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORVINOR.Services;
using LORVINOR.Base;
using FENREREN.Collections;
using UnityEngine;

/// <summary>
/// One bundle's record: bundleName is also its key in assetBundleDataDict, md5 stays null until
/// version data supplies it, and preload stays false until preload data lists the bundle.
/// </summary>
public class AssetBundleDataInfo
{
	public string									bundleName;
	public string									md5;
	public bool										preload;

	public AssetBundleDataInfo(string _bundleName)
	{
		bundleName									= _bundleName;

		preload										= false;
	}
}

[Prefab("AssetBundleDataHandler")]
public class AssetBundleDataHandler														: Singleton<AssetBundleDataHandler>
{
	/// <summary>
	/// Set by CheckPendingDownloads once nothing is still waiting; Update clears it and fires
	/// OnPreDownloadDone, so that callback runs from Update and not inside the download callback.
	/// </summary>
	private bool																		triggerOnFileLoaded;

	public System.Action																OnPreDownloadDone;


	/// <summary>
	/// Receives the total number of files queued and the number of entries still in
	/// pendingDownloadFileDict; failed downloads stay in the dictionary, so the second number
	/// counts them too.
	/// </summary>
	public event System.Action<int, int>												OnUpdateDownloadProgress;

	public Dictionary<string, AssetBundleDataInfo>										assetBundleDataDict
	{
		get;
		private set;
	}

  	/// <summary>
  	/// Maps bundle name to download status: string.Empty means still waiting, and any other text is
  	/// the error from a failed download; successful downloads are removed.
  	/// </summary>
  	private Dictionary<string, string>													pendingDownloadFileDict						= new Dictionary<string, string>();

	/// <summary>
	/// Taken once, after queuing, as the pending count; it serves as the fixed total in every
	/// progress report.
	/// </summary>
	private int																			totalDownladableFileCount					= 0;



	private void Awake()
	{
		assetBundleDataDict															= new Dictionary<string, AssetBundleDataInfo>();

		DontDestroyOnLoad(gameObject);
	}

	private void Update()
	{
		if(triggerOnFileLoaded)
		{
			triggerOnFileLoaded														= false;

			if(OnPreDownloadDone != null)
			{
				OnPreDownloadDone();
			}
		}
	}



	public Dictionary<string, AssetBundleDataInfo> ParseData(Asset versionData, Asset preloadData)
	{
		if( (versionData == null) || (preloadData == null) )
		{
			return null;
		}

		Dictionary<string, AssetBundleDataInfo>										result						= new Dictionary<string, AssetBundleDataInfo>();

		return result;
	}

	/// <summary>
	/// Expects an "assets" list whose items each hold "name" and "md5" strings. A known bundle
	/// keeps its preload flag and gets the new md5, and an unknown name becomes a new entry with
	/// preload false. A null or empty dictionary is ignored, but a missing "assets" key or a
	/// non-string value throws.
	/// </summary>
	public void ParseVersionData(Dictionary<string, object> versionDataDict)
	{
		if( (versionDataDict == null) || (versionDataDict.Count == 0) )
		{
			return;
		}

		List<object> versionDataList = versionDataDict["assets"] as List<object>;

		for(int i = 0; i < versionDataList.Count; i ++)
		{
			Dictionary<string, object> elem = versionDataList[i] as Dictionary<string, object>;
			string _keyString = (string)elem["name"];
			string _valueString = (string)elem["md5"];

			if(assetBundleDataDict.ContainsKey(_keyString))
			{
				AssetBundleDataInfo _dataInfo = assetBundleDataDict[_keyString];
				
				_dataInfo.md5		                = _valueString;
				
				assetBundleDataDict[_dataInfo.bundleName] = _dataInfo;
			}
			else
			{
				AssetBundleDataInfo _dataInfo   = new AssetBundleDataInfo(_keyString);

				_dataInfo.md5		            = _valueString;

				assetBundleDataDict[_dataInfo.bundleName] = _dataInfo;
			}
		}
	}

	/// <summary>
	/// Same input shape as the version data, but only "name" is read. Each listed bundle is flagged
	/// for preload, and a bundle not seen before is created with a null md5 until version data
	/// fills it.
	/// </summary>
	public void ParsePreloadData(Dictionary<string, object> preloadDataDict)
	{
		if( (preloadDataDict == null) || (preloadDataDict.Count == 0) )
		{
			return;
		}

		List<object> preloadDataList = preloadDataDict["assets"] as List<object>;

		for(int i = 0; i < preloadDataList.Count; i ++)
		{
			Dictionary<string, object> elem = preloadDataList[i] as Dictionary<string, object>;
			string _keyString = (string)elem["name"];

			if(assetBundleDataDict.ContainsKey(_keyString))
			{
				AssetBundleDataInfo _dataInfo       = assetBundleDataDict[_keyString];
				
				_dataInfo.preload		            = true;
				
				assetBundleDataDict[_keyString]     = _dataInfo;
			}
			else
			{
				AssetBundleDataInfo _dataInfo       = new AssetBundleDataInfo(_keyString);

				_dataInfo.preload		            = true;

				assetBundleDataDict[_keyString]     = _dataInfo;
			}
		}
	}

	/// <summary>
	/// Queues a download for each preload bundle that is absent under
	/// persistentDataPath/AssetBundles/&lt;platform&gt;/ or whose recorded version differs from its
	/// md5. Each name is marked pending before its download starts, so the callback finds the
	/// entry. CheckPendingDownloads runs once after the loop, so when nothing needs downloading the
	/// done flag is set right away.
	/// </summary>
	public void DownloadPreloadAssets()
	{
		foreach(KeyValuePair<string, AssetBundleDataInfo> entry in assetBundleDataDict)
		{
			var key = entry.Key;
			var dataInfo = entry.Value;

			// The platform name is lowercased here and in DownloadAssetBundle, so the local folder
			// checked matches the one the download path uses.
			string fileFolderPath   = Path.Combine(Application.persistentDataPath, "AssetBundles/" + AppConfig.Platform.ToLower() + "/");
			string localFullPath    = (fileFolderPath + key);

			// Files to download will go into pending downloads
			if (dataInfo.preload)
			{
				if (!File.Exists(localFullPath)) 
				{
					pendingDownloadFileDict[key] = string.Empty;
					DownloadAssetBundle(key, dataInfo.md5);
				}
				else if (!CheckLocalFileVersion(dataInfo, localFullPath)) 
				{
					pendingDownloadFileDict[key] = string.Empty;
					DownloadAssetBundle(key, dataInfo.md5);
				}
			}
		}

		totalDownladableFileCount						= pendingDownloadFileDict.Count;

		CheckPendingDownloads();
	}

	/// <summary>
	/// In the Windows editor, a file that exists counts as current. On other platforms, the text
	/// PlayerPrefs holds under the full local path must equal the expected md5 exactly.
	/// </summary>
	private bool CheckLocalFileVersion(AssetBundleDataInfo dataInfo, string localFullPath)
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
		{
			return File.Exists(localFullPath);
		}


		bool			isUpToDate											= false;

		string _localFileVersion = PlayerPrefs.GetString(localFullPath);

		if (string.Equals(_localFileVersion, dataInfo.md5) ) 
		{
			isUpToDate = true;
		}

		return isUpToDate;
	}

	/// <summary>
	/// Runs once per finished download. Success removes the entry, and failure stores the error
	/// text, which leaves the file pending but resolved. A name that is not pending is ignored, but
	/// progress is still reported.
	/// </summary>
	private void DoneCallback(string fileName, string error)
	{
		Debug.Log ("AssetBundleDataHandler -> Download Done: " + fileName + ", " + error);
		if (pendingDownloadFileDict.ContainsKey (fileName)) 
		{
			if (string.IsNullOrEmpty (error)) 
			{
				pendingDownloadFileDict.Remove (fileName);
			} 
            else 
            {
				pendingDownloadFileDict [fileName] = error;		
			}
		}
		CheckPendingDownloads ();
	}

	/// <summary>
	/// Requests CDNUrl/&lt;CDN version&gt; plus the relative
	/// /AssetBundles/&lt;platform&gt;/&lt;name&gt; path, with the md5 as the version text and
	/// DoneCallback for completion.
	/// </summary>
	private void DownloadAssetBundle(string bundleName, string versionText)
	{
        string baseurlWithVersion   = AppConfig.CDNUrl + "/" + AppController.Instance.CDN_VERSION;
        string base_rel_path        = "/AssetBundles/" + AppConfig.Platform.ToLower() + "/" + bundleName;
		string abs_file_path        = Path.Combine(Application.persistentDataPath, base_rel_path);
        string remotePath           = string.Empty;

		BundleManager.Instance.bundleFileHandler.DownloadBundle (baseurlWithVersion, base_rel_path, versionText, DoneCallback);
	}

	/// <summary>
	/// Reports progress first, then sets the done flag when no entries remain or every remaining
	/// entry holds an error, so failures still end the wait. Example: 3 queued, 2 succeed and 1
	/// fails gives progress (3, 1), and the flag is set.
	/// </summary>
	protected void CheckPendingDownloads()
	{
		if(OnUpdateDownloadProgress != null)
		{
			OnUpdateDownloadProgress(totalDownladableFileCount, pendingDownloadFileDict.Count);
		}

		if (pendingDownloadFileDict.Count == 0) 
		{
			triggerOnFileLoaded = true;
		}
		else 
		{
			bool allFilesHaveResult = true;
			foreach(KeyValuePair<string,string> item in pendingDownloadFileDict){
				string result = item.Value;
				if (string.IsNullOrEmpty (result)) {
					allFilesHaveResult = false;
				}
			}
			if (allFilesHaveResult) {
				triggerOnFileLoaded = true;
			}
		}
	}

	/// <summary>
	/// Logs every entry; the key and bundleName show the same text because both parsers store each
	/// record under its bundle name.
	/// </summary>
	public void PrintData()
	{
		foreach(KeyValuePair<string, AssetBundleDataInfo> entry in assetBundleDataDict)
		{
			var dataInfo = entry.Value;

			DLog.Log("key: " + entry.Key.ToString() + ", Bundle Name: " + dataInfo.bundleName + ", md5: " + dataInfo.md5 + ", preload: " + dataInfo.preload, DLogColor.LIGHTBLUE);
		}
	}
}
