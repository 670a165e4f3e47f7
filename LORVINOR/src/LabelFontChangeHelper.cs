/*
 * On Start, assigns the UIFont from the Resources prefab Font/Slackey to this object's UILabel, if
 * it has one.
 */
using UnityEngine;

public class LabelFontChangeHelper : MonoBehaviour
{
	private void Start()
    {
		UILabel label = GetComponent<UILabel>();
		
		if(label != null)
		{
			GameObject uiFontObject = Resources.Load("Font/Slackey") as GameObject;
			label.font = uiFontObject.GetComponent<UIFont>();
		}		
	}
}
