/*
 * Holds empty 2D trigger enter and exit handlers and an empty Start.
 */
using UnityEngine;

public class CameraScrollColliderScript : MonoBehaviour {

	void OnTriggerEnter2D(Collider2D other)
	{
	}

	void OnTriggerExit2D(Collider2D other)
	{

	}

	// Use this for initialization
	void Start () {
	}
	
}
