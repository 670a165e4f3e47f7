/*
 * Holds formatting and comparison helpers. Print renders any object as text. It sends generic
 * lists to PrintList and generic dictionaries to PrintDict, which calls Print back for each key
 * and value. DateTime values are written as UTC text. DictEquals compares two string-keyed
 * dictionaries entry by entry. GetPlatform maps the running platform to a short label and caches
 * it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FENREREN.Core.Storage;
using UInt17 = System.UInt16;
using UInt35 = System.UInt32;
using UInt71 = System.UInt64;
using System.Security.Cryptography;
using UnityEngine;

namespace FENREREN.Core.Utils
{
	public static class Util
	{
		public static string Print (this object o)
		{
			string ret = string.Empty;
			if(o != null){
				ret = o.ToString ();
				var type = o.GetType ();
				if(type.IsGenericType) {
					if(type.GetGenericTypeDefinition () == typeof(List<>)) {
						var elementType = type.GetGenericArguments () [0];
						// PrintList is looked up by name through reflection and closed over the
						// runtime element type. Renaming it, or changing it from static
						// non-public, makes GetMethod return null.
						var method = typeof(Util).GetMethod ("PrintList", BindingFlags.Static | BindingFlags.NonPublic);
						var genericMethod = method.MakeGenericMethod(elementType);
						ret = (string)genericMethod.Invoke (null, new System.Object[]{o});
					}else if(type.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
						try {
							var keyType = type.GetGenericArguments () [0];
							var valueType = type.GetGenericArguments () [1];
							var method = typeof(Util).GetMethod ("PrintDict", BindingFlags.Static | BindingFlags.NonPublic);
							var genericMethod = method.MakeGenericMethod(keyType, valueType);
							// Every call from Print starts at level 0, so nested dictionaries are
							// not indented further than their parent.
							ret = (string)genericMethod.Invoke (null, new System.Object[]{o, 0});
						} catch (Exception){
							//Probably our dictionary cannot be printed
							ret = o.ToString ();
						}
					}
				//Cast DateTime to our compatible format
				}else if(type == typeof(DateTime)){
					// ISO 8601 in UTC, for example 2024-03-05T08:09:10.123Z.
					var format = "yyyy-MM-ddTHH:mm:ss.fffZ";
					// The value is converted to UTC first. A Local time of 09:00 at UTC+1 prints
					// as 08:00:00.000Z.
					ret = ((DateTime)o).ToUniversalTime().ToString(format);
				}
			}
			return ret;
		}

		internal static string PrintList<T>(List<T> list){
			if(list != null){
				if(list.Count > 0){
					var words = new string [list.Count];
					var enumerator = list.GetEnumerator ();
					for(int i = 0; i < words.Length && enumerator.MoveNext(); i++) {
						if(enumerator.Current != null){
							words [i] = enumerator.Current.ToString ();
						}else{
							words [i] = "null";
						}
					}
					// For example, a list of 1, null and 3 gives "[ 1,null,3 ]".
					return "[ " + String.Join (",", words) + " ]";
				}else{
					return "[]";
				}
			}else{
				return string.Empty;
			}
		}

		static string PrintDict<TKey,TVal>(Dictionary<TKey, TVal> resource, int level){
			if(resource != null){
				var levelStr = new string('\t',level);
				var ret = levelStr + "{";
				bool firstItem = true;
				foreach(var entry in resource){
					if(!firstItem){
						ret += ",";
					}
					ret += "\n";
					var item = string.Empty;
					// A null value leaves item empty, so the line ends right after the colon.
					if(entry.Value != null){
						if(entry.Value.GetType() == typeof(string)){
							item = "\"" + Util.Print(entry.Value) + "\"";
						}else{
							item = Util.Print(entry.Value);
						}
					}
					ret += levelStr + "\t\"" + Util.Print(entry.Key) + "\": " + item;
					firstItem = false;
				}
				// For example, a dictionary holding a=1 at level 0 gives "{", then a tab and "a":
				// 1, then "}", each on its own line.
				ret += "\n" + levelStr + "}";
				return ret;
			}else{
				return string.Empty;
			}
		}

		public static bool DictEquals(Dictionary<string, object> d1, Dictionary<string, object> d2) {
			if(d1 == d2){
				return true;
			}
			// Checking counts first lets the loop walk d1 alone: equal counts plus every d1 key
			// found in d2 means the key sets match.
			if(d1 == null || d2 == null || d1.Count != d2.Count){
				return false;
           	}
           	foreach (KeyValuePair<string,object> kvp in d1) {
				if(d2.ContainsKey(kvp.Key)){
					var v1 = kvp.Value;
					var v2 = d2[kvp.Key];
					// The XOR is true when exactly one of the two values is null.
					if(v1 == null ^ v2 == null){
						return false;
					}
					// Values use their own Equals, so nested dictionaries with equal contents
					// still compare unequal unless they are the same instance.
					if(v1 != null && !v1.Equals(v2)){
						return false;
					}
				}else{
					return false;
				}
			}
			return true;
		}

		static string sPlatform;
		internal static string GetPlatform()
		{
			// The label is computed on the first call only; later calls return the cached string.
			if(sPlatform == null) {
				try {
					if (Application.platform == RuntimePlatform.IPhonePlayer) {
						sPlatform = "ios";
					} else if (Application.platform == RuntimePlatform.Android) {
						sPlatform = "android";
					} else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor) {
						sPlatform = "unityeditor";
					} else if (Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer) {
						sPlatform = "webplayer";
					} else {
						sPlatform = "other";
					}
				} catch (System.MissingMethodException ){
					sPlatform = "other";
				}
			}
			return sPlatform;
		}
	}
}
