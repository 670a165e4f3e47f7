/*
 * Keeps key/value settings in an in-memory dictionary of type-tagged strings, and persists the
 * whole dictionary through three abstract helpers that a subclass supplies. Setters turn each
 * value into a string and record a type tag. Getters return a value only when its tag matches, so
 * one key holds one type at a time. Save, Load and DeleteFile run their Sync counterparts on
 * Loom.RunAsync and report through a callback; every file operation except LoadSync is skipped on
 * the "webplayer" platform. After each successful save or load, the extension field flips between
 * StorageManager's two file extensions, so consecutive saves alternate between two files that
 * share key as their name.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using FENREREN.Lib.Loom;
using FENREREN.Lib.CLZF2;
using FENREREN.Lib.JsonUtil;
using FENREREN.Core.Interfaces;
using FENREREN.Core.Utils;

namespace FENREREN.Core.Storage
{
	/// <summary>
	/// File Cache service for Storage 
	/// </summary>
	internal abstract class FileCacheService : IStorage
	{
		//--------------- CONSTS ---------------
		private const string DUPLICATE_KEY_FOR_VALUE_TYPES_EXCEPTION = "Key has already been used for other value types";
		private const string KEY_NOT_FOUND = "Key not found";

		//--------------- VARIABLES ---------------
		public Dictionary<string, CacheModel> memCache = new Dictionary<string, CacheModel>(); // must be visible for serialization
		/// <summary>
		/// Directory that holds the cache files; LoadSync lists it and the helpers combine it with
		/// key and extension.
		/// </summary>
		public string path = string.Empty;
		/// <summary>
		/// Stem of the file name. LoadSync treats every file in path whose name begins with this
		/// string as a candidate, so a key of "a" also matches a file named "ab".
		/// </summary>
		public string key = string.Empty;
		/// <summary>
		/// Normally one of StorageManager.FILE_NAME_EXTENSION or FILE_NAME_EXTENSION_B;
		/// SwitchFileExtension toggles between the two and leaves any other value untouched.
		/// </summary>
		public string extension = string.Empty;
		public bool compressAndEncodeData = false;
		/// <summary>
		/// Set by every SetKeyValue call and cleared only by a successful SaveSync or LoadSync; a
		/// failed one leaves it as it was.
		/// </summary>
		public bool isDirty = false;


		/// <summary>
		/// CacheModel holds the type and the real data
		/// </summary>
		[Serializable]
		internal class CacheModel : ISerializable
		{
			/// <summary>
			/// Type tag written by SetKeyValue: "int", "float", "string" or "object". Each getter
			/// compares its own tag against this before converting value.
			/// </summary>
			public string type = null;
			/// <summary>
			/// The stored value as text: ToString output for numbers, the raw string, or Base64 of
			/// a BinaryFormatter stream for objects.
			/// </summary>
			public string value = null;

			public CacheModel() { }

			public CacheModel(string type, string value) {
				this.type = type;
				this.value = value;
			}

			/// <summary>
			/// Deserialization constructor. It copies each public property of the runtime type out
			/// of info by name. A property that info lacks raises SerializationException, which is
			/// logged at info level unless the property is named dict, and that property keeps its
			/// default.
			/// </summary>
			public CacheModel(SerializationInfo info, StreamingContext ctxt) {
				PropertyInfo[] properties = GetType().GetProperties();
				foreach (PropertyInfo property in properties) {
					try {
						property.SetValue(this, info.GetValue (property.Name, property.PropertyType), null);
					} catch (SerializationException) {
						if(!property.Name.Equals("dict")) {
							FENREREN.Core.Utils.Logger.I (string.Format("Serialization Exception class type:{0} name: {1}",GetType (), property.Name));
						}
					}
				}
			}

			/// <summary>
			/// Writes every public property except one named dict into info by name, mirroring the
			/// constructor above; a null info throws before anything is written.
			/// </summary>
			public void GetObjectData(SerializationInfo info, StreamingContext ctxt) {
				if (info == null)
					throw new System.ArgumentNullException ("info");

				if(GetType().GetProperties().Length > 0) {
					PropertyInfo[] properties = GetType().GetProperties();
					foreach (var property in properties) {
						if (!property.Name.Equals("dict")) {
							info.AddValue (property.Name, property.GetValue (this, null));
						}
					}
				}
			}

			/// <summary>
			/// Builds a name-to-value map of all instance fields, public and non-public, then adds
			/// "o_type" with the class name; a plain CacheModel yields type, value and o_type.
			/// </summary>
			public Dictionary<string, object> ToDictionary() {
				var result = new Dictionary<string, object>();
				var type = GetType();
				var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
				foreach(var field in fields) {
					result.Add(field.Name, field.GetValue(this));
				}
				result.Add("o_type", GetType().Name);
				return result;
			}

			public override string ToString () {
				return JsonUtil.Serialize(ToDictionary());
			}
		}
		
		//--------------- HELPER METHODS (abstract) ---------------
		public abstract bool SaveSyncHelper();

		/// <summary>
		/// Called by LoadSync after it has chosen extension; its result decides whether the
		/// extension flips and isDirty clears.
		/// </summary>
		public abstract bool LoadSyncHelper();

		/// <summary>
		/// Called only through DeleteFileSync. Its result passes straight through without touching
		/// extension or isDirty.
		/// </summary>
		public abstract bool DeleteFileSyncHelper();

		//--------------- PUBLIC METHODS ---------------

		protected FileCacheService() { }
		
		/// <summary>
		/// save to file async
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void Save(Action<bool> callback = null) {
			// On webplayer the call returns at once and callback is never invoked.
			if (Util.GetPlatform () != "webplayer") {
				Loom.RunAsync (() => {
					bool result = false;
					try {
						result = SaveSync();
					}
					finally {
						// Runs in the finally block, so the callback fires with false even when
						// SaveSync throws; the exception still propagates after the callback
						// returns.
						if (callback != null) {
							callback(result);
						}
					}
				}); 
			} 
		}
		
		/// <summary>
		/// save to file sync
		/// </summary>
		public bool SaveSync() {
			if (FENREREN.Core.Utils.Util.GetPlatform () != "webplayer") {
				bool result = SaveSyncHelper ();
				// The extension flips only after a successful write, so the next save targets the
				// other file: writing key + FILE_NAME_EXTENSION switches extension to
				// FILE_NAME_EXTENSION_B.
				SwitchFileExtension (result);
				isDirty = result ? false : isDirty;
				return result;
			}
			return false;
		}

		/// <summary>
		/// Toggles extension between StorageManager's two extensions when result is true; a false
		/// result, or an extension equal to neither, leaves it as is.
		/// </summary>
		private void SwitchFileExtension(bool result) {
			if (result) {
				if (extension == StorageManager.FILE_NAME_EXTENSION) {
					extension = StorageManager.FILE_NAME_EXTENSION_B;
				} else if (extension == StorageManager.FILE_NAME_EXTENSION_B) {
					extension = StorageManager.FILE_NAME_EXTENSION;
				}
			}
		}

		/// <summary>
		/// load file sync
		/// </summary>
		public bool LoadSync() {
 
			// DirectoryInfo.GetFiles throws when path does not exist, so LoadSync needs the
			// directory even when no file would match.
			DirectoryInfo dir = new DirectoryInfo(path);
			FileInfo[] allFiles = dir.GetFiles();
			List<FileInfo> allMatchingFiles = new List<FileInfo> ();
			foreach (FileInfo file in allFiles) {
				if (file.Name.StartsWith (key)) {
					allMatchingFiles.Add (file);
				}
			}
			// With no matching file, the current extension is kept and LoadSyncHelper tries that
			// name.
			if (allMatchingFiles.Count > 0) {
				FileInfo oldestFile = allMatchingFiles [0];
				for (int i = 1; i < allMatchingFiles.Count; i++) {
					FileInfo temp = allMatchingFiles [i];
					// Keeps whichever file has an equal or later LastWriteTime, so the loop ends
					// on the most recently written match, with ties going to the one listed last.
					// For example, if key + FILE_NAME_EXTENSION was written before key +
					// FILE_NAME_EXTENSION_B, the second is chosen.
					if (DateTime.Compare (oldestFile.LastWriteTime, temp.LastWriteTime) <= 0) {
						oldestFile = temp;
					}
				}
				// Adopts the chosen file's suffix; a name ending in neither extension leaves
				// extension unchanged.
				if (oldestFile.Name.EndsWith (StorageManager.FILE_NAME_EXTENSION)) {
					extension = StorageManager.FILE_NAME_EXTENSION;
				} else if (oldestFile.Name.EndsWith (StorageManager.FILE_NAME_EXTENSION_B)) {
					extension = StorageManager.FILE_NAME_EXTENSION_B;
				}
			}
			bool result = LoadSyncHelper ();
			// Flipping after a successful load points the next save at the other file, so the file
			// just read is not the one overwritten.
			SwitchFileExtension (result);
			isDirty = result ? false : isDirty;
			return result;

		}

		/// <summary>
		/// load async
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void Load(Action<bool> callback) {
			if(FENREREN.Core.Utils.Util.GetPlatform () != "webplayer") {
				// Same pattern as Save: skipped on webplayer, and the callback gets false if
				// LoadSync throws.
				Loom.RunAsync (() => {
					bool result = false;
					try {
						result = LoadSync();
					}
					finally {
						if (callback != null) {
							callback(result);
						}
					}
				}); 
			} 
		}
		
		/// <summary>
		/// delete file async
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void DeleteFile(Action<bool> callback) {
			if (FENREREN.Core.Utils.Util.GetPlatform () != "webplayer") {
				// Same pattern as Save; the callback gets false when DeleteFileSync throws.
				Loom.RunAsync (() => {
					bool result = false;
					try {
						result = DeleteFileSync();
					}
					finally {
						if (callback != null) {
							callback(result);
						}
					}
				}); 
			}
		}
		
		/// <summary>
		/// delete file sync
		/// </summary>
		public bool DeleteFileSync() {
			if(FENREREN.Core.Utils.Util.GetPlatform () != "webplayer") {
				return DeleteFileSyncHelper();
			}
			else {
				return false;
			}
		}
		
		/// <summary>
		/// Set int
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void SetInt(string key,int value) {
			// Written with ToString and read back with Convert in GetInt, both under the current
			// culture.
			SetKeyValue(key, value.ToString(), "int");
		}
		
		/// <summary>
		/// Set float
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void SetFloat(string key, float value) {
			SetKeyValue(key, value.ToString(), "float");
		}
		
		/// <summary>
		/// Set string
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public void SetString(string key,string value) {
			SetKeyValue(key, value, "string");
		}
		
		/// <summary>
		/// SetObject
		/// </summary>
		/// <param name="key">key</param>
		/// <param name="value">value to be set</param>
		public void SetObject(string key, object value)
		{
			// value must be serializable by BinaryFormatter, which throws otherwise; the bytes
			// become Base64 so they fit the string value of a CacheModel.
			using(var stream = new MemoryStream())
			{
				var binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(stream, value);
				SetKeyValue(key, Convert.ToBase64String(stream.ToArray()), "object");
			}
		}
		
		/// <summary>
		/// sets the key value.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		/// <param name="type">Type.</param>
		private void SetKeyValue(string key, string value, string type) {
			// An existing key may only be overwritten with the same type tag: SetInt("lvl", 3)
			// followed by SetString("lvl", "x") throws ArgumentException and leaves the int in
			// place.
			if (HasKey (key)) { // key is present
				CacheModel ret = memCache [key];
				if (ret.type != type) { // differnt types are not allowed
					throw new System.ArgumentException(DUPLICATE_KEY_FOR_VALUE_TYPES_EXCEPTION);
				}
				CacheModel item = new CacheModel (type, value);
				memCache [key] = item;
			} else {
				CacheModel itemAdd = new CacheModel (type, value);
				memCache.Add (key, itemAdd);
			}
			isDirty = true;
		}
		
		/// <summary>
		/// Gets the int.
		/// </summary>
		/// <returns>The int.</returns>
		/// <param name="key">Key.</param>
		public int GetInt(string key) {
			// A missing key and a key holding another type throw the same ArgumentException, in
			// this and every getter below, so the message does not tell them apart.
			if (HasKey (key)) { // key is present
				CacheModel ret = memCache [key];
				if (ret.type == "int") { // check if types match
					// Convert.ToInt32 throws FormatException if the stored text is not a valid
					// int.
					return System.Convert.ToInt32(ret.value);
				} else { // types do not match
					throw new ArgumentException(KEY_NOT_FOUND);
				}
			} else { // key not there
				throw new ArgumentException(KEY_NOT_FOUND);
			}
		}
		
		/// <summary>
		/// Gets the float.
		/// </summary>
		/// <returns>The float.</returns>
		/// <param name="key">Key.</param>
		public float GetFloat(string key) {
			if (HasKey (key)) { // key is present
				CacheModel ret = memCache [key];
				if (ret.type == "float") { // check if types match
					// Parsed as double and then narrowed to float.
					return (float) System.Convert.ToDouble(ret.value);
				} else { // types do not match
					throw new ArgumentException(KEY_NOT_FOUND);
				}
			} else { // key not there
				throw new ArgumentException(KEY_NOT_FOUND);
			}
		}
		
		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="key">Key.</param>
		public string GetString(string key) {
			if (HasKey (key)) { // key is present
				CacheModel ret = memCache [key];
				if (ret.type == "string") { // check if types match
					return ret.value;
				} else { // types do not match
					throw new ArgumentException(KEY_NOT_FOUND);
				}
			} else { // key not there
				throw new ArgumentException(KEY_NOT_FOUND);
			}
		}
		
		/// <summary>
		/// Gets the object
		/// </summary>
		/// <returns>The stored object</returns>
		/// <param name="key">Key to be retrieved</param>
		public object GetObject(string key)
		{
			CacheModel ret;
			if (HasKey(key))
			{ // key is present
				ret = memCache[key];
				if (ret.type == "object")
				{ // check if types match
					// Reverses SetObject: Base64 text back to the BinaryFormatter bytes.
					var data = Convert.FromBase64String(ret.value);
					using (var stream = new MemoryStream(data, 0, data.Length))
					{
						stream.Write (data, 0, data.Length);
						// Write left the position at the end of the stream, so it is reset before
						// Deserialize reads from the start.
						stream.Position = 0;
						var binaryFormatter = new BinaryFormatter();
						return binaryFormatter.Deserialize (stream);
					}
				}
				else
				{ // types do not match
					throw new ArgumentException (KEY_NOT_FOUND);
				}
			}
			else
			{ // key not there
				throw new ArgumentException (KEY_NOT_FOUND);
			}
		}
		
		/// <summary>
		/// Deletes all.
		/// </summary>
		public void DeleteAll() {
			// Only memory is cleared; the file keeps its contents until the next SaveSync.
			memCache = new Dictionary<string, CacheModel>();
		}
		
		/// <summary>
		/// Deletes the key.
		/// </summary>
		/// <param name="key">Key.</param>
		public void DeleteKey(string key) {
			if (HasKey (key)) { // key is present
				memCache.Remove (key);
			} else { // key not there
				// A key that is not present throws KeyNotFoundException with an empty message.
				throw new KeyNotFoundException(string.Empty);
			}
		}
		
		/// <summary>
		/// Determines whether ths FileCacheService has the key
		/// </summary>
		/// <returns><c>true</c> if this instance has key the specified key; otherwise, <c>false</c>.</returns>
		/// <param name="key">Key.</param>
		public bool HasKey(string key) {
			// Dictionary.ContainsKey throws ArgumentNullException for a null key, so every getter,
			// setter and DeleteKey rejects null keys this way.
			return memCache.ContainsKey (key);
		}
		
	}
}
