/*
 * Moves a background layer by dragging or by device tilt. On each Update while touchEnabled, a
 * mouse press starts a drag and its release ends it. During a drag the layer follows the pointer's
 * motion; otherwise the accelerometer nudges it a fixed step per frame within plus or minus
 * accelerationMaxMovingDistance. For parallax, bgLayer divides the motion by a per-layer factor,
 * which for a drag is 1.5, 2 and 1.1 for LAYER1 to LAYER3. When the reference object reaches the
 * screen-sized bounds, an iTween move pushes the layer back, and iTweenStarted blocks other moves
 * until MouseDownDone clears it.
 */
using UnityEngine;

public class ViewAreaMoveScript : MonoBehaviour {
	
	public GameObject layer0Obj;
	public GameObject movingLayer;
	/// <summary>
	/// NONE moves movingLayer at full pointer speed and bounds-checks movingLayer itself; any other
	/// value bounds-checks layer0Obj instead.
	/// </summary>
	public BG_LAYER bgLayer = BG_LAYER.NONE;
	private bool bMouseDown;
	public bool verticalOnly;
	public bool horizontalOnly;
	public bool touchEnabled;
	
	/// <summary>
	/// Pointer position from the previous frame. Vector3.zero means no drag is in progress, so the
	/// next drag frame only records a start point.
	/// </summary>
	private Vector3 lastDraggingPosition = Vector3.zero;
	public float accelerationMaxMovingDistance = 15f;
	public float accelerationMaxMovingSpeed = 1f;
	
	/// <summary>
	/// Set while the bounce-back tween runs; it blocks tilt moves and the start of new tweens.
	/// </summary>
	private bool iTweenStarted = false;
	
	// Update is called once per frame
	void Update () {
		if (touchEnabled)
		{
			if (Input.touchCount == 0)
			{
				for (int i = Input.touchCount - 1; i >= 0; i--)
				{
					Touch t = Input.GetTouch(i);
					
					switch (t.phase)
					{
					case TouchPhase.Began:
						bMouseDown = true;
						break;
					case TouchPhase.Ended:
						lastDraggingPosition = Vector3.zero;
						bMouseDown = false;
						break;
					case TouchPhase.Moved:
						HandleMovement(t.position, false);
						break;
					}
				}
			}
			
			// A release ends the drag through MouseDownDone, which also clears the tween flag and
			// the last position.
			if (Input.GetMouseButtonDown(0)) 
				bMouseDown = true;
			else if (bMouseDown && Input.GetMouseButtonUp(0))	
				MouseDownDone();
				
			// Tilt applies only while no drag is held.
			if(bMouseDown)
				HandleMovement(Input.mousePosition);
			else
				HandleMovement(Input.acceleration, true);
		}
	}
	
	/// <summary>
	/// isAcceleration selects tilt mode, where the vector is Input.acceleration rather than a
	/// screen position.
	/// </summary>
	private void HandleMovement(Vector3 currentDraggingPosition, bool isAcceleration = false)
	{
		if(isAcceleration)
		{
			float accX,accY;
			accX = movingLayer.transform.localPosition.x;
			accY = movingLayer.transform.localPosition.y;
			// The tilt sign picks the direction: a negative x moves the layer one step toward
			// positive x while it is still below the limit. For example, at speed 1, LAYER1 adds
			// 1/1.5, about 0.67, per frame until x is no longer below 15.
			if(currentDraggingPosition.x < 0)
			{
				if(movingLayer.transform.localPosition.x < accelerationMaxMovingDistance)
				{
					accX = movingLayer.transform.localPosition.x + accelerationMaxMovingSpeed;
					
					if(bgLayer == BG_LAYER.LAYER1)					
						accX = movingLayer.transform.localPosition.x + accelerationMaxMovingSpeed/1.5f;					
					else if(bgLayer == BG_LAYER.LAYER2)					
						accX = movingLayer.transform.localPosition.x + accelerationMaxMovingSpeed/1.5f;		
					else if(bgLayer == BG_LAYER.LAYER3)					
						accX = movingLayer.transform.localPosition.x + accelerationMaxMovingSpeed/1.1f;	
				}
			}
			else if(currentDraggingPosition.x > 0)
			{
				// Toward negative x, LAYER1 and LAYER2 divide by 2 instead of 1.5, so for these
				// layers this step is smaller than the opposite one.
				if(movingLayer.transform.localPosition.x > -accelerationMaxMovingDistance)
				{
					accX = movingLayer.transform.localPosition.x - accelerationMaxMovingSpeed;
					
					if(bgLayer == BG_LAYER.LAYER1)					
						accX = movingLayer.transform.localPosition.x - accelerationMaxMovingSpeed/2f;					
					else if(bgLayer == BG_LAYER.LAYER2)					
						accX = movingLayer.transform.localPosition.x - accelerationMaxMovingSpeed/2f;		
					else if(bgLayer == BG_LAYER.LAYER3)					
						accX = movingLayer.transform.localPosition.x - accelerationMaxMovingSpeed/1.1f;	
				}
			}
			
			if(currentDraggingPosition.y < 0)
			{
				if(movingLayer.transform.localPosition.y < accelerationMaxMovingDistance)
				{
					accY = movingLayer.transform.localPosition.y + accelerationMaxMovingSpeed;
					
					if(bgLayer == BG_LAYER.LAYER1)					
						accY = movingLayer.transform.localPosition.y + accelerationMaxMovingSpeed/1.5f;					
					else if(bgLayer == BG_LAYER.LAYER2)					
						accY = movingLayer.transform.localPosition.y + accelerationMaxMovingSpeed/1.5f;		
					else if(bgLayer == BG_LAYER.LAYER3)					
						accY = movingLayer.transform.localPosition.y + accelerationMaxMovingSpeed/1.5f;	
				}
			}
			else if(currentDraggingPosition.y > 0)
			{
				if(movingLayer.transform.localPosition.y > -accelerationMaxMovingDistance)
				{
					accY = movingLayer.transform.localPosition.y - accelerationMaxMovingSpeed;
					
					if(bgLayer == BG_LAYER.LAYER1)					
						accY = movingLayer.transform.localPosition.y - accelerationMaxMovingSpeed/2f;					
					else if(bgLayer == BG_LAYER.LAYER2)					
						accY = movingLayer.transform.localPosition.y - accelerationMaxMovingSpeed/2f;		
					else if(bgLayer == BG_LAYER.LAYER3)					
						accY = movingLayer.transform.localPosition.y - accelerationMaxMovingSpeed/1.1f;	
				}
			}
			
			// Tilt does not move the layer while a bounce-back tween runs.
			if(!iTweenStarted)
				movingLayer.transform.localPosition = new Vector3(accX, accY, movingLayer.transform.localPosition.z);
		}
		else
		{
			// The first frame of a drag only records the start point, so the layer does not jump
			// by the distance from zero.
			if(lastDraggingPosition == Vector3.zero)
			{
				lastDraggingPosition = currentDraggingPosition;
				return;
			}
			
			GameObject targetObj = movingLayer;
			
			if(bgLayer != BG_LAYER.NONE)
				targetObj = layer0Obj;
			
			if(movingLayer != null)
			{
				// Drags apply only while the reference object is strictly inside plus or minus
				// half the screen width and height; at or past an edge the stopper branch runs
				// instead.
				if(targetObj.transform.localPosition.x > -Screen.width/2 && targetObj.transform.localPosition.x < Screen.width/2
					&& targetObj.transform.localPosition.y > -Screen.height/2 && targetObj.transform.localPosition.y < Screen.height/2 )
				{
					// The layer moves by this frame's pointer delta divided by the layer's factor.
					// For example, a pointer moving from x 100 to x 130 on LAYER2 raises the
					// layer's x by 15.
					float finalX = movingLayer.transform.localPosition.x - ((lastDraggingPosition.x - currentDraggingPosition.x));
					float finalY = movingLayer.transform.localPosition.y - ((lastDraggingPosition.y - currentDraggingPosition.y));
					
					if(bgLayer == BG_LAYER.LAYER1)
					{						
						finalX = movingLayer.transform.localPosition.x - ((lastDraggingPosition.x - currentDraggingPosition.x)/1.5f);
						finalY = movingLayer.transform.localPosition.y - ((lastDraggingPosition.y - currentDraggingPosition.y)/1.5f);
					}					
					else if(bgLayer == BG_LAYER.LAYER2)
					{						
						finalX = movingLayer.transform.localPosition.x - ((lastDraggingPosition.x - currentDraggingPosition.x)/2f);
						finalY = movingLayer.transform.localPosition.y - ((lastDraggingPosition.y - currentDraggingPosition.y)/2f);
					}		
					else if(bgLayer == BG_LAYER.LAYER3)
					{						
						finalX = movingLayer.transform.localPosition.x - ((lastDraggingPosition.x - currentDraggingPosition.x)/1.1f);
						finalY = movingLayer.transform.localPosition.y - ((lastDraggingPosition.y - currentDraggingPosition.y)/1.1f);
					}	
					
					// Setting both axis flags, or neither, moves the layer on both axes.
					if(horizontalOnly && !verticalOnly)
						movingLayer.transform.localPosition = new Vector3(finalX, movingLayer.transform.localPosition.y, movingLayer.transform.localPosition.z);
					else if(verticalOnly && !horizontalOnly)
						movingLayer.transform.localPosition = new Vector3(movingLayer.transform.localPosition.x, finalY, movingLayer.transform.localPosition.z);
					else
						movingLayer.transform.localPosition = new Vector3(finalX, finalY, movingLayer.transform.localPosition.z);
				}
				else // 스토퍼 작동
				{
					if(!iTweenStarted)
					{
						Vector3 hashPos = Vector3.zero;
						
						float posX = 0;
						float posY = 0;
						
						float layer1_denominator = 1f;
						float layer2_denominator = 1f;
						
						if(bgLayer == BG_LAYER.LAYER1)
						{							
							layer1_denominator = 1.5f;
							layer2_denominator = 1.5f;
						}							
						else if(bgLayer == BG_LAYER.LAYER2)
						{
							layer1_denominator = 2f;
							layer2_denominator = 2f;
						}
						
						// The nudge points back inside the bounds: a layer past the left edge gets
						// +0.2 divided by the layer factor, for example 0.1 on LAYER2, while
						// LAYER3 and NONE use 0.2.
						if(targetObj.transform.localPosition.x <= -Screen.width/2)
							posX = 0.2f/layer1_denominator;
						else if(targetObj.transform.localPosition.x >= Screen.width/2)
							posX = -0.2f/layer1_denominator;
						
						if(targetObj.transform.localPosition.y <= -Screen.height/2)
							posY = 0.2f/layer2_denominator;
						else if(targetObj.transform.localPosition.y >= Screen.height/2)
							posY = -0.2f/layer2_denominator;
						
						// The nudge is added to the world position, while the bounds test uses
						// local positions.
						hashPos = new Vector3(movingLayer.transform.position.x + posX,
											movingLayer.transform.position.y + posY,
											movingLayer.transform.position.z);
						
						iTweenStarted = true;
						// A half-second ease-out move toward the nudged position.
						iTween.MoveTo(movingLayer,iTween.Hash("position", hashPos, "easetype", iTween.EaseType.easeOutSine, "time", 0.5f, "oncomplete","MouseDownDone"));
					}
				}
			}
			// Recorded even when the stopper runs, so the next drag delta starts from this frame.
			lastDraggingPosition = currentDraggingPosition;
		}
	}
	
	/// <summary>
	/// Besides ending a drag, this is where iTweenStarted is cleared, which re-enables tilt moves
	/// and new tweens.
	/// </summary>
	private void MouseDownDone()
	{
		lastDraggingPosition = Vector3.zero;
		bMouseDown = false;
		iTweenStarted = false;
	}
	
	private void OnDestroy()
	{
		layer0Obj = null;
		movingLayer = null;
	}
}
