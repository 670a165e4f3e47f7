/*
 * Manages the PlayerPrefs service and a registry of named file caches. On awake the lifecycle
 * listener lists the cache directory and, for each cache name, picks the newer of its .cache and
 * .cacheb files, then registers and loads a cache for it. Results are counted on the main thread
 * until the total is reached and the finish event fires. Each cache is given the extension
 * opposite to the one found for its name at load, or .cache if none was found. On pause and quit,
 * every dirty cache is saved synchronously.
 */
namespace FENREREN.Core.Storage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text.RegularExpressions;
    using FENREREN.Core.Network;
    using FENREREN.Core.Utils;
    using FENREREN.Lib.Loom;
    using UnityEngine;

    /// <summary>
    /// Lazy singleton that owns the PlayerPrefs service and the named file caches under
    /// &lt;storagePath&gt;/.fenreren/cache.
    /// </summary>
    internal class StorageManager
    {
        private static StorageManager sInstance;

        /// <summary>
        /// Results of the current load pass; reset when a pass starts and again after the finish
        /// event fires.
        /// </summary>
        public int fileLoadSuccess;
        public int fileLoadFail;

        private static readonly string FENREREN_CACHE_DIR = Path.Combine(".fenreren", "cache");
        internal static readonly string FILE_NAME_EXTENSION = ".cache";
        internal static readonly string FILE_NAME_EXTENSION_B = ".cacheb";

        private PlayerPrefService mPlayerPrefs;
        private Dictionary<string, FileCacheService> mFileCache;

        /// <summary>
        /// Backing delegates for the events below; the emit methods invoke them directly.
        /// </summary>
        protected internal EventHandler<FileLoadFinishArgs> OnFileFinishInvoker;
        protected internal EventHandler<AllFilesLoadFinishArgs> OnLoadFinishInvoker;
        protected internal EventHandler OnErrorInvoker;

        /// <summary>
        /// File names, with extension, chosen by the last directory scan. AddFileCache consults it
        /// to choose the extension for a key.
        /// </summary>
        private List<string> latestFileVersionListOnLoad;

        public event EventHandler<FileLoadFinishArgs> OnFileFinish
        {
            add
            {
                this.OnFileFinishInvoker += value;
            }
            remove
            {
                this.OnFileFinishInvoker -= value;
            }
        }

        public event EventHandler<AllFilesLoadFinishArgs> OnLoadFinish
        {
            add
            {
                this.OnLoadFinishInvoker += value;
            }
            remove
            {
                this.OnLoadFinishInvoker -= value;
            }
        }

        public event EventHandler OnError
        {
            add
            {
                this.OnErrorInvoker += value;
            }
            remove
            {
                this.OnErrorInvoker -= value;
            }
        }

        private StorageManager()
        {
            mPlayerPrefs = new PlayerPrefStorage();
            mFileCache = new Dictionary<string, FileCacheService>();
            latestFileVersionListOnLoad = new List<string>();
        }

        /// <summary>
        /// Created on first access; every static accessor below goes through it, so any of them
        /// constructs the manager.
        /// </summary>
        public static StorageManager Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new StorageManager();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// AddFileCache falls back to Application.persistentDataPath when this is null.
        /// LoadFileCachesToMemory reads storagePath from it without that fallback, so it must be
        /// set before awake on non-webplayer platforms.
        /// </summary>
        public static IStorageSettings Settings
        {
            get;
            set;
        }

        public static PlayerPrefService PlayerPrefSettings
        {
            get
            {
                return Instance.mPlayerPrefs;
            }
            set
            {
                Instance.mPlayerPrefs = value;
            }
        }

        public static Dictionary<string, FileCacheService> FileCache
        {
            get
            {
                return Instance.mFileCache;
            }
            // Replacing the whole registry this way bypasses checkInvalidCharacters for its keys.
            set
            {
                Instance.mFileCache = value;
            }
        }

        public static bool HasFileCache(string key)
        {
            checkInvalidCharacters(key);
            return Instance.mFileCache.ContainsKey(key);
        }

        public static FileCacheService AddFileCache(string key, bool overrideCache = false)
        {
            checkInvalidCharacters(key);
            // The previous entry is only removed from the registry, not saved. Without
            // overrideCache, an existing key throws ArgumentException.
            if (overrideCache) {
                Instance.mFileCache.Remove(key);
            }
            if (!Instance.mFileCache.ContainsKey(key))
            {
                string fullCachePath = Path.Combine(Settings == null ? Application.persistentDataPath : Settings.storagePath, FENREREN_CACHE_DIR);
                // No directory is created on the webplayer platform.
                if (Util.GetPlatform () != "webplayer" && !Directory.Exists(fullCachePath))
                {
                    Directory.CreateDirectory(fullCachePath);
                }
                string extension = null;
                // For example, if the scan found "scores.cache", the new cache gets ".cacheb". If
                // it found "scores.cacheb" or nothing, it gets ".cache".
                if(Instance.latestFileVersionListOnLoad.Contains(key + FILE_NAME_EXTENSION)){
                    extension = FILE_NAME_EXTENSION_B;
                }
                if(Instance.latestFileVersionListOnLoad.Contains(key + FILE_NAME_EXTENSION_B) || String.IsNullOrEmpty(extension)){
                    extension = FILE_NAME_EXTENSION;
                }
                FileCacheService cache = new FileCacheStorage(true, fullCachePath, key, extension);
                Instance.mFileCache.Add(key, cache);
                return cache;
            }
            else
            {
                throw new System.ArgumentException("File Cache with the given key exists");
            }
        }

        /// <summary>
        /// An empty key matches because the pattern uses '*'. Path separators and ':' are rejected,
        /// and a null key makes Regex.IsMatch throw ArgumentNullException.
        /// </summary>
        private static void checkInvalidCharacters(string key)
        {
            // Allow only a-z (upper and lower case) 0-9 _ ? . , + and -
            Regex pattern = new Regex("^[a-zA-Z0-9 _?.,+-]*$");
            if (!pattern.IsMatch(key))
            {
                throw new System.ArgumentException("File name contains invalid characters. Allow characters: [a-zA-Z0-9 _?.,+-] ");
            }
        }

        private void SaveCacheToDisk()
        {
            // Only caches flagged dirty are written, one after another on the calling thread.
            foreach (string key in mFileCache.Keys)
            {
                if (mFileCache[key].isDirty)
                {
                    mFileCache[key].SaveSync();
                }
            }
        }

        /// <summary>
        /// Ties cache loading to awake and disk writes to pause and quit; the remaining callbacks
        /// do nothing.
        /// </summary>
        [LifecycleListener]
        internal class Lifecycle : ILifecycleListener
        {
            private StorageManager mManager;

            public Lifecycle()
            {
                mManager = StorageManager.Instance;
            }

            public void OnAwake()
            {
                mManager.LoadFileCachesToMemory();
            }

            public void OnStart()
            {
            }

            public void OnPlatformStart()
            {
            }

            public void OnApplicationPause()
            {
                mManager.SaveCacheToDisk();
            }

            public void OnApplicationResume()
            {
            }

            public void OnApplicationQuit()
            {
                mManager.SaveCacheToDisk();
            }
        }

        public void LoadFileCachesToMemory()
        {
            if (Util.GetPlatform () == "webplayer")
            {
                // On webplayer no disk scan happens; the finish event fires at once with whatever
                // the counters hold.
                this.AllFilesLoadFinishArgsEmit(fileLoadSuccess, fileLoadFail);
                return;
            }
            this.FileLoadCountReset();
            string cachePath = Path.Combine(Settings.storagePath, FENREREN_CACHE_DIR);
            this.latestFileVersionListOnLoad = GetFilesFromDirectory(cachePath);
            // With no cache files, the finish event fires immediately with counts 0 and 0, since
            // they were just reset.
            if( null == this.latestFileVersionListOnLoad || this.latestFileVersionListOnLoad.Count == 0){
                this.AllFilesLoadFinishArgsEmit(fileLoadSuccess, fileLoadFail);
                return;
            }
            foreach (string file in this.latestFileVersionListOnLoad)
            {
                // Each load receives the total so the last callback to arrive can tell that the
                // pass is complete.
                this.LoadFileIntoMemory(file, this.latestFileVersionListOnLoad.Count);
            }
        }

        public List<string> GetFilesFromDirectory(string cachePath){
            List<string> result = new List<string>();
            if (Directory.Exists(cachePath))
            {
                DirectoryInfo cacheFolder = new DirectoryInfo (cachePath);
                FileInfo[] cacheFiles = cacheFolder.GetFiles ();
                Dictionary<string, FileInfo> a_files = new Dictionary<string, FileInfo>();
                Dictionary<string, FileInfo> b_files = new Dictionary<string, FileInfo>();
                foreach (FileInfo file in cacheFiles){
                    if( file.Name.EndsWith(FILE_NAME_EXTENSION)){
                        string name = file.Name.Replace(FILE_NAME_EXTENSION, string.Empty);
                        a_files.Add(name, file);
                    }else if( file.Name.EndsWith(FILE_NAME_EXTENSION_B)){
                        string name = file.Name.Replace(FILE_NAME_EXTENSION_B, string.Empty);
                        b_files.Add(name, file);
                    }
                }
                // Only names that have a .cache file are considered, so a .cacheb file without a
                // .cache sibling is not returned.
                foreach (string key in a_files.Keys){
                    FileInfo a_file = !a_files.ContainsKey(key)? null : a_files[key];
                    FileInfo b_file = !b_files.ContainsKey(key)? null : b_files[key];
                    if( a_file == null && b_file == null){
                        continue;
                    }else if( a_file == null){
                        result.Add( b_file.Name );
                    }else if( b_file == null){
                        result.Add( a_file.Name );
                    }else if( DateTime.Compare(a_file.LastWriteTime, b_file.LastWriteTime) > 0){
                        result.Add( a_file.Name );
                    }else{
                        result.Add( b_file.Name );
                    }
                }
            }
            return result;
        }

        private void LoadFileIntoMemory(string file, int totalFileCount)
        {
            // The extension is stripped to recover the key, so "scores.cacheb" and "scores.cache"
            // both give "scores".
            string key = file;
            if( file.EndsWith(FILE_NAME_EXTENSION) ){
                key = Path.GetFileName(file).Replace (FILE_NAME_EXTENSION, string.Empty);
           }
            if(file.EndsWith (FILE_NAME_EXTENSION_B)){
                key = Path.GetFileName(file).Replace (FILE_NAME_EXTENSION_B, string.Empty);
            }

            // Override replaces any cache already registered under this key, so a second pass
            // starts fresh.
            FileCacheService entity = AddFileCache (key, true);
            entity.Load (success => {
                // Load may report from another thread; Loom moves the counting onto the main
                // thread so the counters are only touched there.
                Loom.QueueOnMainThread( () =>{ 
                    if (success) {
                        this.fileLoadSuccess += 1;
                    } else {
                        this.fileLoadFail += 1;
                    }
                    // For example, with three files, two successes and one failure reach 3
                    // together; the event then gets (2, 1) and the counters return to 0.
                    if (this.fileLoadFail + fileLoadSuccess == totalFileCount) {
                        this.AllFilesLoadFinishArgsEmit (this.fileLoadSuccess, this.fileLoadFail);
                        this.FileLoadCountReset ();
                    }
                });
            });
        }

        private void LoadFileFinishArgsEmit(bool success, string file)
        {
            FileLoadFinishArgs result = new FileLoadFinishArgs();
            result.Success = success;
            result.FileName = Path.GetFileName(file);
            // Emit the event to notify publisher
            OnFileFinishInvoker(this, result);
        }

        private void AllFilesLoadFinishArgsEmit(int loadSuccess, int loadFail)
        {
            AllFilesLoadFinishArgs result = new AllFilesLoadFinishArgs();
            result.FileLoadSuccess = loadSuccess;
            result.FileLoadFail = loadFail;
            // Emit the event to notify publisher
            OnLoadFinishInvoker(this, result);
        }

        private void FileLoadCountReset()
        {
            this.fileLoadSuccess = 0;
            this.fileLoadFail = 0;
        }

        public static FileCacheService GetFileCache(string key, bool createIfNotExist)
        {
            checkInvalidCharacters(key);
            if (Instance.mFileCache.ContainsKey(key))
            {
                return Instance.mFileCache[key];
            }
            else
            {
                if (createIfNotExist)
                {
                    return AddFileCache(key);
                }
                else
                {
                    // Without createIfNotExist, an unknown key throws KeyNotFoundException with an
                    // empty message.
                    throw new System.Collections.Generic.KeyNotFoundException(string.Empty);
                }
            }
        }
    }
}
