using System;
using UnityEngine;

namespace LORVINOR.Base
{
    /// <summary>
    /// One persistent instance of T. Instance takes the T already in the scene, else instantiates the
    /// Resources prefab named by [Prefab], else builds a new object; the object is named after T,
    /// which GameObjectRemoveHelper relies on to drop later copies.
    /// </summary>
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;
        private static event Action OnReset;

        public static T Instance
        {
            get
            {
                // Unity's overloaded == also treats a destroyed instance as null, so it is looked up again.
                if (instance == null)
                {
                    instance = (T)FindObjectOfType(typeof(T));
                }
                if (instance == null)
                {
                    PrefabAttribute prefab = Attribute.GetCustomAttribute(typeof(T), typeof(PrefabAttribute)) as PrefabAttribute;
                    GameObject prefabObject = prefab == null ? null : Resources.Load(prefab.Name ?? typeof(T).Name) as GameObject;
                    GameObject singletonObject = prefabObject == null ? new GameObject(typeof(T).Name) : (GameObject)Instantiate(prefabObject);
                    singletonObject.name = typeof(T).Name;
                    instance = singletonObject.GetComponent<T>();
                    if (instance == null)
                    {
                        instance = singletonObject.AddComponent<T>();
                    }
                    DontDestroyOnLoad(singletonObject);
                }
                return instance;
            }
        }

        /// <summary>
        /// Puts this singleton's object under parent (a null parent leaves it at the root).
        /// </summary>
        public void Load(GameObject parent = null)
        {
            if (parent != null)
            {
                transform.parent = parent.transform;
            }
        }

        /// <summary>
        /// Clears the singleton's state; runs when the reset signal is raised for listeners.
        /// </summary>
        protected virtual void Reset() {}

        /// <summary>
        /// Subscribes Reset to the reset signal of this singleton type.
        /// </summary>
        protected void EnabledResetListener()
        {
            OnReset -= Reset;
            OnReset += Reset;
        }
    }
}
