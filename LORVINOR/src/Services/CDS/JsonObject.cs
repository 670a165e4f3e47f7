/*
 * Holds a JSON payload as a dictionary, built with chained Item calls and serialized through
 * Newtonsoft.Json. Create parses text: blank text becomes an empty object, a top-level array is
 * wrapped under "list", and other text that is not an object goes under "content". Invalid JSON is
 * logged and gives null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Services.CDS {
	public class JsonObject : Dictionary<string,object> {
		public JsonObject() : base(){}

		public static JsonObject Create(string data="{}") {
			JsonObject jsonObject=null;
			data = data.Trim ();
			if (string.IsNullOrEmpty(data)) {
				data = "{}";
			} else if (data.StartsWith ("[") && data.EndsWith ("]")) {
				data = "{'list': "+data+"}";
			} else if (!data.StartsWith ("{") || !data.EndsWith ("}")) {
				// The text is written as an escaped JSON string value inside the wrapping.
				data = "{'content': " + Newtonsoft.Json.JsonConvert.ToString (data) + "}";
			}
			try {
				jsonObject = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonObject> (data);
			} catch(Newtonsoft.Json.JsonReaderException e) {
				Debug.LogError ("Cannot create JsonObject from invalid JSON: " + e);
			}
			return jsonObject;
		}

		public static JsonObject Create<T>(Dictionary<string,T> data){
			JsonObject instance = new JsonObject ();
			foreach(KeyValuePair<string,T> entry in data) {
				instance.Item (entry.Key, entry.Value);
			}
			return instance;
		}

		/// <summary>
		/// Add throws on a duplicate key, so each key can be set only once per object unless
		/// RemoveKeys clears it first.
		/// </summary>
		public JsonObject Item(string key, object value) {
			Add (key, value);
			return this;
		}

		/// <summary>
		/// Chosen when zero or two or more values follow the key; they are stored together as one
		/// array value.
		/// </summary>
		public JsonObject Item(string key, params object[] values) {
			Add (key, values);
			return this;
		}

		public JsonObject RemoveKeys(params string[] keys) {
			foreach (string key in keys) {
				Remove (key);
			}
			return this;
		}

		/// <summary>
		/// Returns the UTF-8 bytes of the JSON text that ToString produces.
		/// </summary>
		public byte[] ToBytes() {
			return System.Text.Encoding.UTF8.GetBytes(this.ToString());
		}

		public override string ToString()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject (this);
		}
	}
}
