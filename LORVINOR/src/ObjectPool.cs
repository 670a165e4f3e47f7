using UnityEngine;

/* Object Pool (?)
//
//  PURPOSE: Used for pooling bubbles and particle effects to improve performance.
//
*/
public class ObjectPool : MonoBehaviour {

    public static ObjectPool instance;
    /// <summary>
    /// Parallel to pooledObjects: the prefab name at one index owns the list at the same index.
    /// </summary>
    private System.Collections.Generic.List<string> objectPrefabs;
    // A list of game objects by type that have been pooled.
    private System.Collections.Generic.List<System.Collections.Generic.List<GameObject>> pooledObjects;
    private GameObject containerObject;
    private GameObject activeObjectsContainer;

    void Awake()
    {
		instance = this;
        // Create an empty container game object that will serve as a parent for all pooled objects.
        containerObject = new GameObject("ObjectPool");
        containerObject.transform.parent = this.transform;
        
        activeObjectsContainer = new GameObject("ActiveObjectPool");
        activeObjectsContainer.transform.parent = this.transform;

        objectPrefabs = new System.Collections.Generic.List<string>();
        pooledObjects = new System.Collections.Generic.List<System.Collections.Generic.List<GameObject>>();
    }

    // Get an object for the specific type, create a new one if the pool is empty
    public GameObject GetObjectForType(GameObject objectType)
    {
        // Find the list of pooled object for this prefab. (We compare by name.)
        int index = objectPrefabs.IndexOf(objectType.name);
        
        // If the given type doesn't exist, add it to the list of pooled objects.
        if (index < 0)
        {
            objectPrefabs.Add(objectType.name);
            
            pooledObjects.Add(new System.Collections.Generic.List<GameObject>());
            index = objectPrefabs.Count - 1;
        }

        // Check if there's an object in the pool for this type. (Some pooled objects might have been destroyed meanwhile.)
        while (pooledObjects[index].Count > 0)
        {
            GameObject result = pooledObjects[index][0];
            pooledObjects[index].RemoveAt(0);

            // Destroyed pooled entries compare equal to null and are dropped until a live one is
            // found.
            if (result != null)
            {
                result.transform.parent = activeObjectsContainer.transform;

                result.SetActiveRecursively(true);
                return result;
            }
        }

        // If there's no object in the pool for this type, create one.
        GameObject newObj = Instantiate(objectType) as GameObject;
        // Instances get the prefab name without a clone suffix so PoolObject finds the same list
        // by name.
        newObj.name = objectType.name;
        newObj.transform.parent = activeObjectsContainer.transform;

        return newObj;
    }

    // Add an object to the pool.
    public void PoolObject(GameObject obj)
    {
        if (obj != null)
        {
            // Find the list of pooled object for this prefab. (We compare by name.)
            int index = objectPrefabs.IndexOf(obj.name);

            // If the given type doesn't exist, add it to the list of pooled objects.
            if (index < 0)
            {
                objectPrefabs.Add(obj.name);

                pooledObjects.Add(new System.Collections.Generic.List<GameObject>());
                index = objectPrefabs.Count - 1;
            }

            // Deactivate the object, parent it and store it in the pool.
            obj.SetActiveRecursively(false);
            // Pooled objects are moved under the inactive container so PoolActiveObjects does not
            // pick them up again.
            obj.transform.parent = containerObject.transform;

            // The same object pooled twice is added twice to the list.
            pooledObjects[index].Add(obj);
        }
    }
    
    // Move all of the game objects out of the active container and store 
    // them in the inactive one.
    public void PoolActiveObjects () 
    {
        // We need to cache the gameobjects inside the container as they change their parent within the loop (and thus 
        //  modify the the iterator).
        System.Collections.Generic.List<GameObject> currentChildren = new System.Collections.Generic.List<GameObject>();
        foreach (Transform child in activeObjectsContainer.transform)
        {
            currentChildren.Add(child.gameObject);
        }

        foreach (GameObject child in currentChildren)
        {
            PoolObject(child);
        }
    }

	void OnDestroy()
	{
		objectPrefabs = null;
		pooledObjects = null;
	}
}//	End of Class 
