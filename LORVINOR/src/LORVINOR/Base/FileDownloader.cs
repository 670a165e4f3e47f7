using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace LORVINOR.Base
{
	/// <summary>
	/// Downloads queued files one at a time, in queue order, with per-file retries and a stall
	/// timeout.
	/// </summary>
	public class FileDownloader : Singleton<FileDownloader>
	{
		protected FileDownloader () {}

		#region main function object and function

		/// <summary>
		/// The download queue list, 
		///     Download files step by step 
		/// </summary>
		List<DownloadInfo> downloadList = new List<DownloadInfo>();
		/// <summary>
		/// Non-null exactly while a file is being fetched. Update starts the next queued file only
		/// when this is null.
		/// </summary>
		DownloadInfo currentDownloadInfo;

		/// <summary>
		/// The time out length.
		/// </summary>
		float fetchEndTime = 0f;

		/// <summary>
		/// The retry count.
		/// </summary>
		int retryCount = 0;

		bool hasTimeoutError;

		/// <summary>
		/// Download progress tracking by percent.
		/// </summary>
		public event Action<string, int> OnUpdateCurrentFileProgress;

		public event Action<bool, string> OnStorageFile;

		// store download task result and parameter.
		public delegate void DoneCallbackDelegate(string name, string textString, string error);

		/// <summary>
		/// The file version dictionary.
		/// </summary>
		public Dictionary<string, string> fileVersionDict = new Dictionary<string, string> ();

		void Awake()
		{
		}

		void OnDestroy()
		{
			if (null != currentDownloadInfo) {
				// Stopping by name only works because DownloadFile is always started with its name
				// string.
				StopCoroutine("DownloadFile");
			}
			OnUpdateCurrentFileProgress = null;
			downloadList.Clear ();
			downloadList = null;
			currentDownloadInfo = null;
		}

		/// <summary>
		/// Update this instance.
		///     Check available download tasks.
		///     Check coroutine timeout.
		/// </summary>
		void Update () 
		{
			// check available download task.
			if (downloadList.Count > 0 &&
				currentDownloadInfo == null) 
			{
				// Start tha task, and put into background.
				StartDownloadFile (downloadList [0]);
			}

			// check coroutine time out.
			if (null != currentDownloadInfo &&
				fetchEndTime < Time.time) {
				// A stall timeout, not a limit on total time: fetchEndTime moves forward whenever
				// progress gains a percent. With timeoutLength 30, a download that gains 1% every
				// 20 s never times out. A timeout uses up one attempt, like an error does.
				StopCoroutine ("DownloadFile");
				retryCount++;
				RetryDownload ("Fetch Timeout");
			}
		}

		/// <summary>
		/// Adds the file. 
		///     Push a background file loading task, and wait for download.
		///     Callback on one file download complete.
		/// </summary>
		/// <param name="downloadURL">Download UR.</param>
		/// <param name="localSavePath">Local save path.</param>
		/// <param name="encodeText">Encode text for validation.</param>
		/// <param name="doneCallback">Done callback.</param>
		public void AddFile(string fileName, string downloadURL, string localSavePath, string encodeText, DoneCallbackDelegate doneCallback, int retryMaxCount, float timeoutLength, DownloadPriority priority)
		{
			// push the download requirement record for loading task.
			DownloadInfo downloadInfo = new DownloadInfo (fileName, downloadURL, localSavePath, encodeText, doneCallback, retryMaxCount, timeoutLength);
			// INSERT makes this the next file to start. It does not interrupt the file already
			// downloading.
			if (priority == DownloadPriority.INSERT) {
				downloadList.Insert (0, downloadInfo);
			} else {
				downloadList.Add (downloadInfo);
			}
		}

		// Start download progress.
		void StartDownloadFile(DownloadInfo downloadInfo)
		{
			// The attempt count starts again at zero for each file.
			retryCount = 0;
			currentDownloadInfo = downloadInfo;
			downloadList.Remove (downloadInfo);
			StartCoroutine ("DownloadFile");
		}
		
		/// <summary>
		/// Downloads the file.
		///     Just Start file download progress.
		///     Update the progress of download.
		///     Update the retry time on the way.
		///     Write asset file.
		/// </summary>
		/// <returns>The file.</returns>
		IEnumerator DownloadFile()
		{
			// make download url avoid cache read.
			ResetFetchEndTime(currentDownloadInfo.timeoutLength);
			// The query value changes per request and defeats caches: Time.time 12.3456 gives
			// "?p=12345". Because "?" is appended, downloadURL is expected to carry no query of
			// its own.
			string downloadPath = currentDownloadInfo.downloadURL + "?p=" + (int) (Time.time * 1000);
			Debug.Log("Download path: " + downloadPath);
			int lastDownloadProgress = -1;
			
			WWW www = new WWW (downloadPath);
			while(www.progress < 1f && !hasTimeoutError) 
			{
				int progressPercent = (int) (www.progress * 100f);
				if (lastDownloadProgress < progressPercent) {
					lastDownloadProgress = progressPercent;
					ResetFetchEndTime(currentDownloadInfo.timeoutLength);
					
					if (null != OnUpdateCurrentFileProgress) {
						OnUpdateCurrentFileProgress(currentDownloadInfo.fileName, progressPercent);
					}
				}
				// Polls progress every 10 ms.
				yield return new WaitForSeconds(0.01f);
			}

			yield return www;
			
			// Counts every finished attempt. With retryMaxCount 3, attempts 1 and 2 are retried
			// after an error and attempt 3 is final, so at most 3 fetches are made.
			retryCount++;
			
			if (!hasTimeoutError) {
				if(string.IsNullOrEmpty(www.error)) 
				{
					// Write text assets.
					if (!string.IsNullOrEmpty(currentDownloadInfo.localSavePath)) {
						string saveFilePath = Path.Combine(currentDownloadInfo.localSavePath, currentDownloadInfo.fileName);
						Debug.Log("Local save path: " + saveFilePath);
						string fileDirectory = GetDirectoryInPath(saveFilePath);
						if (!Directory.Exists(fileDirectory)) {
							Directory.CreateDirectory(fileDirectory);
						}
						File.WriteAllBytes(saveFilePath, www.bytes);
						if (null != OnStorageFile)
							OnStorageFile(File.Exists(saveFilePath), currentDownloadInfo.fileName);
						if (!string.IsNullOrEmpty(currentDownloadInfo.encodeText)) {
							// The version is stored under the full save path, the same key
							// FileVersionCheck reads. It is written only after the file, so a file
							// written without it is treated as stale on the next check.
							PlayerPrefs.SetString(saveFilePath, currentDownloadInfo.encodeText);
						}
					}
					
					retryCount = currentDownloadInfo.retryMaxCount; // reset retry count, avoid RetryDownload
					
					if (null != currentDownloadInfo.doneCallback) {
						currentDownloadInfo.doneCallback(currentDownloadInfo.fileName, www.text, www.error);
					}

					// Clearing this lets Update start the next queued file and stops the timeout
					// check for this one.
					currentDownloadInfo = null;
				} else {
					RetryDownload(www.error);
				}
			}
			
			www.Dispose();
		}

		/// <summary>
		/// Gets the directory in the path.
		/// </summary>
		/// <returns>The directory in path.</returns>
		/// <param name="path">Path.</param>
		string GetDirectoryInPath(string path)
		{
			// Splits on the platform's directory separators. A path with no directory part
			// yields the current directory.
			string directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory)) {
				return directory;
			}
			return ".";
		}

		/// <summary>
		/// Retries the download.
		/// </summary>
		/// <param name="error">Error.</param>
		void RetryDownload(string error)
		{
			// Restarts the whole fetch from the beginning. Once attempts run out, the callback
			// receives null text plus the last error.
			if(retryCount < currentDownloadInfo.retryMaxCount)
			{
				Debug.Log("Retry download: " + currentDownloadInfo.fileName);
				StartCoroutine("DownloadFile");
			}
			else
			{
				Debug.LogError("Retry download reached max count. Skip file: " + currentDownloadInfo.fileName + ", error: " + error);
				// a normal common cb
				if(null != currentDownloadInfo.doneCallback) {
					currentDownloadInfo.doneCallback(currentDownloadInfo.fileName, null, error);
				}

				currentDownloadInfo = null;
			}
		}

		void ResetFetchEndTime(float timeoutLength) 
		{
			fetchEndTime = Time.time + timeoutLength;
		}

		#endregion

		#region internal class
		/// <summary>
		/// retryMaxCount and timeoutLength fall back to 3 and 30 s when the caller passes zero or a
		/// negative value.
		/// </summary>
		class DownloadInfo
		{					
			public string fileName;
			public string downloadURL;
			public string localSavePath;
			public string encodeText;
			public DoneCallbackDelegate doneCallback;
			public int retryMaxCount = 3;
			public float timeoutLength = 30f;

			public DownloadInfo(string fileName, string downloadURL, string localSavePath, string encodeText, DoneCallbackDelegate doneCallback, int retryMaxCount, float timeoutLength) {
				this.fileName = fileName;
				this.downloadURL = downloadURL;
				this.localSavePath = localSavePath;
				this.encodeText = encodeText;
				this.doneCallback = doneCallback;

				if (retryMaxCount > 0) {
					this.retryMaxCount = retryMaxCount;
				}

				if (timeoutLength > 0) {
					this.timeoutLength = timeoutLength;
				}
			}
		}
		#endregion
	}
}
