/*
 * Plays the legacy Animation clip named Titleout_anim on this object.
 */
using UnityEngine;

public class TitleContainerScript : MonoBehaviour
{
	private void DoTitleOutAnimation()
	{
		animation.Play("Titleout_anim");
	}
}
