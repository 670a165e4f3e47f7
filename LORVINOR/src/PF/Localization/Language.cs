global using Language = PF.Localization.Language;
using System.Collections.Generic;
using FENREREN.Lib.JsonUtil;
using UnityEngine;

namespace PF.Localization
{
    /// <summary>
    /// Localized strings by key, read once from the Resources text asset "Language", a JSON object of
    /// key to text. A key with no text is returned as it is.
    /// </summary>
    public static class Language
    {
        private static Dictionary<string, object> strings;

        public static string Get(string key)
        {
            if (strings == null)
            {
                TextAsset table = Resources.Load("Language") as TextAsset;
                strings = table == null || string.IsNullOrEmpty(table.text) ? new Dictionary<string, object>() : JsonUtil.Deserialize(table.text);
            }
            object text;
            return strings.TryGetValue(key, out text) && text != null ? text.ToString() : key;
        }
    }
}
