/*
 * Plays audioClip as a one-shot when incoming hover, press or click messages match the single
 * trigger chosen for this component. The AudioSource is added on the first matching event and
 * reused afterwards. When CustomPlayerPrefs.SFXEnabled is false the clip still plays, but at
 * volume 0.
 */
using UnityEngine;

public class ButtonAudioHelper : MonoBehaviour {

	public enum Trigger{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}

	public AudioClip audioClip;
	public float volume = 1f;
	public float pitch = 1f;
	public Trigger trigger = Trigger.OnClick;

	private GameObject mListener;
	private AudioSource audioSource;

	// Use this for initialization
	void Awake () {
	}
	
	void OnHover(bool isOver)
	{
		if(base.enabled)
		{
			// OnMouseOver matches when isOver is true (pointer enters), and OnMouseOut matches
			// when it is false (pointer leaves).
			if(isOver && trigger == Trigger.OnMouseOver || !isOver && trigger == Trigger.OnMouseOut)
			{
				if(audioSource == null)
				{
					audioSource = gameObject.AddComponent<AudioSource>();
				}

				if(audioSource != null)
				{
					audioSource.pitch = pitch;
					audioSource.PlayOneShot(audioClip, CustomPlayerPrefs.SFXEnabled ? volume : 0f);
				}
			}
		}
	}
	void OnPress (bool isPressed)
	{
		if (base.enabled)
		{
			if (isPressed && trigger == Trigger.OnPress || !isPressed && trigger == Trigger.OnRelease)
			{
				if (audioSource == null)
				{
					audioSource = gameObject.AddComponent<AudioSource>();
				}
				
				if (audioSource != null)
				{
					audioSource.pitch = pitch;
					audioSource.PlayOneShot(audioClip, CustomPlayerPrefs.SFXEnabled ? volume : 0f);
				}
			}
		}
	}
	void OnClick () {

		if (base.enabled && trigger == Trigger.OnClick)
		{
			
			if (audioSource == null)
			{
				audioSource = gameObject.AddComponent<AudioSource>();
			}
			
			if (audioSource != null)
			{
				audioSource.pitch = pitch;
				audioSource.PlayOneShot(audioClip, CustomPlayerPrefs.SFXEnabled ? volume : 0f);
			}	
		}
	}
}
