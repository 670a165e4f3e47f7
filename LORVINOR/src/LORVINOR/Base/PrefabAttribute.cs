using System;

namespace LORVINOR.Base
{
    /// <summary>
    /// Names the Resources prefab that Singleton&lt;T&gt;.Instance instantiates when no instance exists yet.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PrefabAttribute : Attribute
    {
        public string Name { get; private set; }

        public PrefabAttribute() {}

        public PrefabAttribute(string name)
        {
            Name = name;
        }
    }
}
