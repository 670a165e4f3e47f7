/*
 * Destroys createdObject and returns true when more than one GameObject carries objectName;
 * otherwise it returns false.
 */
using UnityEngine;

public class GameObjectRemoveHelper : MonoBehaviour
{	
	// Find and remove game object
	public static bool FindAndRemoveGameObject(GameObject createdObject, string objectName)
	{
		// FindObjectsOfType returns only active objects, so inactive objects with the same name
		// are not counted.
		GameObject[] gameObjectList = FindObjectsOfType(typeof(GameObject)) as GameObject[];

		int findCount = 0;
		foreach(GameObject gameObject in gameObjectList)
		{
			if(gameObject.name.Equals(objectName))
			{
				findCount++;
			}
		}

		if(findCount > 1)
		{
			Destroy(createdObject);
			return true;
		}

		return false;
	}
}
