/*
 * Runs a full-screen loading layer: its own camera, a message with dots placed after the text, an
 * optional button, and a percentage fed by AssetBundleDataHandler's progress event. With random
 * animation on, StartAnimation spawns a sprite object under spriteParent every
 * randomSpriteFrequency seconds through Invoke, each showing a pet from the atlases cached in
 * atlasSpriteDict. Hiding waits one second in WaitToDisableLoadingSpinner, and isDisablePending
 * marks that window so an enable arriving inside it restarts the sprites. If no animation object
 * is assigned, isReady stays false and both enable and disable do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LORVINOR.Base;
using LORVINOR.Services;

using UnityEngine;

[Prefab("LoadingSpinner")]
public class LoadingSpinner : Singleton<LoadingSpinner> {
    public GameObject loadingCamera;
    public GameObject animationGameObject;
    private bool isReady;
    public GameObject spritePrefab;
    public GameObject spriteParent;
    public float randomSpriteFrequency = 1.5f;

    /// <summary>
    /// Keeps the StartAnimation Invoke chain going while true; cleared only when the delayed hide
    /// completes.
    /// </summary>
    private bool shouldStartRandomSprite = false;
    private bool isDisablePending = false;
    public UILabel loadingMessage;

    #region Percentage Settings
    public UILabel percentageLabel;
    #endregion

    #region Loading Animation
    public GameObject dotAnimationContainer;
    #endregion
    /// <summary>
    /// Maps atlas name to its sprite list; StartRandomSprite fills it once and each spawned sprite
    /// object receives it.
    /// </summary>
    private Dictionary<string, List<UIAtlas.Sprite>> atlasSpriteDict = new Dictionary<string, List<UIAtlas.Sprite>>();

    #region Loading Bar
    public UISlider slider;
    public GameObject buttonObject;
    public UILabel buttonTitle;
    private GameObject callBackObj;
    private string functionName;
    #endregion

    void Awake() {
        isReady = true;
    }

    void Start() {
        if (animationGameObject == null)
        {
            isReady = false;
            DLog.LogError("LoadingSpinner is missing Animation object.");
        }

        AssetBundleDataHandler.Instance.OnUpdateDownloadProgress += OnUpdateDownloadProgress;
        // Seeds Unity's random generator with the low 32 bits of the clock ticks, so runs differ.
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
    }
    /// <summary>
    /// Enables the loading spinner and disables input on the GUI layer of the game.
    /// </summary>
    /// <param name='msg'> The message to be shown with the loading spinner </param>
    /// <param name='shouldStartRandomAnimation'> Show random animation</param>
    public void EnableLoadingSpinner(string msg = "", bool shouldStartRandomAnimation = true) {
        // The default empty message is replaced with the localized loading text.
        if(msg == string.Empty)
        {
            msg = Language.Get("LOC_MATCHMAKING_LOADING");
        }

        if (isReady) {
            // Stopping the pending hide and the spawn chain first means a re-enable inside the
            // one-second hide window keeps the spinner up instead of letting it vanish.
            StopCoroutine("WaitToDisableLoadingSpinner");
            CancelInvoke("StartAnimation");
            DestroyRandomSprites();
            // Random sprites start only when the spinner was hidden or about to hide; a call while
            // already shown keeps it without sprites.
            if (!loadingCamera.activeSelf || isDisablePending)
            {
                if (shouldStartRandomAnimation)
                {
                    StartRandomSprite();

                }
            }
            isDisablePending = false;

            loadingCamera.SetActive(true);
            animationGameObject.SetActive(true);
            // Hides any button from an earlier call; EnableLoadingSpinnerWithButton turns it back
            // on after calling this.
            buttonObject.SetActive(false);
            loadingMessage.text = msg;

            Vector3 adjustedDotAnimationPosition = dotAnimationContainer.transform.position;
            Bounds textBound = NGUIMath.CalculateAbsoluteWidgetBounds(loadingMessage.transform);
            // Places the dots at the label's x plus half its measured width, which is the label's
            // right edge when the text is centred on its position.
            adjustedDotAnimationPosition.x = loadingMessage.transform.position.x + textBound.size.x / 2;
            dotAnimationContainer.transform.position = adjustedDotAnimationPosition;
        }
    }

    /// <summary>
    /// Just like EnableLoadingSpinner but with a button
    /// </summary>
    /// <param name='_callBackObj'> Gameobject where the callback is </param>
    /// <param name='_functionName'> Name of the callback method </param>
    /// <param name='_buttonTitleString'> Title of the button </param>
    /// <param name='msg'> The message to be shown with the loading spinner </param>
    /// <param name='shouldStartRandomAnimation'> Show random animation</param>
    public void EnableLoadingSpinnerWithButton(GameObject _callBackObj, string _functionName, string _buttonTitleString, string msg = "Loading", bool shouldStartRandomAnimation = true) {
        // This variant defaults the message to "Loading", which is not empty, so the localized
        // text is used only if an empty message is passed.
        EnableLoadingSpinner(msg, shouldStartRandomAnimation);
        buttonTitle.text = _buttonTitleString;
        buttonObject.SetActive(true);
        callBackObj = _callBackObj;
        functionName = _functionName;
    }

    public void ButtonPressed() {
        // Calls the stored method by name, and a target without it is ignored. It needs the button
        // variant to be active, because DisableLoadingSpinner clears callBackObj.
        callBackObj.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
    }
    /// <summary>
    /// Disables the loading spinner and enables GUI.
    /// </summary>
    public void DisableLoadingSpinner() {
        if (isReady) {
            buttonObject.SetActive(false);
            callBackObj = null;
            functionName = null;

            // The spinner stays visible for one more second; during that time isDisablePending
            // lets an enable restart the sprites.
            isDisablePending = true;
            StartCoroutine("WaitToDisableLoadingSpinner");
            HideDownloadPercentage();
        }
    }

    /// <summary>
    /// Started by name, because only a coroutine started with a string can be stopped by
    /// StopCoroutine("WaitToDisableLoadingSpinner") in EnableLoadingSpinner.
    /// </summary>
    IEnumerator WaitToDisableLoadingSpinner() {
        yield return new WaitForSeconds(1f);
        CancelInvoke("StartAnimation");
        DestroyRandomSprites();
        loadingCamera.SetActive(false);
        animationGameObject.SetActive(false);
        shouldStartRandomSprite = false;
    }

    public void StartRandomSprite()
    {
        shouldStartRandomSprite = true;

        // Atlases are loaded only once. Names ending 1, 2, 3 and so on are probed until one is
        // missing, so if atlas 3 is absent the search stops after 2. Only suffixes below 10 are
        // loaded, matching the 1 to 9 range that RnadomSpriteObjScript draws from.
        if (atlasSpriteDict.Count == 0)
        {
            int checkNumber = 1;
            string spriteBundleSearchString = "pet_collectionatlas" + checkNumber;
            while (BundleManager.Instance.IsResourceExistsInBundle("Sprite", spriteBundleSearchString))
            {
                if (checkNumber < 10)
                {
                    UIAtlas atlas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", (spriteBundleSearchString));
                    
                    if (atlas != null)
                    {
                        List<UIAtlas.Sprite> spriteList = new List<UIAtlas.Sprite>();

                        foreach(UIAtlas.Sprite sprite in atlas.spriteList)
                        {
                            spriteList.Add(sprite);
                        }

                        atlasSpriteDict.Add(atlas.name, spriteList);
                    }
                }
                checkNumber++;
                spriteBundleSearchString = "pet_collectionatlas" + checkNumber;
            }
        }
        StartAnimation();
    }

    private void StartAnimation()
    {
        if (shouldStartRandomSprite)
        {
            GameObject go = (GameObject)Instantiate(spritePrefab);
            go.transform.parent = spriteParent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = spritePrefab.transform.localScale;

            RnadomSpriteObjScript spriteObjScript = go.GetComponent<RnadomSpriteObjScript>();
            if (spriteObjScript != null)
            {
                spriteObjScript.StartAniamtion(atlasSpriteDict);
            }
            // Schedules itself again, so a sprite appears every randomSpriteFrequency seconds (1.5
            // by default) until the flag clears or CancelInvoke stops the chain.
            Invoke("StartAnimation", randomSpriteFrequency);
        }
        else
        {
            DestroyRandomSprites();
        }
    }

    private void DestroyRandomSprites()
    {
        // GetComponentsInChildren includes spriteParent itself, which is why entries with its name
        // are skipped.
        foreach (Transform child in spriteParent.transform.GetComponentsInChildren<Transform>())
        {
            if (!child.gameObject.name.Equals(spriteParent.name))
            {
                Destroy(child.gameObject);
            }
        }
    }

    private void OnUpdateDownloadProgress(int totalCount, int currentCount)
    {
        // Fraction done, taking currentCount as what remains: with totalCount 10 and currentCount
        // 4, (10 - 4) / 10 = 0.6, shown as "60%".
        slider.sliderValue = ((float)(totalCount - currentCount) / (float)totalCount);
        // At zero progress the label is left as it was.
        if (slider.sliderValue > 0)
        {
            if (!percentageLabel.gameObject.activeSelf)
            {
                percentageLabel.gameObject.SetActive(true);
            }
            percentageLabel.text = ((int)(slider.sliderValue * 100)).ToString() + "%";
        }
    }

    private void OnUpdateCurrentFileProgress(string fileName, int percentage)
    {
        if (!percentageLabel.gameObject.activeSelf)
        {
            percentageLabel.gameObject.SetActive(true);
        }
        percentageLabel.text = percentage.ToString() + "%";
    }

    public void SetDownlaodPercentageText(string aText) {
        if (!percentageLabel.gameObject.activeSelf) {
            percentageLabel.gameObject.SetActive(true);
        }
        percentageLabel.text = aText;
    }

    public void HideDownloadPercentage()
    {
        percentageLabel.gameObject.SetActive(false);
    }

}
