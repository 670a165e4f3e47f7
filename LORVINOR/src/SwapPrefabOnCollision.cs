/*
 * On each 2D collision, replaces the spawned object with the next prefab in the list and wraps
 * around at the end. Instances are placed at this object's position but are not made its children.
 */
using UnityEngine;

public class SwapPrefabOnCollision : MonoBehaviour {

	public GameObject[] objects;
	private int currentIndex;
	private GameObject currentObject;

	void Start () {
		if (objects.Length > 0) {
			currentIndex = 0;
			currentObject = Instantiate(objects[currentIndex], transform.position, Quaternion.identity) as GameObject;
		}
	}

	void OnCollisionEnter2D(Collision2D collision){
		if (objects.Length > 0) {
			// With two prefabs the index alternates 0, 1, 0, and so on.
			currentIndex = (currentIndex + 1)%objects.Length;
			if(currentObject != null) {
				Destroy (currentObject);
			}
			currentObject = Instantiate(objects[currentIndex], transform.position, Quaternion.identity) as GameObject;
		}
	}
}
