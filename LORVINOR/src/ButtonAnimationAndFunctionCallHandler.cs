/*
 * Plays a punch-style iTween animation on a clicked button and sends a named message to a target
 * object, either at click time or after the animation finishes. Start replaces the -1000 sentinel
 * offsets with defaults for the chosen type and can run an initial animation. OnClick sets
 * shouldTriggerMessage and starts the animation. The tween's oncomplete callback,
 * ButtonAnimationCompleted, then delivers any deferred message and, when repeating, schedules the
 * next run. The 2DCamera is switched off through UIPositionHelpUtil on click and switched back on
 * at completion or when the component is disabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[RequireComponent(typeof(ButtonFunctionCallOption))]
[RequireComponent(typeof(ButtonAudioHelper))]
public class ButtonAnimationAndFunctionCallHandler : MonoBehaviour
{
	/// <summary>
	/// NONE skips animation entirely; OnClick then calls ButtonAnimationCompleted directly.
	/// </summary>
	public BUTTON_ANIMATION_TYPE animationType = BUTTON_ANIMATION_TYPE.NONE;
	/// <summary>
	/// Length in seconds passed as iTween's time for every punch tween, including initial and
	/// repeated ones.
	/// </summary>
	public float onClickAnimationDuration = 1f;
	private Vector3 originalScale = new Vector3();
	private int offsetIndex = 0;
	private List<float> animationList = new List<float>();
	/// <summary>
	/// -1000 marks the offset as unset, and Start swaps it for a default whose sign depends on the
	/// type: ZOOM_IN gets 0.2 and ZOOM_OUT gets -0.2. Any other value, including 0, is kept.
	/// </summary>
	public float animationZoomOffset = -1000;
	/// <summary>
	/// Shared by the horizontal and vertical types; the defaults are 0.05 or -0.05, negative for
	/// HORIZONTAL_LEFT and VERTICAL_BOTTOM.
	/// </summary>
	public float animationDistanceOffset = -1000;
	/// <summary>
	/// Z-axis punch amount; defaults to 30 for ROTATE_LEFT and -30 for ROTATE_RIGHT.
	/// </summary>
	public float animationRotationOffset = -1000;

	public float initAnimDelay = 0;
	public bool doInitAnimation = false;

	/// <summary>
	/// When set, each completed animation restarts itself after repeatDelay, so the button keeps
	/// animating while enabled.
	/// </summary>
	public bool shouldRepeatAnimation = false;
	public float repeatDelay = 0;

	// Function call to other object on animation completed
	private ButtonFunctionCallOption buttonFunctionCallOption;
	/// <summary>
	/// Set by OnClick and cleared by TriggerMessage, so one click sends at most one message;
	/// OnEnable also clears it so a message pending before a disable is dropped.
	/// </summary>
	private bool shouldTriggerMessage = false;

	/// <summary>
	/// Counts OnEnable calls. The first one runs before Start has filled in the default offsets, so
	/// the repeat restart happens only from the second enable onward.
	/// </summary>
	private int enableCounter = 0;

	private void Awake()
	{
		buttonFunctionCallOption = GetComponent<ButtonFunctionCallOption>();
	}
	// Use this for initialization
	void Start()
	{
		UIButton myButton = GetComponent<UIButton>();

		if (myButton != null)
		{
			myButton.enabled = true;
		}

		originalScale = transform.localScale;

		// Whether should do initial animation
		switch (animationType)
		{
		case BUTTON_ANIMATION_TYPE.ZOOM_IN:
			{
				// Example: with the inspector left at -1000, ZOOM_IN becomes 0.2, and an initial
				// animation punches the scale by (0.2, 0.2, 0).
				animationZoomOffset = (animationZoomOffset == -1000) ? 0.2f : animationZoomOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationZoomOffset, initAnimDelay);
				}
				break;
			}
		case BUTTON_ANIMATION_TYPE.ZOOM_OUT:
			{
				animationZoomOffset = animationZoomOffset == -1000 ? -0.2f : animationZoomOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationZoomOffset, initAnimDelay);
				}
				break;
			}
		case BUTTON_ANIMATION_TYPE.HORIZONTAL_LEFT:
			{
				animationDistanceOffset = animationDistanceOffset == -1000 ? -0.05f : animationDistanceOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationDistanceOffset, initAnimDelay);
				}
				break;
			}
		case BUTTON_ANIMATION_TYPE.HORIZONTAL_RIGHT:
			{
				animationDistanceOffset = animationDistanceOffset == -1000 ? 0.05f : animationDistanceOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationDistanceOffset, initAnimDelay);
				}
				break;
			}
		case BUTTON_ANIMATION_TYPE.VERTICAL_TOP:
			{
				animationDistanceOffset = animationDistanceOffset == -1000 ? 0.05f : animationDistanceOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationDistanceOffset, initAnimDelay);
				}
				break;
			}
		case BUTTON_ANIMATION_TYPE.VERTICAL_BOTTOM:
			{
				animationDistanceOffset = animationDistanceOffset == -1000 ? -0.05f : animationDistanceOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationDistanceOffset, initAnimDelay);
				}
				break;
			}
		case BUTTON_ANIMATION_TYPE.ROTATE_LEFT:
			{
				animationRotationOffset = (animationRotationOffset == -1000) ? 30 : animationRotationOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationRotationOffset, initAnimDelay);
				}
				break;
			}
		case BUTTON_ANIMATION_TYPE.ROTATE_RIGHT:
			{
				animationRotationOffset = (animationRotationOffset == -1000) ? -30 : animationRotationOffset;
				if (doInitAnimation && animationType != BUTTON_ANIMATION_TYPE.NONE)
				{
					DoButtonAnimation(animationType, animationRotationOffset, initAnimDelay);
				}
				break;
			}
		default:
			{
				break;
			}
		}
	}

	private void OnEnable()
	{
		shouldTriggerMessage = false;
		// Restarts a repeating animation when the object is enabled again, waiting repeatDelay
		// before it begins.
		if (enableCounter != 0 && shouldRepeatAnimation)
		{
			StartButtonAnimation(repeatDelay);
		}
		enableCounter++;
		
	}

	public void OnClick()
	{
		// Clicks do nothing unless a function name is configured, so both the camera switch and
		// the animation depend on it.
		if (buttonFunctionCallOption != null && !String.IsNullOrEmpty(buttonFunctionCallOption.functionName))
		{
			UIPositionHelpUtil.EnableUICamera("2DCamera", false, false);
			shouldTriggerMessage = true;
			// Without waitFunctionCall the message goes out immediately and the animation is only
			// visual; with it, delivery waits for ButtonAnimationCompleted.
			if (!buttonFunctionCallOption.waitFunctionCall)
			{
				TriggerMessage();
			}

			if (animationType == BUTTON_ANIMATION_TYPE.NONE)
			{
				ButtonAnimationCompleted();
				return;
			}

			// If a tween is already running on this object, no new one starts; its oncomplete
			// still reaches ButtonAnimationCompleted, which sends the pending message.
			if (iTween.Count(this.gameObject) == 0)
			{
				StartButtonAnimation(0f);
			}

		}
	}
	/// <summary>
	/// Chooses which offset field feeds DoButtonAnimation for the current type; for NONE nothing
	/// starts.
	/// </summary>
	private void StartButtonAnimation(float delay)
	{
		// Button animation
		if (animationType == BUTTON_ANIMATION_TYPE.ZOOM_IN || animationType == BUTTON_ANIMATION_TYPE.ZOOM_OUT)
		{
			DoButtonAnimation(animationType, animationZoomOffset, delay);
		}
		else if (animationType == BUTTON_ANIMATION_TYPE.HORIZONTAL_LEFT || animationType == BUTTON_ANIMATION_TYPE.HORIZONTAL_RIGHT ||
		         animationType == BUTTON_ANIMATION_TYPE.VERTICAL_TOP || animationType == BUTTON_ANIMATION_TYPE.VERTICAL_BOTTOM)
		{
			DoButtonAnimation(animationType, animationDistanceOffset, delay);
		}
		else if (animationType == BUTTON_ANIMATION_TYPE.ROTATE_LEFT || animationType == BUTTON_ANIMATION_TYPE.ROTATE_RIGHT)
		{
			DoButtonAnimation(animationType, animationRotationOffset, delay);
		}
	}
	// Button animation
	void DoButtonAnimation(BUTTON_ANIMATION_TYPE type, float target, float delay)
	{
		// Maps the type to a punch axis: zoom scales x and y by target, horizontal moves along x,
		// vertical moves along y, and rotate turns about z.
		if (type == BUTTON_ANIMATION_TYPE.ZOOM_IN || type == BUTTON_ANIMATION_TYPE.ZOOM_OUT)
		{
			DoPunchScaleAnimation(new Vector3(target, target, 0), iTween.EaseType.easeInSine, delay, onClickAnimationDuration);
		}
		else if (type == BUTTON_ANIMATION_TYPE.HORIZONTAL_LEFT || type == BUTTON_ANIMATION_TYPE.HORIZONTAL_RIGHT)
		{
			DoPunchPosAnimation(new Vector3(target, 0, 0), iTween.EaseType.easeInSine, delay, onClickAnimationDuration);
		}
		else if (type == BUTTON_ANIMATION_TYPE.VERTICAL_TOP || type == BUTTON_ANIMATION_TYPE.VERTICAL_BOTTOM)
		{
			DoPunchPosAnimation(new Vector3(0, target, 0), iTween.EaseType.easeInSine, delay, onClickAnimationDuration);
		}
		else if (type == BUTTON_ANIMATION_TYPE.ROTATE_LEFT || type == BUTTON_ANIMATION_TYPE.ROTATE_RIGHT)
		{
			DoPunchRotateAnimation(new Vector3(0, 0, target), iTween.EaseType.easeInSine, delay, onClickAnimationDuration);
		}
	}

	void DoPunchPosAnimation(Vector3 amount, iTween.EaseType easeType, float delay, float time)
	{
		// Stopping first keeps punches from stacking on the same object; iTween calls the
		// oncomplete method by name on this object when the tween ends.
		iTween.Stop(this.gameObject);
		iTween.PunchPosition(this.gameObject,iTween.Hash("amount", amount,"delay",delay, "easetype", easeType, "time", time, "oncomplete", "ButtonAnimationCompleted"));
	}

	void DoPunchRotateAnimation(Vector3 amount, iTween.EaseType easeType, float delay, float time)
	{
		iTween.Stop(this.gameObject);
		iTween.PunchRotation(this.gameObject,iTween.Hash("amount", amount, "delay", delay, "easetype", easeType, "time", time, "oncomplete", "ButtonAnimationCompleted"));
	}

	void DoPunchScaleAnimation(Vector3 amount, iTween.EaseType easeType, float delay, float time)
	{
		iTween.Stop(this.gameObject);
		iTween.PunchScale(this.gameObject,iTween.Hash("amount", amount, "delay", delay, "easetype", easeType, "time", time, "oncomplete", "ButtonAnimationCompleted"));
	}

	// Button animation completed
	private void ButtonAnimationCompleted()
	{
		// Both branches turn the camera back on; only a pending click with waitFunctionCall sends
		// its message here.
		if (shouldTriggerMessage)
		{
			UIPositionHelpUtil.EnableUICamera("2DCamera", true, false);
			if (buttonFunctionCallOption.waitFunctionCall)
			{
				TriggerMessage();
			}
		}
		else
		{
			UIPositionHelpUtil.EnableUICamera("2DCamera", true, false);
		}
		if (shouldRepeatAnimation)
		{
			// Each completion schedules the next run, which is what forms the repeat loop.
			StartButtonAnimation(repeatDelay);
		}
	}

	// Send message by function call option
	private void TriggerMessage()
	{
		if (shouldTriggerMessage)
		{
			// Cleared before sending so a later call, for example from ButtonAnimationCompleted,
			// cannot send the same click's message again.
			shouldTriggerMessage = false;

			if (!buttonFunctionCallOption.shouldLoadingOtherScene && String.IsNullOrEmpty(buttonFunctionCallOption.functionName))
			{
				return;
			}

			if (buttonFunctionCallOption.functionCallTargetObj == null)
			{
				// Defaults the target to this object; the assignment is written to the option
				// component and stays for later clicks.
				buttonFunctionCallOption.functionCallTargetObj = this.gameObject;
			}

			if (buttonFunctionCallOption.shouldLoadingOtherScene)
			{
				// Scene loading replaces the target with the object tagged
				// SceneTransitionController, and the message is dropped if no such object exists.
				buttonFunctionCallOption.functionCallTargetObj = GameObject.FindGameObjectWithTag("SceneTransitionController");
				if (buttonFunctionCallOption.functionCallTargetObj == null)
				{
					return;
				}
			}


			if (buttonFunctionCallOption.includeChildren)
			{
				// GetComponentsInChildren returns the target itself plus its active descendants,
				// so each of them receives the message once; DontRequireReceiver lets objects
				// without the method ignore it.
				foreach (Transform objTransform in buttonFunctionCallOption.functionCallTargetObj.GetComponentsInChildren<Transform>())
				{
					objTransform.gameObject.SendMessage(buttonFunctionCallOption.functionName, buttonFunctionCallOption, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				buttonFunctionCallOption.functionCallTargetObj.SendMessage(buttonFunctionCallOption.functionName, buttonFunctionCallOption, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void OnDisable()
	{
		// Turns the camera back on so that disabling the button mid-animation does not leave it
		// off.
		UIPositionHelpUtil.EnableUICamera("2DCamera", true, false);
	}
}
