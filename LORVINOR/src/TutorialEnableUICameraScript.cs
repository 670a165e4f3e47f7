/*
 * On Start, reactivates a scroll-view camera object, found by tag, by name, or both. When
 * isUICamera is set, it also enables that object's UICamera component.
 */
using UnityEngine;

public class TutorialEnableUICameraScript : MonoBehaviour
{
		// for enabling access to camera of scroll views
		public string tagName;
		public string objName;
		public bool isUICamera;
	
		void Start ()
		{
				if (!string.IsNullOrEmpty (tagName)) {
						EnableCameraByTag (tagName);
				}
				
				if (!string.IsNullOrEmpty (objName)) {
						EnableCameraByObjectName (objName);
				}
		}

		public void EnableCameraByTag (string _tagName)
		{
				// FindGameObjectWithTag and Find return only active objects, so an already
				// inactive target is not found and nothing happens.
				GameObject go = GameObject.FindGameObjectWithTag (_tagName);
				if (go != null) {
						go.SetActive (true);
						if (isUICamera) {
								go.GetComponent <UICamera>().enabled = true;
						}
				}
		}
		
		void EnableCameraByObjectName (string _objName)
		{
				GameObject go = GameObject.Find (_objName);
				if (go != null) {
						go.SetActive (true);
						if (isUICamera) {
								go.GetComponent <UICamera>().enabled = true;
						}
				}
		}
}
