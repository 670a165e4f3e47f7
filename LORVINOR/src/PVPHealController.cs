/*
 * Popup that shows the chosen team's pets with heal buttons and closes by playing its animation in
 * reverse. It registers with the Android back button on Start and pops itself before being
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using LORVINOR.Base;

public class PVPHealController : MonoBehaviour 
{
	public GameObject container;
	public GameObject petList;
	public GamePreviewHealButtonScript[] healButtons;

	void Start()
	{
		Singleton<AndroidBackButton>.Instance.SetPopupObject(this.gameObject);
	}

	public void SetTeamInfo(int selectedTeamIndex)
	{
		//set entitlement
		System.Collections.Generic.List<object> _teemList = Singleton<UserCustomData>.Instance.teamsList;
		System.Collections.Generic.List<object> _CurrentTeam = _teemList[selectedTeamIndex] as System.Collections.Generic.List<object>;

		petList.GetComponent<GamePreviewMyPetScript>().SetupPets(_CurrentTeam);

		for(int i = 0; i < healButtons.Length; i++)
		{
			// Assumes the pet script holds at least as many slots as there are heal buttons; an
			// empty slot leaves its button unset.
			Pet _pet = petList.GetComponent<GamePreviewMyPetScript>().petList[i];
			if(_pet != null)
			{
				healButtons[i].SetEntitlement(_pet);
			}
		}

		container.SetActive(true);
	}

	private void CloseButtonPressed()
	{
		StartCoroutine(TriggerAnimation("Multiplay_heal_animation", true, false, () =>
		{
			OnClosePVPHeal();
		}));
	}

	IEnumerator TriggerAnimation(string animationName, bool isReversedAnimation, bool isShowEndofFrameOnly, Callback callback)
	{
		container.animation.wrapMode = WrapMode.Clamp;
		// Reversed playback starts at the clip's end with speed -1, so it runs back to the start.
		if (isReversedAnimation)
		{
			container.animation[animationName].speed = -1.0f;
			container.animation[animationName].time = container.animation[animationName].length;
		}
		else
		{
			container.animation[animationName].speed = 1.0f;
			container.animation[animationName].time = 0;
			// Jumping to the end shows only the final pose for one frame before Play.
			if (isShowEndofFrameOnly && !isReversedAnimation)
			{
				container.animation[animationName].time = container.animation[animationName].length;
				yield return null;
			}
		}

		container.animation.Play(animationName);

		// loop over one frame at a time
		while (container.animation.IsPlaying(animationName))
		{
			yield return new WaitForEndOfFrame();
		}

		if (callback != null)
		{
			callback();
		}

	}

	private void OnClosePVPHeal()
	{
		Singleton<AndroidBackButton>.Instance.PopObject();
		Destroy(this.gameObject);
	}

	private void OnDestroy()
	{
		container = null;
		petList = null;
		healButtons = null;
	}
}
