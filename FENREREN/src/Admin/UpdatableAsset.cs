using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using FENREREN.Collections;
using FENREREN.Core;
using FENREREN.Core.Storage;
using FENREREN.Core.Utils;
using FENREREN.Lib.MiniJSON;

namespace FENREREN.Admin
{
	/// <summary>
	/// This class represents an asset. With this class you can create new assets (to be persisted) or validate the contents 
	/// of existing assets (to be updated)
	/// </summary>
	public class UpdatableAsset
	{
		/// <summary>
		/// Helper flags used to determine why an asset is dirty
		/// </summary>
		const int NAME = 1, DESC = 2, TYPE = 4, CUSTOM = 8;
		/// <summary>
		/// Bit set of NAME, DESC, TYPE and CUSTOM marking which fields differ from the backing
		/// asset. It is used only when not NEW.
		/// </summary>
		int mDirty = 0;

		private string mName = string.Empty, mDescription = string.Empty, mAssetType = string.Empty;
		private Dictionary<string, object> mCustom;
		Asset mBackingAsset;
		
		/// <summary>
		/// Retrieves the status of this object
		/// </summary>
		/// <value>The current status.</value>
		public Status CurrentStatus { get; private set; }
		
		/// <summary>
		/// Gets or sets the name. Note that this may trigger the modification flag of this object.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get {
				return mName;
			}
			set {
				// A NEW asset has no backing asset to compare against, so values are stored
				// without tracking.
				if (CurrentStatus != Status.NEW) {
					Modify (value, BackingAsset.Name, NAME, ref mName);
				} else {
					mName = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the desc. Note that this may trigger the modification flag of this object.
		/// </summary>
		/// <value>The desc.</value>
		public string Description {
			get {
				return mDescription;
			}
			set {
				if (CurrentStatus != Status.NEW) {
					Modify (value, BackingAsset.Description, DESC, ref mDescription);
				} else {
					mDescription = value;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the asset type. Note that this may trigger the modification flag of this object.
		/// </summary>
		/// <value>The type of the asset.</value>
		public string AssetType {
			get {
				return mAssetType;
			}
			set {
				if (CurrentStatus != Status.NEW) {
					Modify (value, BackingAsset.AssetType, TYPE, ref mAssetType);
				} else {
					mAssetType = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the custom property. Note that this may trigger the modification flag of this object.
		/// If you do not want to set the entire Dictionary all at once, use 'UpdateCustomField' directly
		/// </summary>
		/// <value>The custom.</value>
		public Dictionary<string, object> Custom {
			get {
				return mCustom;
			}
			set {
				mCustom = value;
				// A null key only recomputes the CUSTOM flag against the backing asset.
				UpdateCustomField (null, null);
			}
		}

		/// <summary>
		/// Whether the content of this Asset has been modified
		/// </summary>
		/// <value><c>true</c> if modified; otherwise, <c>false</c>.</value>
		public bool Modified {
			get {
				// NEW and DELETED assets never count as modified, whatever the flags say.
				return CurrentStatus == Status.EXISTING && mDirty != 0;
			}
		}
		
		/// <summary>
		/// Gets the backing asset of this object. This allows the object to keep track of any modifications it may undergo
		/// </summary>
		/// <value>The backing asset.</value>
		public FENREREN.Collections.Asset BackingAsset {
			get {
				return mBackingAsset;
			}
			set {
				// The status is set first, so the setters called by UpdateProperties compare
				// against the backing asset.
				CurrentStatus = Status.EXISTING;
				mBackingAsset = value;
				UpdateProperties ();
			}
		}

		/// <summary>
		/// Create an asset of the specified type, representing a new asset
		/// </summary>
		/// <param name="assetType">Asset type.</param>
		public UpdatableAsset (string assetType)
		{
			CurrentStatus = Status.NEW;
			mAssetType = assetType;
			mName = string.Empty;
			mDescription = string.Empty;
			mCustom = new Dictionary<string, object> ();
			mBackingAsset = null;				
		}

		/// <summary>
		/// Create an asset undergoing modification that is based on an existing asset
		/// </summary>
		/// <param name="asset">Asset.</param>
		public UpdatableAsset (Asset asset)
		{
			CurrentStatus = Status.EXISTING;
			BackingAsset = asset;
			// This repeats the copy the BackingAsset setter already made. The values are unchanged
			// and the flags are recomputed to clean.
			UpdateProperties ();
		}
		
		/// <summary>
		/// Updates a custom field on this object
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="val">Value.</param>
		public void UpdateCustomField (string key, object val) {
			if (key != null) {
				if(val != null && typeof(string) == val.GetType()){
					try {
						// A string holding a JSON object is stored as a dictionary. Any other
						// string, or invalid JSON, is stored as the raw string.
						var dict = Json.Deserialize((string)val) as Dictionary<string, object>;
						if(dict != null){
							val = dict;
						}
					}catch(Exception ){
					}
				}
				Custom [key] = val;
			}
			if (CurrentStatus != Status.NEW) {
				// Compared with DictEquals, so changes inside nested dictionaries are not
				// detected.
				if (!Util.DictEquals (Custom, BackingAsset.Custom)) {
					mDirty |= CUSTOM;
				} else {
					mDirty &= ~CUSTOM;
				}
			}
		}

		/// <summary>
		/// Removes a custom field from this object
		/// </summary>
		/// <param name="key">Key.</param>
		public void RemoveCustomField (string key) {
			if (key != null) {
				if(Custom.ContainsKey(key)){
					Custom.Remove(key);
				}
			}
			if (CurrentStatus != Status.NEW) {
				if (!Util.DictEquals (Custom, BackingAsset.Custom)) {
					mDirty |= CUSTOM;
				} else {
					mDirty &= ~CUSTOM;
				}
			}
		}

		void UpdateProperties ()
		{
			if (BackingAsset != null) {
				Name = BackingAsset.Name;
				Description = BackingAsset.Description;
				AssetType = BackingAsset.AssetType;
				// Copies the dictionary, so edits to Custom do not touch the backing asset's
				// dictionary.
				Custom = new Dictionary<string, object> (BackingAsset.Custom);
			}
		}

		void Modify<T> (T newObject, T originalObject, int flag, ref T saveObject)
		{
			bool sameObjects = false;
			// For strings, null and empty count as equal. Clearing a field flags it only when the
			// original was non-empty.
			if (typeof(T) == typeof(string) && string.IsNullOrEmpty (newObject as string)) {
				sameObjects = !string.IsNullOrEmpty (originalObject as string);
			} else {
				sameObjects = (newObject != null ? !newObject.Equals (originalObject) : (originalObject != null));
			}
			// Despite the name, true here means the value differs from the original, and that sets
			// the flag.
			if (sameObjects) {
				mDirty |= flag;
			} else {
				mDirty &= ~flag;
			}
			saveObject = newObject;
		}

		/// <summary>
		/// Mark an existing asset for deletion. Note that this asset might not have been deleted at the time it has been marked for deletion, so please do not use it until you are sure it has been deleted
		/// </summary>
		public void MarkDeleted ()
		{
			CurrentStatus = Status.DELETED;
		}
		
		/// <summary>
		/// Restore a new asset to its original state. This will undo all modifications to the asset and move it to a EXISTING state, or to a NEW state when it has no backing asset.
		/// </summary>
		public void Restore ()
		{
			// Resetting the properties to the backing values recomputes every flag to clean.
			UpdateProperties ();
			CurrentStatus = mBackingAsset != null ? Status.EXISTING : Status.NEW;
		}

		public enum Status
		{
			EXISTING,
			NEW,
			DELETED
		}
	}
}
