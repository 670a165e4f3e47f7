/*
 * Spawns the prefab at the pointer when this object is pressed, keeps it under the pointer while
 * held, and destroys it on release.
 */
using UnityEngine;

public class InputPrefab : MonoBehaviour {
		
		public GameObject prefab;
		
		private GameObject currentObj;

		private bool touching;

	void OnMouseDown() {
        touching = true;
        Vector3 pos = camera.ScreenToWorldPoint(Input.mousePosition);
        // Forces z to 0 so the spawned object sits on the 2D plane rather than at the camera's
        // depth.
        pos.z = 0;
        currentObj = (GameObject)Instantiate(prefab, pos, Quaternion.identity);
    }

    void OnMouseDrag() {
        OnMouseStay();
    }

    void OnMouseStay() {
        if (currentObj != null && touching) {
            Vector3 pos = camera.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            currentObj.transform.position = pos;
        }
    }

    void OnMouseUp() {
        touching = false;
        if (currentObj != null) {
            Destroy(currentObj);
        }
    }

	void OnDestroy() {
		prefab = null;
	}
}//End of Class
