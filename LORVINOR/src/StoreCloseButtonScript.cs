/*
 * Clears the app controller's stored pre-store scene name when clicked.
 */
using UnityEngine;
using LORVINOR.Base;

public class StoreCloseButtonScript : MonoBehaviour

{

	void Start () {
	
	}
	
	void OnClick()
	{
		Singleton<AppController>.Instance.sceneNameBeforeStore = null;
	}
}
