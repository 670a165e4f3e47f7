/*
 * Cycles through a list of prefabs on each click, keeping exactly one instance at a time as a
 * child of this object. Each instance gets a ClickableObjectPrefab that sends its own clicks back
 * here, so clicking the visible child also advances the cycle.
 */
using UnityEngine;

public class ClickableObject : MonoBehaviour {

	public GameObject[] prefabs;
	private GameObject currentPrefab;
	private int currentIndex;

	void Start(){
		if (prefabs.Length > 0) {
			currentIndex = 0;
			currentPrefab = Instantiate(prefabs[currentIndex], transform.position, Quaternion.identity) as GameObject;
			currentPrefab.transform.parent = transform;
			// Without this forwarder, clicks that land on the child's collider would not reach
			// OnMouseDown here.
			currentPrefab.AddComponent<ClickableObjectPrefab>().setParent(this);
		}
	}
	public void OnMouseDown(){
		if(prefabs.Length > 0){
			// Wraps around the list: with three prefabs the index goes 0, 1, 2, then back to 0.
			currentIndex = (currentIndex + 1)%prefabs.Length;
			Destroy(currentPrefab);
			currentPrefab = Instantiate(prefabs[currentIndex], transform.position, Quaternion.identity) as GameObject;
			currentPrefab.transform.parent = transform;
			currentPrefab.AddComponent<ClickableObjectPrefab>().setParent(this);
		}
	}
}
