/*
 * Turns objects into the dictionaries, lists and scalars that MiniJSON writes, and reads JSON text
 * back only when its top level is an object. Serialize first rewrites the object graph recursively
 * through ToJsonValue, then passes the result to Json.Serialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FENREREN.Lib.MiniJSON;

namespace FENREREN.Lib.JsonUtil
{
    /// <summary>
    /// JSON helpers over MiniJSON. Serialize writes an object that has a ToDictionary() method
    /// as that dictionary; other objects are written as MiniJSON writes them.
    /// </summary>
    public static class JsonUtil
    {
        /// <summary>
        /// Returns null when the text is not a JSON object.
        /// </summary>
        public static Dictionary<string, object> Deserialize(string json)
        {
            return Json.Deserialize(json) as Dictionary<string, object>;
        }

        public static string Serialize(object obj)
        {
            return Json.Serialize(ToJsonValue(obj));
        }

        public static int GetIntValue(Dictionary<string, object> dict, string key)
        {
            // MiniJSON yields long or double. Convert.ToInt32 throws on values past int range and
            // rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. A missing key throws
            // KeyNotFoundException.
            return Convert.ToInt32(dict[key]);
        }

        private static object ToJsonValue(object obj)
        {
            // Strings are tested ahead of IEnumerable, so "ab" is not written as a list of
            // characters.
            if (obj == null || obj is string || obj.GetType().IsPrimitive || obj is decimal || obj is Enum)
            {
                return obj;
            }
            if (obj is IDictionary)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (DictionaryEntry entry in (IDictionary)obj)
                {
                    // Keys become strings, so an int key 5 is written as "5".
                    dict[entry.Key.ToString()] = ToJsonValue(entry.Value);
                }
                return dict;
            }
            if (obj is IEnumerable)
            {
                List<object> list = new List<object>();
                foreach (object item in (IEnumerable)obj)
                {
                    list.Add(ToJsonValue(item));
                }
                return list;
            }
            // Only a parameterless ToDictionary of any visibility is picked. Its result is
            // converted again, so nested objects with their own ToDictionary are expanded too.
            MethodInfo toDictionary = obj.GetType().GetMethod("ToDictionary", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (toDictionary != null && typeof(IDictionary).IsAssignableFrom(toDictionary.ReturnType))
            {
                return ToJsonValue(toDictionary.Invoke(obj, null));
            }
            return obj;
        }
    }
}
