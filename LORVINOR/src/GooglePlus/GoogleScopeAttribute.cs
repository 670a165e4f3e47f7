/*
 * Attribute for enum fields that attaches a scope string, a display name, a description and an
 * enabled flag; GPlusSettings.GetEnumAttribute reads it back by reflection.
 */
using System;

namespace GooglePlus
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class GoogleScopeAttribute : System.Attribute
    {
        public string Scope;
        public string DisplayName;
        public string Description;
        public bool Enable;

        /// <summary>
        /// The argument order is name, description, scope, enable, which differs from the field
        /// order.
        /// </summary>
        public GoogleScopeAttribute(string name, string description,  string scope, bool enable)
        {
            Scope = scope;
            DisplayName = name;
            Description = description;
            Enable = enable;
        }
    }
}
