using UnityEngine;

/// <summary>
/// Pet-swap bubble. It is scaled to zero while hidden and grows in with iTween.
/// </summary>
public class SlingPetSwapHandler : MonoBehaviour
{
	public GameObject bubbleShell;
	public float popInTime = 0.3f;
	public float snapBackTime = 0.2f;

	private Vector3 startPos;
	private Vector3 initPos;
	private float originalScale;

	void Awake ()
	{
		// make bubble appear from ground with a popping animation
		initPos = transform.position;
		originalScale = transform.localScale.x;

		// Hide bubble on awake
		HideBubble();

		SlingGameManager.instance.OnFeedingEnd += OnFeedingRoundEnd;
	}

	void OnDestroy()
	{
		SlingGameManager.instance.OnFeedingEnd -= OnFeedingRoundEnd;
		bubbleShell = null;
	}

	public void SetPosition(Vector3 position)
	{
		// response to camera moving along with the slingshot
		transform.position = position + initPos;

		// remember the start position
		startPos = position + initPos;
	}

	void OnFeedingRoundEnd()
	{
		HideBubble();
	}

	void HideBubble()
	{
		bubbleShell.SetActive(false);
		// A zero scale also hides anything under the object that bubbleShell does not cover.
		transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// When the tween finishes it calls ShowBubble, which checks the game state again. If the state
	/// has changed during the tween, the bubble ends up hidden.
	/// </summary>
	public void PopIn()
	{
		// hide bubble first
		HideBubble();

		// start the pop-in animation
		iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(originalScale, originalScale, originalScale),
												"easetype", iTween.EaseType.easeInOutBounce,
												"time", popInTime, 
												"oncompletetarget", gameObject,
												"oncomplete", "ShowBubble"));
	}

	public void ShowBubble()
	{
		if (SlingGameManager.instance.state == SlingGameState.SHOOTING || SlingGameManager.instance.state == SlingGameState.PET_PICKER || (SlingGameManager.instance.isTutorialOn && FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.WELCOME)) 
		{
			// make the bubble scale back to its original size
			bubbleShell.SetActive(true);
			transform.localScale = new Vector3(originalScale, originalScale, originalScale);
		} else {
			HideBubble();
		}
	}
}
