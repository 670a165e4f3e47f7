/*
 * Moves the main camera up and down. While the game is in the feeding state it follows the sling.
 * Otherwise, after round 0, it eases back to its starting height, which Awake captures from the
 * object tagged MainCamera.
 */
using UnityEngine;

public class CameraScrollObjectScript : MonoBehaviour {

	public float topCameraPosition = 22;
	public float cameraPadding = 1;

	public float cameraSpeed = 2;

	private Vector3 levelCameraOriginalPos;
	private Camera levelCamera;

	void Awake()
	{
		GameObject cameraObj = GameObject.FindWithTag("MainCamera");
		
		if (cameraObj != null)
		{
			levelCamera = cameraObj.camera;
			if (levelCamera != null)
			{
				levelCameraOriginalPos = levelCamera.transform.position;
			}
		}
	}

	void Update()
	{
		if (SlingGameManager.instance.state == SlingGameState.FEEDING)
		{
			Vector3 slingPos = SlingGameManager.instance.sling.gameObject.transform.position;

			// The camera follows only when the sling is outside the padding band and still moving
			// away, for example camera at 5, padding 1, sling at 7 and rising.
			if (slingPos.y > levelCamera.transform.position.y + cameraPadding && SlingGameManager.instance.sling.rigidbody2D.velocity.y >= 0
			    || slingPos.y < levelCamera.transform.position.y - cameraPadding && SlingGameManager.instance.sling.rigidbody2D.velocity.y <= 0)
			{
				// Kept between the starting height and topCameraPosition.
				float desiredPos = Mathf.Clamp(slingPos.y, levelCameraOriginalPos.y, topCameraPosition);
				// Each frame the camera covers a cameraSpeed*deltaTime share of the gap: 2 × 0.02
				// is 4%, so from 5 toward 7 it moves to 5.08.
				float finalPos = Mathf.Lerp(levelCamera.transform.position.y, desiredPos, cameraSpeed * Time.deltaTime);
				levelCamera.transform.position = new Vector3( levelCamera.transform.position.x, finalPos, levelCamera.transform.position.z);
			}
		}
		else
		{
			// In round 0 the camera stays where it is.
			if (SlingGameManager.instance.currentRound != 0)
			{
				float finalPos = Mathf.Lerp(levelCamera.transform.position.y, levelCameraOriginalPos.y, cameraSpeed * Time.deltaTime);
				levelCamera.transform.position = new Vector3( levelCamera.transform.position.x, finalPos, levelCamera.transform.position.z);
			}
		}
	}
}
