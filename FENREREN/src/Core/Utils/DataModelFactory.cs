using System;
using System.Collections.Generic;
using System.Reflection;

namespace FENREREN.Core.Utils
{
    internal static class DataModelFactory
    {
        /// <summary>
        /// Builds a T with its parameterless constructor and sets each field named by a key of
        /// the dictionary (as written by ToDictionary); other keys, such as "o_type", are skipped.
        /// </summary>
        internal static T CreateDataModel<T>(Dictionary<string, object> data) where T : new()
        {
            T model = new T();
            foreach (KeyValuePair<string, object> entry in data)
            {
                FieldInfo field = typeof(T).GetField(entry.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                {
                    field.SetValue(model, entry.Value == null ? null : Convert.ChangeType(entry.Value, field.FieldType));
                }
            }
            return model;
        }
    }
}
