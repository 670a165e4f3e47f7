/*
 * Stretches this object horizontally to the screen width minus 20, keeping its y and z scale.
 */
using UnityEngine;

public class CollectionPanelBGSizeingScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
        this.transform.localScale = new Vector3(UIPositionHelpUtil.GetScreenWidth() - 20, this.transform.localScale.y, this.transform.localScale.z);
	}
}
