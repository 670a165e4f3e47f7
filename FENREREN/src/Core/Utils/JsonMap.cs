/*
 * Turns a JSON string into an object of a type named at run time, resolving the name to a Type and
 * then handing both to LitJson's JsonMapper.
 */
using UnityEngine;
using System;
using LitJson;
using System.Reflection;

namespace FENREREN.Core.Utils
{
    /// <summary>
    /// Abstracts lit json
    /// </summary>
    class JsonMap : JsonMapper
    {
        public JsonMap() { }

        /// <summary>
        /// converts json string to object of type type
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="type">Type.</param>
        /// <param name="json">Json.</param>
        internal static object ToObject(String type, string json) {
            JsonReader jr = new JsonReader(json);
            return JsonMapper.ToObject(json, GetType (type));
        }

        /// <summary>
        /// Gets the type for a type name
        /// </summary>
        /// <returns>The type.</returns>
        /// <param name="typeName">Type name.</param>
        internal static Type GetType(String typeName) {
			// Type.GetType resolves assembly-qualified names and names found in the calling
			// assembly or the core library; other names fall through to the assembly scan below.
			Type type = System.Type.GetType(typeName);
          
            if (type != null) {
				return type;
			}
            
			Type typeImpl = System.Type.GetType(typeName);
			if (typeImpl != null) {
				return typeImpl;
			}
            
			// Scans every loaded assembly and returns the first that defines the full type name,
			// or null when none does.
			Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies) {
				type = assembly.GetType(typeName);
				typeImpl = assembly.GetType(typeName);
				if (type != null) {
					return type;
				} if (typeImpl != null) {
					return typeImpl;
				}
			}
			return null;
        }
    }
}
