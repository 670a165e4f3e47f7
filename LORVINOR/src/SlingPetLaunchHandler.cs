using UnityEngine;

/// <summary>
/// Drag handle for the slingshot. A press starts a pull, holding moves the handle and the preview,
/// and release launches the pet. The pull is measured against the bubble's center.
/// </summary>
[RequireComponent (typeof (Collider2D))]
[RequireComponent (typeof (LineRenderer))]
public class SlingPetLaunchHandler : MonoBehaviour
{
	public float maxPullDist = 2.5f;
	public float minPullDist = 0.5f;
	public float pullPower = 1.2f;

	public GameObject bubbleObj;
	public GameObject dragObjSprites;
	public SlingPetObject slingObj;
	public SlingPetTrajectory trajectoryObj;
	
	/// <summary>
	/// initPos is the layout offset taken at Awake. SetPosition adds it to every position it is
	/// given.
	/// </summary>
	private Vector3 initPos;
	private Vector3 startPos;
	private Vector3 dragStartPos;
	private float originalScale;
	private LineRenderer lineRenderer;
	/// <summary>
	/// True from the first held frame until release or until the game leaves SHOOTING. Update
	/// relies on it to tell a new press from a continuing drag.
	/// </summary>
	private bool launching;

	void Awake ()
	{
		lineRenderer = gameObject.GetComponent<LineRenderer>();
		
		// make rendered line invisible first
		lineRenderer.enabled = false;
		// Disable the bubble collider first
		collider2D.enabled = false;

		// make the drag object pop in when round starts
		initPos = transform.position;
		launching = false;
		
		// hide the drag sprite
		HideDrag();

		// add events listeners
		SlingGameManager.instance.OnFeedingEnd += HideDrag;
	}

	void OnDestroy()
	{
		// remove event listeners
		SlingGameManager.instance.OnFeedingEnd -= HideDrag;
		bubbleObj = null;
		dragObjSprites = null;
		slingObj = null;
		trajectoryObj = null;
	}

	void HideDrag()
	{
		CancelInvoke("ShowDrag");
		dragObjSprites.SetActive(false);
	}

	/// <summary>
	/// Both the handle and startPos are placed at the given position plus initPos. startPos is
	/// where the handle snaps back to after a release or cancel.
	/// </summary>
	public void SetPosition(Vector3 position)
	{
		transform.position = position + initPos;

		// remember the start position of the drag
		startPos = position + initPos;
	}

	/// <summary>
	/// The collider stays off until ShowDrag runs 0.3 s later, so the handle cannot be grabbed
	/// while it is hidden.
	/// </summary>
	public void PopIn()
	{
		// disable the drag collider first
		collider2D.enabled = false;

		// hide the drag object
		dragObjSprites.SetActive(false);

		// show after pop-in time
		Invoke("ShowDrag", 0.3f);
	}

	public void ShowDrag()
	{
		// enable the drag collider first
		collider2D.enabled = true;

		// remember this
		dragObjSprites.SetActive(true);
	}

	/// <summary>
	/// Runs on mouse release. By now transform.position was already clamped to maxPullDist in
	/// OnLaunchContinue, so the force here cannot exceed a max-length pull.
	/// </summary>
	void OnLaunch()
	{
		launching = false;

		Vector2 bubbleCenter = bubbleObj.transform.position;
		// The bubble radius is the handle's rest distance from the bubble center.
		float shootRadius = Vector2.Distance (bubbleCenter, startPos);
		Vector2 dragPos = transform.position;

		//  if not being tugged to behind the bubble, the slingshot will trigger
		// and pull distance is bigger than the bubble radius
		if (dragPos.y < bubbleCenter.y && Vector2.Distance (bubbleCenter, dragPos) > shootRadius + minPullDist)
		{
			// the new power is proportional to the square of displacement of the drag
			// from the edge of the bubble, hence the shorter the pet is pulled, the flatter
			// the trajectory is
			Vector2 finalForce = (bubbleCenter + ((dragPos - bubbleCenter).normalized * shootRadius / 2f)) - dragPos;
			// Worked example: center (0,0), radius 1, drag at (0,-3). The aim point is center +
			// dir*0.5 = (0,-0.5), so finalForce = (0,2.5) with magnitude 2.5. The velocity is
			// LaunchSpeed * (0,2.5) * 2.5 * 1.2 = LaunchSpeed * (0,7.5).
			SlingGameManager.instance.LaunchPet(SlingGameManager.instance.GetActivePet().LaunchSpeed * finalForce * finalForce.magnitude * pullPower);
		}
		else if (SlingGameManager.instance.isTutorialOn && FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.SLING_RELEASE)
		{
			// If a release in the tutorial fires no shot, the tutorial goes back to the SLING step
			// so the player is asked to pull again.
			FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.SLING;
		}
			
		// make rendered line invisible after launching
		lineRenderer.enabled = false;

		// move the drag back to original position
		transform.position = startPos;

		// hide trajectory
		trajectoryObj.DisableTrajectory();
	}

	/// <summary>
	/// Runs on the first frame the button is held. It records the cursor's world position so later
	/// frames move the handle by the cursor's offset, not to the cursor's absolute position.
	/// </summary>
	void OnLaunchStart()
	{
		// only allow launch if the sling is not already launching
		launching = true;		
		SoundManager.StartSound(SoundManager.SFXType.sling_drag, 2f);

		// get initial mouse location
		dragStartPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

		if (SlingGameManager.instance.isTutorialOn)
		{
			if (FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.SLING || FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GET_RED) {
				FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.SLING_RELEASE;
			}
		}
	}

	void OnLaunchContinue()
	{
		// find out the world coordinates of the released drag
		Vector2 releasePos = startPos + (Camera.main.ScreenToWorldPoint(Input.mousePosition) - dragStartPos);

		Vector2 bubbleCenter = bubbleObj.transform.position;
		float shootRadius = Vector2.Distance (bubbleCenter, startPos);

		//  if not being tugged to behind the bubble, the slingshot will trigger
		if (releasePos.y < bubbleCenter.y && Vector2.Distance (bubbleCenter, releasePos) > shootRadius) 
		{
			// if tugged too far away from the bubble
			if (Vector2.Distance(bubbleCenter, releasePos) > maxPullDist) {
				// clamp release position back inside the max radius
				releasePos = bubbleCenter + (releasePos - bubbleCenter).normalized * maxPullDist;
			}

			// make rendered line
			lineRenderer.enabled = true;

			// set the draggerPos to the actual end of the dragger
			lineRenderer.SetPosition(0, bubbleCenter + ((releasePos - bubbleCenter).normalized * shootRadius));

			// second to end of the line is the released position
			lineRenderer.SetPosition(1, releasePos);

			// for indicator lines for how the pet is going to fly based on current pulled distance
			if (Vector2.Distance (bubbleCenter, releasePos) > shootRadius + minPullDist) {
				// Check if we're pulling it too short,
				// then the game expects that it's
				// a tap, so we won't draw trajectory in such
				// case
				// Default will make the trajectory forms 45 degrees in x-y 
				// angle relative to the bubble center
				Vector2 finalForce = (bubbleCenter + ((releasePos - bubbleCenter).normalized * shootRadius / 2f)) - releasePos;
				// This uses the same force formula as OnLaunch, so the dotted path matches the
				// shot that a release would fire.
				trajectoryObj.UpdateTrajectory(bubbleCenter, SlingGameManager.instance.GetActivePet().LaunchSpeed * finalForce * finalForce.magnitude * pullPower, shootRadius);
			}
			else {
				trajectoryObj.DisableTrajectory();
			}
	
			// find out the third point of the triangle with rpos
			Vector3 tempPos = new Vector3 (releasePos.x, releasePos.y, startPos.z);

			// move the drag object towards it
			transform.position = tempPos;
		}
		else {
			// make rendered line invisible inside the bubble
			lineRenderer.enabled = false;
			
			// move the drag back to original position
			transform.position = startPos;

			trajectoryObj.DisableTrajectory();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// only trigger the slingshot when mouse button is clicked, AND after the pet
		// has touched one collider
		if (SlingGameManager.instance.state == SlingGameState.SHOOTING && !SlingGameManager.instance.isPaused())
		{
			// The release is checked before the hold. On the release frame GetMouseButton is
			// false, so a new pull cannot start in that same frame.
			if (Input.GetMouseButtonUp(0) && launching)
			{
				OnLaunch();
			}

			if (Input.GetMouseButton(0))
			{
				if (launching) {
					OnLaunchContinue();
				}
				else {
					OnLaunchStart();
				}
			}
		}
		else if (launching)
		{
			// make rendered line invisible after launching
			lineRenderer.enabled = false;

			// move the drag back to original position
			transform.position = startPos;

			// hide trajectory
			trajectoryObj.DisableTrajectory();

			// no longer launching
			launching = false;
		}
	}
}
