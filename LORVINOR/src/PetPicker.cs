/*
 * Runs a timed pet-selection screen while the game manager is in the PET_PICKER state. Awake fits
 * the view to the picker camera and subscribes to the manager's pet events, which fill the pets
 * array and bind UI slots. The countdown stays idle until PopIn sets it. Update then counts down,
 * plays a tick each time the shown whole second changes, and picks the first living pet when time
 * runs out. SelectPet plays the chosen animation and either starts the round one second later or,
 * in PVP without a bot, sends the choice and waits for the opponent, raising an alert after 30
 * seconds.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;

public class PetPicker : MonoBehaviour
{
    public BattlePetUI[] ui;
    public Animation anim;
    public UILabel selectionTimeLabel;
    public AudioClip tickSFX;
    public GameObject waitingPrefab;
    
    public Camera pickerCam;
    public GameObject viewObjects;
    
    public int selectionTime = 10;
    private bool petSelected;
    private float currentTime;
    private BattlePet[] pets;
    private int selectedPet;

    private bool checkTimeout = false;
    private float timeoutTimer = 0;

	// Use this for initialization
	void Awake () {
        // Zero keeps Update's countdown idle until PopIn sets it.
        currentTime = 0;
        ResizeUI();
        SlingGameManager.instance.OnPetsCreated += SetUpPets;
        SlingGameManager.instance.OnPetsUpdated += UpdatePets;
	}
    
    void Start()
    {
        waitingPrefab.SetActive(false);
    }

    /// <summary>
    /// Scales viewObjects by the smaller of the width and height fit ratios and places it relative
    /// to the screen bottom; for a visible area of 10 by 6 units and a collider of 5 by 4, the
    /// ratios are 2 and 1.5, so the scale is 1.5 times this object's own localScale.
    /// </summary>
    void ResizeUI()
    {
        //SET POSITION AND SCALE for all in UI
        Vector3 viewSize = new Vector3(pickerCam.ScreenToWorldPoint(new Vector3(0, 0, 0)).x, pickerCam.ScreenToWorldPoint(new Vector3(0, 0, 0)).y, 0);
        
        //set the width
        float widthRatio = pickerCam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0)).x - viewSize.x;
        
        //set the height
        float heightRatio = pickerCam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0)).y - viewSize.y;
        
        //use smaller one to know which one to minimize
        float scaleRatio = Mathf.Min(widthRatio / viewObjects.collider2D.bounds.size.x, heightRatio / viewObjects.collider2D.bounds.size.y);
        
        //rescale picture
        viewObjects.transform.localScale = this.gameObject.transform.localScale * scaleRatio;
        //reposition picture to align with the page's own alignment
        viewObjects.transform.position = new Vector3( this.gameObject.transform.position.x, viewSize.y + ( viewObjects.collider2D.bounds.size.y / 2 ) , this.gameObject.transform.position.z);
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the persistent manager from calling handlers on this destroyed
        // component.
        SlingGameManager.instance.OnPetsCreated -= SetUpPets;
        SlingGameManager.instance.OnPetsUpdated -= UpdatePets;
        ui = null;
        anim = null;
        selectionTimeLabel = null;
        tickSFX = null;
    }

    public void PopIn()
    {
        // -1 means no pet has been chosen yet in this selection.
        selectedPet = -1;
        currentTime = selectionTime;
        selectionTimeLabel.enabled = true;
        petSelected = false;
        anim.Play("Selection_intro");
    }

    public void SelectPet(int index)
    {
        // Only the first accepted selection after PopIn counts, so later taps and the timeout
        // auto-pick are ignored.
        if (petSelected)
        {
            return;
        }
        // A dead pet or a call outside the picker state does nothing, leaving the countdown
        // running; index must lie within pets.
        if (SlingGameManager.instance.state == SlingGameState.PET_PICKER && !pets[index].IsDead())
        {
            petSelected = true;
            // Zeroing the timer stops Update's countdown and its auto-pick.
            currentTime = 0;
            selectionTimeLabel.enabled = false;
            // Clip names are 1-based, so index 0 plays "Selection_1".
            string playAnim = "Selection_" + (index + 1);
            anim.Play (playAnim);
            selectedPet = index;
            // A human PVP opponent needs a handshake, while bot matches and non-PVP games start
            // after one second.
            if (Singleton<LevelInfoContainerScript>.Instance.isPVP && Singleton<LevelInfoContainerScript>.Instance.pvpBot == null)
            {
                waitingPrefab.SetActive(true);
                checkTimeout = true;
                // Update compares this deadline with Time.time and shows the auto-lose alert once
                // it passes.
                timeoutTimer = Time.time + 30;

                // The handler is subscribed before the choice is sent, so a reply raised during
                // SendSelectedPet still reaches it.
                SlingGameManager.instance.pvpController.OnReadyToBattle += OnOppenentReady;
                SlingGameManager.instance.pvpController.SendSelectedPet(selectedPet);
            }
            else
            {
                Invoke ("StartRound", 1);
            }
        }
    }

    /// <summary>
    /// Button entry point: param[0] holds a 1-based slot number as text, so "2" selects index 1,
    /// and int.Parse throws on non-numeric text.
    /// </summary>
    public void SelectPet(ButtonFunctionCallOption buttonFunctionCallOptions)
    {
        int index = int.Parse(buttonFunctionCallOptions.param[0]);
        SelectPet(index - 1);
    }

    void OnOppenentReady()
    {
        waitingPrefab.SetActive(false);

        // Unsubscribing makes the handler run once per selection.
        SlingGameManager.instance.pvpController.OnReadyToBattle -= OnOppenentReady;
        Invoke ("StartRound", 1);
    }

    void StartRound()
    {
        // Clearing the flag stops the PVP timeout alert from firing after the round begins.
        checkTimeout = false;
        SlingGameManager.instance.ShowRound(selectedPet);
    }

    /// <summary>
    /// Binds each pet to the UI slot with the same index and hides the rest; with 2 pets and 3
    /// slots, slots 0 and 1 are shown and slot 2 is hidden, and ui needs at least as many slots as
    /// pets.
    /// </summary>
    void SetUpPets(BattlePet[] pets, BattlePet[] enemyPets)
    {
        this.pets = pets;
        
        int i = 0;

        for (; i < pets.Length; i++)
        {
            ui[i].gameObject.SetActive(true);
            pets[i].SetUI(ui[i]);
        }

        for (; i < ui.Length; i++)
        {
            ui[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only the array is replaced; slot bindings made in SetUpPets stay as they were.
    /// </summary>
    void UpdatePets(BattlePet[] pets, BattlePet[] enemyPets)
    {
        this.pets = pets;
    }
	
	// Update is called once per frame
	void Update () {
        if (SlingGameManager.instance.state == SlingGameState.PET_PICKER)
        {
            if (currentTime > 0)
            {
                currentTime -= Time.deltaTime;

                // On expiry the first living pet is chosen; if all are dead, nothing is picked,
                // and the timer is no longer above zero, so this does not repeat.
                if (currentTime <= 0)
                {
                    for (int i = 0; i < pets.Length; i++)
                    {
                        if (!pets[i].IsDead())
                        {
                            SelectPet(i);
                            break;
                        }
                    }
                }

                // The label shows whole seconds rounded up (9.3 shows 10), and the tick plays only
                // when that number changes.
                string temp = selectionTimeLabel.text;
                selectionTimeLabel.text = Mathf.CeilToInt(currentTime).ToString();

                if (temp != selectionTimeLabel.text)
                {
                    SoundManager.StartSound(tickSFX, 0);
                }
            }

            // This check runs only in the picker state, and it fires once because the flag is
            // cleared.
            if (checkTimeout && timeoutTimer < Time.time) {
                this.checkTimeout = false;
                Singleton<LoadingSpinner>.Instance.DisableLoadingSpinner();
                Singleton<AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_PVP_RESUME_TITLE"), Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"), SlingGameManager.instance.gameObject, "AutoLosePVP", AlertSizeType.MID);
            }
        }
	}
}
