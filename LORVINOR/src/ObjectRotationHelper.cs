/*
 * Turns targetObject about its Y axis while the mouse button is held, by the horizontal distance
 * moved since the previous frame. Update tracks the press state in bMouseDown and feeds pointer
 * positions to HandleRotation. HandleRotation treats Vector3.zero in lastDraggingPosition as "no
 * previous point".
 */
using System;
using UnityEngine;

// Object rotaion helper class
public class ObjectRotationHelper : MonoBehaviour {

	public GameObject targetObject;
	private Vector3 lastDraggingPosition = Vector3.zero;
	private bool bMouseDown = false;

	void Start()
	{
    }
    
	// Update is called once per frame
	void Update () {

		if(targetObject != null)
		{
			if(Input.touchCount == 0)
			{
				for (int index = Input.touchCount - 1; index >= 0; index--)
				{
					Touch touch = Input.GetTouch(index);				
					switch (touch.phase)
					{
						// Mouse button down
						case TouchPhase.Began:
							bMouseDown = true;
							break;
						case TouchPhase.Ended:
							lastDraggingPosition = Vector3.zero;
							bMouseDown = false;
							break;
						case TouchPhase.Moved:
							HandleRotation (touch.position);
							break;						
					}
				}
			}

			// Mouse button down
			if (Input.GetMouseButtonDown(0))
			{
				bMouseDown = true;
	        }
			// Mouse button up
			else if (bMouseDown && Input.GetMouseButtonUp(0))
			{
				lastDraggingPosition = Vector3.zero;
				bMouseDown = false;
			}
			else if(bMouseDown)
			{
				HandleRotation (Input.mousePosition);
			}
		}
	}

	private void HandleRotation(Vector3 currentDraggingPosition)
	{
		// The first frame of a drag only records the point, so rotation begins on the second
		// frame. Example: moving from x=300 to x=280 turns the target by +20 about Y.
		if (lastDraggingPosition == Vector3.zero)
		{
			lastDraggingPosition = currentDraggingPosition;
		}
		else if (targetObject != null)
		{
			targetObject.transform.Rotate(new Vector3(0f, lastDraggingPosition.x - currentDraggingPosition.x));				
		}
		
		lastDraggingPosition = currentDraggingPosition;
	}
}
