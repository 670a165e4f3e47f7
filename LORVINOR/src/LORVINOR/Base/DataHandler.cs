/*
 * Parses each loaded file as JSON and caches the resulting dictionary under its file name. The
 * FileHandler base class calls OnFileLoadedAction once per file. It calls TriggerOnFileLoaded when
 * loading finishes, which raises OnDataLoaded with the base's loadError text (empty on success).
 * Lookups read only from the cache, so they find nothing until that file has loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FENREREN.Lib.JsonUtil;

using UnityEngine;

namespace LORVINOR.Base
{
	public class DataHandler : FileHandler
	{
		Dictionary<string, Dictionary<string, object>> dataSetDict = new Dictionary<string, Dictionary<string, object>> ();

		public event Action<string> OnDataLoaded;

		protected override void TriggerOnFileLoaded()
		{
			if (null != OnDataLoaded) {
				OnDataLoaded (loadError);
			}
		}

		/// <summary>
		/// Reads the file back from persistentDataPath/savePath/fileName; loading the same name
		/// again replaces its cached entry.
		/// </summary>
		protected override void OnFileLoadedAction(DataFileInfo fileInfo)
		{
			string fileName = fileInfo.fileName;
			string saveDirectory = Path.Combine (Application.persistentDataPath, fileInfo.savePath);
			string saveFilePath = Path.Combine (saveDirectory, fileName);
			string jsonString = File.ReadAllText (saveFilePath);

			var dataSet = ProcessJSON(jsonString);

			// hold dataSet.
			dataSetDict [fileName] = dataSet;
		}

		Dictionary<string, object> ProcessJSON(string jsonString) 
		{
			Debug.Log("DataHandler -> ProcessJSON: " + jsonString);
			if (null != jsonString) {
				return JsonUtil.Deserialize(jsonString);
			}
			return null;
		}

		public Dictionary<string, object> GetDataSetByName(string fileName)
		{
			if (dataSetDict.ContainsKey (fileName)) {
				return dataSetDict [fileName];
			} else {
				Debug.LogError("DataHandler -> GetDataSetByName -> Error: file NOT found");
			}
			return null;
		}

		/// <summary>
		/// Collects every item in the array under arrayRootName whose propertyName value matches
		/// searchValue ignoring case, so "abc" matches "ABC". An unknown file or root name gives an
		/// empty list, not null.
		/// </summary>
		public List<object> GetDataObjectsByProperty(string dataFileName, string arrayRootName, string propertyName, string searchValue)
		{
			List<object> resultList = new List<object>();

			var topNodeDataSet = GetDataSetByName (dataFileName);
			List<object> dataArray = null;

			if (null != topNodeDataSet)
			{
				if (topNodeDataSet.ContainsKey(arrayRootName)) 
				{
					dataArray = topNodeDataSet[arrayRootName] as List<object>;
					for (int i = 0;i < dataArray.Count; ++i) 
					{
						var itemDic = dataArray[i] as Dictionary<string, object>;
						string key = (string) itemDic[propertyName];
						if (searchValue.Equals(key, StringComparison.OrdinalIgnoreCase))
						{
							resultList.Add(itemDic);
						}
					}
				} else {
					Debug.LogError("DataHandler -> GetDataObjectsByProperty -> Error: arrayRootName NOT found");
				}
			}

			return resultList;
		}
	}
}
