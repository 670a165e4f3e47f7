/*
 * Implements PlayerPrefService on Unity's PlayerPrefs. The typed set, get and save helpers pass
 * keys through unchanged, whereas HasKeyByType and DeleteKeyHelper append the given type string to
 * the key first. HasKey tries the key with each of four one-letter suffixes. DeleteAll clears
 * every PlayerPrefs entry, including ones not written through this class.
 */
namespace FENREREN.Core.Storage
{
    using UnityEngine;

    internal class PlayerPrefStorage : PlayerPrefService
    {
        public PlayerPrefStorage() : base()
        {
        }

        public override void SetIntHelper(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public override void SetFloatHelper(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }

        public override void SetStringHelper(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public override bool HasKeyByType(string key, string type)
        {
            // For example, key "score" with type "I" checks the stored key "scoreI".
            return PlayerPrefs.HasKey(key + type);
        }

        public override int GetIntHelper(string key)
        {
            return PlayerPrefs.GetInt(key);
        }

        public override float GetFloatHelper(string key)
        {
            return PlayerPrefs.GetFloat(key);
        }

        public override string GetStringHelper(string key)
        {
            return PlayerPrefs.GetString(key);
        }

        public override void DeleteKeyHelper(string key, string type)
        {
            PlayerPrefs.DeleteKey(key + type);
        }

        public override bool HasKey(string key)
        {
            // Suffixes for int, float, string and object entries; a key counts as present if any
            // typed variant exists.
            string[] types = new string[] { "I", "F", "S", "O" };
            for (int i = 0; i < types.Length; ++i)
            {
                if (PlayerPrefs.HasKey(key + types[i])) {
                    return true;
                }
            }
            return false;
        }

        public override bool SaveSyncHelper()
        {
            PlayerPrefs.Save();
            // True is returned unconditionally once PlayerPrefs.Save has run.
            return true;
        }

        public override void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
