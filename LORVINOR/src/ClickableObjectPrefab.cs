/*
 * Forwards mouse clicks on a spawned child back to the ClickableObject that created it; setParent
 * must be called before any click.
 */
using UnityEngine;

public class ClickableObjectPrefab : MonoBehaviour {

	private ClickableObject clickableParent;

	public void setParent(ClickableObject clickableParent){
		this.clickableParent = clickableParent;
	}
	void OnMouseDown(){
		clickableParent.OnMouseDown();
	}
}
