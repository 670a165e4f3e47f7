using System;

namespace FENREREN.Core.Interfaces
{
    /// <summary>
    /// Key-value storage of typed values; a key holds one value type at a time.
    /// </summary>
    internal interface IStorage
    {
        void SetInt(string key, int value);

        void SetFloat(string key, float value);

        void SetString(string key, string value);

        void SetObject(string key, object value);

        int GetInt(string key);

        float GetFloat(string key);

        string GetString(string key);

        object GetObject(string key);

        bool HasKey(string key);

        void DeleteKey(string key);

        void DeleteAll();

        void Save(Action<bool> callback);

        bool SaveSync();
    }
}
