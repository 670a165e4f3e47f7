/*
 * Inspector settings for a button: which method on which object to call, optional string
 * parameters, and an optional scene change with its transition and fade times.
 */
using UnityEngine;

public class ButtonFunctionCallOption : MonoBehaviour {
    public bool includeChildren;
    public GameObject functionCallTargetObj;
    public string functionName;
    public bool hasParameters;
    public string[] param;
	public bool shouldLoadingOtherScene;
	public string nextSceneName;
		public bool waitFunctionCall = true;
	public SCENE_TRANSITION_TYPE transitionType;
	public float fadeOutTime = 1f;
	public float fadeInTime = 0.5f;
}
