using System.Collections;
using LORVINOR.Base;
using UnityEngine;

public enum SCENE_TRANSITION_TYPE
{
    NONE, HOLE_IN_CENTER, SWIPE_FROM_TOP, SWIPE_FROM_BOTTOM, SWIPE_FROM_LEFT, SWIPE_FROM_RIGHT, CURTAIN_VERTICAL, CURTAIN_HORIZONTAL, RANDOM
}

/// <summary>
/// Changes scene behind a transition: it fades out, loads the scene, then fades in. Buttons that
/// load a scene find it by its tag and send it LoadLevel with their option.
/// </summary>
public class SceneTransitionController : Singleton<SceneTransitionController>
{
    public SCENE_TRANSITION_TYPE transitionType;
    public bool isTransitioning;

    void Awake()
    {
        gameObject.tag = "SceneTransitionController";
    }

    public void LoadLevel(string sceneName, float fadeOutTime, float fadeInTime, SCENE_TRANSITION_TYPE type)
    {
        // A scene requested during a transition is ignored, so a double tap loads once.
        if (!isTransitioning)
        {
            StartCoroutine(Transition(sceneName, fadeOutTime, fadeInTime, type));
        }
    }

    public void LoadLevel(ButtonFunctionCallOption option)
    {
        LoadLevel(option.nextSceneName, option.fadeOutTime, option.fadeInTime, option.transitionType);
    }

    private IEnumerator Transition(string sceneName, float fadeOutTime, float fadeInTime, SCENE_TRANSITION_TYPE type)
    {
        isTransitioning = true;
        transitionType = type == SCENE_TRANSITION_TYPE.RANDOM ? (SCENE_TRANSITION_TYPE)Random.Range(1, (int)SCENE_TRANSITION_TYPE.RANDOM) : type;
        yield return new WaitForSeconds(fadeOutTime);
        Application.LoadLevel(sceneName);
        yield return new WaitForSeconds(fadeInTime);
        transitionType = SCENE_TRANSITION_TYPE.NONE;
        isTransitioning = false;
    }
}
