using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using FENREREN.Lib.CLZF2;
using FENREREN.Lib.Loom;
using FENREREN.Lib.JsonUtil;
using FENREREN.Core.Utils;
using FENREREN.Core.Interfaces;

namespace FENREREN.Core.Storage
{
	internal abstract class PlayerPrefService : IStorage 
	{
		//--------------- KEYS ---------------

		public const string INT_KEY = "I";
		public const string FLOAT_KEY = "F";
		public const string STRING_KEY = "S";
		public const string OBJECT_KEY = "O";
		
		//--------------- CONSTS ---------------
		
		private const string DUPLICATE_KEY_FOR_VALUE_TYPES_EXCEPTION = "Key has already been used for other value types";
		private const string KEY_NOT_FOUND = "Key not found";

		//--------------- HELPER METHODS ---------------

		public abstract void SetIntHelper(string key, int value);

		public abstract void SetFloatHelper(string key, float value);

		public abstract void SetStringHelper(string key, string value);

		public abstract bool HasKeyByType(string key, string type);

		public abstract int GetIntHelper(string key);

		public abstract float GetFloatHelper(string key);

		public abstract string GetStringHelper(string key);

		public abstract void DeleteKeyHelper(string key, string type);

		public abstract bool HasKey(string key);

		public abstract void DeleteAll();

		public abstract bool SaveSyncHelper();

		//--------------- SET PUBLIC METHODS ---------------

		protected PlayerPrefService() { }
		
		public void SetInt(string key, int value) {
			CheckOtherKeyTypesExist(key, INT_KEY);
			SetIntHelper(key + INT_KEY, value);
		}
		
		public void SetFloat(string key, float value) {
			CheckOtherKeyTypesExist(key, FLOAT_KEY);
			SetFloatHelper(key + FLOAT_KEY, value);
		}
		
		public void SetString(string key, string value) {
			CheckOtherKeyTypesExist(key, STRING_KEY);
			SetStringHelper(key + STRING_KEY, value);
		}
		
		public void SetObject(string key, object value)
		{
			CheckOtherKeyTypesExist(key, OBJECT_KEY);

			using(var stream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, value);
                SetStringHelper(key + OBJECT_KEY, Convert.ToBase64String(stream.ToArray()));
            }
		}
		
		/// <summary>
		/// A key may only hold one value type at a time.
		/// Checks whether the key is already stored with another value type and
		/// throws an exception if so.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="type">Type.</param>
		/// <exception cref="ArgumentException">
		/// Thrown when the key is already used by another value type.</exception>
		private void CheckOtherKeyTypesExist(string key, string type) {
			string [] allTypes = { INT_KEY, FLOAT_KEY, STRING_KEY, OBJECT_KEY };
			for (int i = 0; i < allTypes.Length; i++) {
				if ((type != allTypes[i]) && HasKeyByType (key, allTypes[i])) {
					throw new System.ArgumentException (DUPLICATE_KEY_FOR_VALUE_TYPES_EXCEPTION);
				}
			}
		}
		
		/// <summary>
		/// Gets the int.
		/// </summary>
		/// <returns>The int.</returns>
		/// <param name="key">Key.</param>
		public int GetInt(string key) {
			if (HasKeyByType(key, INT_KEY)) {
				return GetIntHelper (key + INT_KEY);
			} else {
				throw new ArgumentException(KEY_NOT_FOUND);
			}
		}
		
		/// <summary>
		/// Gets the float.
		/// </summary>
		/// <returns>The float.</returns>
		/// <param name="key">Key.</param>
		public float GetFloat(string key) {
			if (HasKeyByType(key, FLOAT_KEY)) {
				return GetFloatHelper (key + FLOAT_KEY);
			} else {
				throw new ArgumentException(KEY_NOT_FOUND);
			}
		}
		
		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="key">Key.</param>
		public string GetString(string key) {
			if (HasKeyByType(key, STRING_KEY)) {
				return GetStringHelper (key + STRING_KEY);
			} else {
				throw new ArgumentException(KEY_NOT_FOUND);
			}
		}
		
		/// <summary>
		/// Returns the object stored for the key if it exists.
		/// </summary>
		/// <returns>The stored object.</returns>
		/// <param name="key">Key.</param>
		public object GetObject(string key) {
			if (HasKeyByType(key, OBJECT_KEY))
			{
				var data = Convert.FromBase64String(GetStringHelper(key + OBJECT_KEY));
               
                object result;
                using (var stream = new MemoryStream(data, 0, data.Length))
                {
                    stream.Write(data, 0, data.Length);
                    stream.Position = 0;
                    var binaryFormatter = new BinaryFormatter();
                    result = binaryFormatter.Deserialize(stream);
                }
				return result;
			}
			else
			{
				throw new ArgumentException(KEY_NOT_FOUND);
			}
		}
		
		//--------------- DELETE PUBLIC METHODS ---------------

		/// <summary>
		/// Deletes the key for the first value type it is stored with
		/// </summary>
		/// <param name="key">Key.</param>
		public void DeleteKey(string key) {
			string [] allTypes = { INT_KEY, FLOAT_KEY, STRING_KEY, OBJECT_KEY };
			int i = 0;
			bool cContinue = false;
			for (; (!cContinue) && i < allTypes.Length; i++) {
				if (HasKeyByType(key, allTypes[i])) {
					DeleteKeyHelper(key, allTypes[i]);
					cContinue = true;
				}
			}
		}
		
		//--------------- SAVE PUBLIC METHODS ---------------

		/// <summary>
		/// save on the main thread's next frame, as PlayerPrefs may only be used there
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void Save(Action<bool> callback) {
			Loom.QueueOnMainThread(() => {
				bool result = false;
				try {
					result = SaveSync();
				} finally {
					if (callback != null) {
						callback(result);
					}
				}
			});
		}
		
		/// <summary>
		/// save to file sync
		/// </summary>
		public bool SaveSync() {
			return SaveSyncHelper ();
		}
	}
}
