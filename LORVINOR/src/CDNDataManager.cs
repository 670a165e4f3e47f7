using System;
using System.Collections.Generic;
using FENREREN.Lib.JsonUtil;
using LORVINOR.Base;
using UnityEngine;

/// <summary>
/// Fetches the data files of the current CDN version: first the manifest "files.json"
/// ({"files":[{"name":"config.json","version":"1"}, ...]}), then each listed file under
/// {CDNUrl}/{CDN_VERSION}/data/, cached in persistentDataPath/data while its version matches.
/// Each file is a JSON object that names its reader: its "controlModuleName" singleton gets
/// "parseFunctionName" with the whole object.
/// </summary>
[RequireComponent(typeof(DataHandler))]
public class CDNDataManager : Singleton<CDNDataManager>
{
    private const string MANIFEST_NAME = "files.json";
    private const string DATA_FOLDER = "data";

    public event Action OnLoadedAllData;
    public event Action<bool, string> OnStorageFile;

    private DataHandler dataHandler;
    private List<DataFileInfo> dataFileList = new List<DataFileInfo>();

    void Awake()
    {
        dataHandler = GetComponent<DataHandler>();
        dataHandler.OnDataLoaded += HandleOnDataLoaded;
    }

    public void RetrieveContents()
    {
        string baseUrl = AppConfig.CDNUrl + "/" + AppController.Instance.CDN_VERSION;
        FileDownloader.Instance.OnStorageFile += HandleOnStorageFile;
        // The manifest is fetched every time and not saved, so it always lists the current versions.
        FileDownloader.Instance.AddFile(MANIFEST_NAME, baseUrl + "/" + DATA_FOLDER + "/" + MANIFEST_NAME, null, null, delegate(string fileName, string text, string error) {
            if (!string.IsNullOrEmpty(error))
            {
                OnLoadFailed(error);
                return;
            }
            dataFileList.Clear();
            foreach (Dictionary<string, object> file in (List<object>)JsonUtil.Deserialize(text)["files"])
            {
                DataFileInfo fileInfo = new DataFileInfo();
                fileInfo.fileName = (string)file["name"];
                fileInfo.downloadBaseURL = baseUrl;
                fileInfo.downloadPath = "/" + DATA_FOLDER + "/" + fileInfo.fileName;
                fileInfo.savePath = DATA_FOLDER;
                FileDownloader.Instance.fileVersionDict[fileInfo.fileName] = file["version"].ToString();
                dataFileList.Add(fileInfo);
            }
            dataHandler.LoadFiles(dataFileList);
        }, dataHandler.downloadRetryMax, dataHandler.downloadTimeoutLength, DownloadPriority.INSERT);
    }

    private void HandleOnDataLoaded(string error)
    {
        if (!string.IsNullOrEmpty(error))
        {
            OnLoadFailed(error);
            return;
        }
        FileDownloader.Instance.OnStorageFile -= HandleOnStorageFile;
        foreach (DataFileInfo fileInfo in dataFileList)
        {
            Dictionary<string, object> dataSet = dataHandler.GetDataSetByName(fileInfo.fileName);
            // The reader is the singleton of that name, created if it does not exist yet.
            Component reader = (Component)typeof(Singleton<>).MakeGenericType(Type.GetType((string)dataSet["controlModuleName"])).GetProperty("Instance").GetValue(null, null);
            reader.SendMessage((string)dataSet["parseFunctionName"], dataSet);
        }
        if (OnLoadedAllData != null)
        {
            OnLoadedAllData();
        }
    }

    private void OnLoadFailed(string error)
    {
        DLog.LogError("CDNDataManager: " + error);
        FileDownloader.Instance.OnStorageFile -= HandleOnStorageFile;
        AppController.Instance.ShowErrorQuitDialog(Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"));
    }

    private void HandleOnStorageFile(bool exist, string fileName)
    {
        if (OnStorageFile != null)
        {
            OnStorageFile(exist, fileName);
        }
    }
}
