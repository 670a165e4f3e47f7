/*
 * Destroys the assigned destroyObject when this object receives OnClick; nothing happens if none
 * is assigned.
 */
using UnityEngine;

public class DestroyOnClick : MonoBehaviour
{
	public GameObject destroyObject;

	void OnClick()
	{
		if (destroyObject != null)
		{
			Destroy(destroyObject);
		}
	}
}
