using System;
using System.IO;
using UnityEngine;

namespace LORVINOR.Base
{
    /// <summary>
    /// Downloads asset bundle files through FileDownloader into persistentDataPath, at the path the
    /// bundle has under the CDN base, stamping each with its version.
    /// </summary>
    public class BundleFileHandler : FileHandler
    {
        protected override void TriggerOnFileLoaded() {}

        /// <summary>
        /// onDone gets the bundle file name and the error (null or empty on success).
        /// </summary>
        public void DownloadBundle(string baseUrl, string relativePath, string version, Action<string, string> onDone)
        {
            string fileName = Path.GetFileName(relativePath);
            string localSavePath = Path.Combine(Application.persistentDataPath, Path.GetDirectoryName(relativePath).TrimStart('/', '\\'));
            FileDownloader.Instance.fileVersionDict[fileName] = version;
            FileDownloader.Instance.AddFile(fileName, baseUrl + relativePath, localSavePath, version, delegate(string name, string text, string error) {
                onDone(name, error);
            }, downloadRetryMax, downloadTimeoutLength, DownloadPriority.APPEND);
        }
    }
}
