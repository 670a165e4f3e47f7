/*
 * Opens a game-preview popup. It hides the object tagged "scrollCamera" if one exists, then
 * instantiates the preview prefab with the prefab's name and local position. Finally it starts the
 * preview animation with a zero parent-button position and level info 0, 1.
 */
using UnityEngine;

public class GachaTutorial_01_script : MonoBehaviour {

	public GameObject aGamePreviewObjectPrefab;

	public void OpenGamePreview()
	{	
		GameObject _tempForCamera = GameObject.FindGameObjectWithTag("scrollCamera");
		if(_tempForCamera != null)	_tempForCamera.SetActive(false);

		GameObject _gameObjectTemp = (GameObject)Instantiate(aGamePreviewObjectPrefab);
		_gameObjectTemp.name = aGamePreviewObjectPrefab.name;
		_gameObjectTemp.transform.localPosition = aGamePreviewObjectPrefab.transform.localPosition;
		
		GamePreviewController aGamePreviewController = _gameObjectTemp.GetComponent<GamePreviewController>();
		aGamePreviewController.SetParentButtonPosition(new Vector3(0.0f,0.0f,0.0f));
		aGamePreviewController.SetLevelInfo(0,1);
		aGamePreviewController.GetComponent<GamePreviewController>().StartGamePreviewAnimation(true);
	}

	void OnDestroy() {
		aGamePreviewObjectPrefab = null;
	}
}
