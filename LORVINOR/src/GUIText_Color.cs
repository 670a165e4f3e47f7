/*
 * On Awake, tints the required GUIText's material with labelColor.
 */
using UnityEngine;

[RequireComponent (typeof(GUIText))]
public class GUIText_Color : MonoBehaviour
{
	public Color	labelColor;
	
	void Awake ()
	{
		guiText.material.color = labelColor;
	}
}
