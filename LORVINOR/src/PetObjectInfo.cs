/*
 * Holds the renderer of the pet or one of its children, and can switch its material at once or
 * blend it toward another material over time. currentMat records the material of the last blend
 * that finished and is the starting point for the next blend.
 */
using UnityEngine;
using System.Collections;

public class PetObjectInfo : MonoBehaviour {

	public float attackToEffectTime = 0.7f;
	private Renderer renderer;
	private Material defaultMat;
	private Material currentMat;

	public Material evilMat;

	void Awake(){
		renderer = gameObject.GetComponentInChildren<Renderer> ();
		defaultMat = renderer.material;
		currentMat = defaultMat;
	}

	/// <summary>
	/// Does not change currentMat, so a later blend still starts from the material of the last
	/// finished blend.
	/// </summary>
	public void SetMat( Material mat ){
		renderer.material = mat;
	}
	
	public void BlendToMat( Material mat, float time = 2f ){
		// Stops any earlier blend so only one coroutine writes the material; currentMat stays
		// unchanged if a blend is stopped partway through.
		StopAllCoroutines ();
		StartCoroutine (BlendMatEnum (mat, time));
	}
	
	IEnumerator BlendMatEnum(Material mat, float time){
		float blendedTime = 0f;
		while(blendedTime < time)
		{
			yield return 0;
			blendedTime += Time.deltaTime;
			// After a 1 second wait with time 2, the blend is halfway; the last step may go past
			// 1, and the target is then recorded in currentMat.
			renderer.material.Lerp(currentMat, mat, blendedTime/time);
		}
		currentMat = mat;
	}
}
