using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LORVINOR.Base
{
	/// <summary>
	/// Loads a list of files. Cached copies whose version matches are processed at once; the rest
	/// are downloaded through FileDownloader. Completion is reported through TriggerOnFileLoaded.
	/// </summary>
	public abstract class FileHandler : MonoBehaviour
	{
		protected List<DataFileInfo> fileInfoList = null;
		protected bool triggerOnFileLoaded = false;
		protected abstract void TriggerOnFileLoaded();
		public int downloadRetryMax = 3;
		public float downloadTimeoutLength = 30f;
		
		protected Dictionary<string, string> pendingDownloadFileDict = new Dictionary<string, string>();
		
		protected string loadError = string.Empty;

		void Update()
		{
			// Completion is deferred to this Update, so TriggerOnFileLoaded runs on a later frame
			// instead of inside LoadFiles or a download callback.
			if (triggerOnFileLoaded) {
				triggerOnFileLoaded = false;
				TriggerOnFileLoaded();
			}
		}

		/// <summary>
		/// Raises the file loaded action event.
		/// </summary>
		/// <param name="dataFileInfo">Data file info.</param>
		protected virtual void OnFileLoadedAction(DataFileInfo dataFileInfo) {}
		
		/// <summary>
		/// File version check (Load/Save Compare)
		///    1. Compare the saved version of the local file with the remote version.
		///    2. Delete the local file if the version is different or unknown.
		///    3. Return whether an up-to-date local file is available.
		/// </summary>
		/// <returns>The version check.</returns>
		protected bool FileVersionCheck (DataFileInfo fileInfo)
		{	
			bool hasSaveFile = false;
			string fileName = fileInfo.fileName;
			
			string saveDirectory = Path.Combine(Application.persistentDataPath, fileInfo.savePath);
			string saveFilePath = Path.Combine(saveDirectory, fileName);
			
			if (File.Exists(saveFilePath))
			{
				// A file with no remote version entry counts as stale and is deleted.
				if (FileDownloader.Instance.fileVersionDict.ContainsKey(fileName)) 
				{
					string remoteVersion = FileDownloader.Instance.fileVersionDict[fileName];
					string saveVersion = PlayerPrefs.GetString(saveFilePath);
					// PlayerPrefs.GetString returns "" for a missing key, so a file that never got
					// a version stamp fails this comparison against any non-empty remote version.
					if (saveVersion.Equals(remoteVersion)) {
						hasSaveFile = true;
					}
				}

				if (!hasSaveFile) {
					File.Delete(saveFilePath);
				}
			}

			return hasSaveFile;
		}

		/// <summary>
		/// Resets loadError and clears entries left in pendingDownloadFileDict from an earlier call.
		/// </summary>
		public void LoadFiles(List<DataFileInfo> infoList)
		{
			fileInfoList = infoList;
			loadError = string.Empty;
			pendingDownloadFileDict.Clear();
			PerformLoadFiles();
		}
		
		/// <summary>
		/// Loads the file.
		/// </summary>
		protected void PerformLoadFiles ()
		{
			List<DataFileInfo> downloadFileList = new List<DataFileInfo>();
			
			foreach (var fileInfo in fileInfoList) 
			{
				string fileName = fileInfo.fileName;
				string saveDirectory = Path.Combine(Application.persistentDataPath, fileInfo.savePath);
				string saveFilePath = Path.Combine(saveDirectory, fileName);
				// check local file and encoded key, which generate and storage by download functions.
				if (FileVersionCheck(fileInfo)) // the file not out of date, it will remove earlier
				{
					OnFileLoadedAction(fileInfo);
				} 
				else // need to download file from cdn.
				{	
					downloadFileList.Add(fileInfo);
				}
			}
			
			// download assets by pendingDownloadFileArray.
			foreach (DataFileInfo fileInfo in downloadFileList) {
				string fileName = fileInfo.fileName;
				// Empty value means still downloading; a non-empty value is that file's last
				// error.
				pendingDownloadFileDict[fileName] = string.Empty;
				DownloadFile (fileInfo);
			}
			
			// Check current result.
			CheckPendingDownloads();
		}
		
		protected void DownloadFile (DataFileInfo fileInfo)
		{					
			// Only names still pending are processed. A success removes the entry, a failure
			// records its error, and every outcome re-checks the whole set.
			FileDownloader.DoneCallbackDelegate cb = delegate(string fileName, string textString, string error) {
				if (pendingDownloadFileDict.ContainsKey(fileName)) {
					if (string.IsNullOrEmpty (error)) {
						// assume load file success.
						pendingDownloadFileDict.Remove (fileName);
						OnFileLoadedAction(fileInfo);
					} else {
						pendingDownloadFileDict[fileName] = error;
					}
				}
				CheckPendingDownloads ();
			};
			
			// Plain concatenation, so exactly one of the two parts must supply the separator
			// between them.
			string downloadURL = fileInfo.downloadBaseURL + fileInfo.downloadPath;
			string localSavePath = Path.Combine(Application.persistentDataPath, fileInfo.savePath);
			// fileVersionDict must hold every file being downloaded, or this indexer throws
			// KeyNotFoundException.
			string encodeText = FileDownloader.Instance.fileVersionDict[fileInfo.fileName];
			
			FileDownloader.Instance.AddFile(fileInfo.fileName, downloadURL, localSavePath, encodeText, cb, downloadRetryMax, downloadTimeoutLength, DownloadPriority.APPEND);
		}
		
		protected void CheckPendingDownloads ()
		{
			// Nothing is pending, so every file loaded and loadError stays empty.
			if (pendingDownloadFileDict.Count == 0) {
				triggerOnFileLoaded = true;
			} else {
				// Reports only after every pending file has failed. Example with 3 pending: while
				// 2 have failed and 1 is still downloading, nothing is reported. If the third also
				// fails, the message says 3 files; if it succeeds, it leaves the set and the
				// message says 2.
				bool hasError = true;
				foreach (KeyValuePair<string, string> pair in pendingDownloadFileDict) {
					string errorString = pair.Value;
					if (string.IsNullOrEmpty (errorString)) {
						hasError = false;
					}
				}
				
				if (hasError) {
					loadError = "download incompleted, " + pendingDownloadFileDict.Count + " files not downloaded.";
					triggerOnFileLoaded = true;
				}
			}
		}
	}
}
