/*
 * Model base class that flags edits to its Custom dictionary through IsModified. SetCustom creates
 * the dictionary on first use and sets one entry, while SetAllCustom replaces it with a copy. Both
 * set IsModified, and nothing here clears it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FENREREN.Core
{
	[System.Serializable]
	public abstract class MutableFENRERENModel : FENRERENModel
	{
	    internal MutableFENRERENModel(Dictionary<string, object> resource) : base(resource) {}

	    internal MutableFENRERENModel(SerializationInfo info, StreamingContext context)
	        : base(info, context) {}

	    internal bool IsModified { get; set; }

	    public void SetCustom(string key, object value)
	    {
	        // An empty key also throws ArgumentNullException.
	        if (string.IsNullOrEmpty(key)) throw new ArgumentNullException("key");

	        if (Custom == null)
	            Custom = new Dictionary<string, object>();

	        // The indexer overwrites an existing entry with the same key instead of throwing.
	        Custom[key] = value;
	        IsModified = true;
	    }

	    public void SetAllCustom(Dictionary<string, object> custom)
	    {
	        if (custom == null) throw new ArgumentNullException("custom");

	        // Copy Dictionary so no outside references are kept
	        Custom = new Dictionary<string, object>(custom);
	        IsModified = true;
	    }

		/// <summary>
		/// Adds nothing to the base data, so IsModified is not written here.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
		}
	}
}
