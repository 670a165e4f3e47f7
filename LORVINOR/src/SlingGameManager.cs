/*
 * Runs one slingshot battle scene. It builds the player's and enemy teams, either from the
 * selected team or from a one-pet test setup, loads the play field, and then loops rounds through
 * the SlingGameState values. Each round goes InitRound, then the level intro or the pet picker,
 * ShowRound, a delayed StartRound and StartRoundComplete. After that, LaunchPet, FeedPet and
 * SlingDone cycle between SHOOTING and FEEDING until time or slings run out and EndFeedingRound
 * closes the round. Food caught while feeding adds to attack and defense totals, scaled by the
 * combo bonus, and after each shot those totals go to battleResult or to the PVP opponent. Pause,
 * disconnect and quit paths all pass through EndBattle, which sets ENDED so that later callbacks
 * skip their work.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LORVINOR.Base;

/// <summary>
/// Round phases. LaunchPet only acts in SHOOTING, while FeedPet and SlingDone only act in FEEDING.
/// ENDED is checked by the pause, disconnect and alert paths so that a finished battle is not ended
/// twice.
/// </summary>
public enum SlingGameState {
	NONE = 0,
	PET_PICKER,
	SHOOTING,
	FEEDING,
	ENDED
}

/// <summary>
/// One step of the combo table: passing comboReq catches in a shot selects this entry's bonus
/// multiplier and activates its optional obj.
/// </summary>
[System.Serializable]
public struct BounceCombo {
	/// <summary>
	/// Threshold the combo must exceed, not merely reach, for GetBonusCombo to pick this entry.
	/// </summary>
	public int comboReq;
	/// <summary>
	/// Multiplier applied to each caught food value; a value of 1 or less hides the combo labels.
	/// </summary>
	public float bonus;
	public GameObject obj;
}


public class SlingGameManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened manager.
	/// </summary>
	public static SlingGameManager instance;
	/// <summary>
	/// Rounds numbered above this are sudden death rounds, each adding suddenDeathBonus.
	/// </summary>
	public int roundLimit = 5;
	public float suddenDeathBonus = 0.1f;
	/// <summary>
	/// Seconds from ShowRound to StartRound; label slide-in tweens also use it, capped at 1 second.
	/// </summary>
	public float startRoundDelay = 3f;
	public float uiChangeScale = 2f;
	public float uiChangeTime = 0.3f;
	/// <summary>
	/// ResizeUI multiplies this by the screen scale ratio, so it must run before pets are spawned.
	/// </summary>
	public float petScale = 2f;
	public float petRotation = 180f;
	/// <summary>
	/// Seconds per round; Update counts currentTime down from this value.
	/// </summary>
	public int timerPerRound = 30;

	/// <summary>
	/// Read by the round and shot methods to decide whether a call is acted on.
	/// </summary>
	public SlingGameState state;
	public Collider topUIBounds;
	public Collider botUIBounds;
	public PVEBattleResultManager battleResult;
	public PetPicker petPicker;
	public SlingPetObject sling;
	public UILabel attackLabel;
	public UILabel defLabel;
	public ParticleSystem attackParticles;
	public ParticleSystem defParticles;
	public GameObject pauseButton;
	public UILabel roundLabel;
	public UILabel roundSubTextLabel;
	public UILabel timerLabel;
	public UILabel comboLabel;
	public UILabel bounceBonusLabel;
	public UILabel slingsLabel;
	public GameObject slingsCounter;
	/// <summary>
	/// GetBonusCombo scans this array from the end, so the highest index whose comboReq is exceeded
	/// wins. Index 0 is the fallback and must exist, because CurrentCombo always reads it.
	/// </summary>
	public BounceCombo[] comboBonuses;
	public Camera mainCamera;
	public Camera uiCamera;
	public Camera battleCamera;
	public GameObject timeIcon;
	/// <summary>
	/// Coins collected during this run; RetryBattle credits them and then zeroes the count.
	/// </summary>
	public int dooberCredit;

	/// <summary>
	/// 0 before the first InitRound, which increments it, so the first round is 1 and shows the
	/// level intro.
	/// </summary>
	public int currentRound = 0;
	public SubLevel levelData;
	public PVPDataController pvpController;

	/// <summary>
	/// Given the same start position as the sling in ShowRound.
	/// </summary>
	public GhostPet ghostPet;

	/// <summary>
	/// Filled in Start, either from the loaded field bundle or from testField; InitRound and the
	/// round methods use it without a null check.
	/// </summary>
	public SlingGameField currentField = null;

	
	/// <summary>
	/// Taken from LevelInfoContainerScript; when present, its stage_name is the title shown in the
	/// level intro.
	/// </summary>
	private SpawnPool pool;

	//PRIVATE VARS
	private BattlePet[] battlePets;
	private BattlePet[] enemyBattlePets;
	private GameObject[] battlePetObjs;
	/// <summary>
	/// Index into battlePets and battlePetObjs; only written through ActivePet, which rejects
	/// negatives.
	/// </summary>
	private int activePet;
	/// <summary>
	/// Stops the round timer in Update. It is set by OnPause and OnApplicationPause and cleared
	/// only by OnPauseReturn.
	/// </summary>
	private bool paused = false;
	/// <summary>
	/// Grows by suddenDeathBonus each sudden death round and is reset only in RetryBattle.
	/// </summary>
	private float currentSuddenDeathBonus;
	private float currentTime;
	private int currentCombo;
	private int currentBonusIndex;
	private float attackVal;
	private float defVal;
	/// <summary>
	/// Shots left this round: seeded from the pet's NumSling in ShowRound and counted down in
	/// LaunchPet.
	/// </summary>
	private int slingsLeft;
	public bool isTutorialOn = false;
	public FIELD_SPAWN_STATE aFIELD_TUTORIAL_STATE;


	//Test Data If Run from Scene
	public SlingGameField testField;


	/// <summary>
	/// Raised at the end of CreateBattlePets with the player and enemy arrays.
	/// </summary>
	public event Action<BattlePet[], BattlePet[]> OnPetsCreated;
	/// <summary>
	/// Raised each time the pet picker is about to open, so listeners see health after the previous
	/// round.
	/// </summary>
	public event Action<BattlePet[], BattlePet[]> OnPetsUpdated;
	public event Action<FeedObject> OnFeedEaten;
	public event Action<bool> OnShootingStart;
	public event Action OnFeedingStart;
	public event Action OnFeedingEnd;

	//PUBLIC GET PROPERTIES
	public float CurrentSuddenDeathBonus { get { return currentSuddenDeathBonus; } }
	public int CurrentBonusIndex { get { return currentBonusIndex; } }
	//PRIVATE GET/SET PROPERTIES
	private int CurrentCombo
	{
		get { return currentCombo;}
		set { 
			currentCombo = value;
			// Keeps the previous bonus index, so the labels and the combo object only change when
			// a new step is reached.
			float lastCombo = currentBonusIndex;
			currentBonusIndex = GetBonusCombo(currentCombo);
			// For example, with comboReq values 0, 3 and 6, going from combo 3 to combo 4 moves
			// the index from 0 to 1. That shows "x" plus the entry-1 bonus and turns on that
			// entry's obj.
			if(lastCombo != currentBonusIndex){
				bounceBonusLabel.enabled = true;
				comboLabel.text = "x" + comboBonuses[currentBonusIndex].bonus;
				if(comboBonuses[currentBonusIndex].obj != null){
					comboBonuses[currentBonusIndex].obj.SetActive(true);
				}
			}
			// Runs on every set, so the reset to 0 in SlingDone and InitRound hides the labels
			// whenever entry 0 has a bonus of 1 or less.
			if(comboBonuses[currentBonusIndex].bonus <= 1f){
				bounceBonusLabel.enabled = false;
				comboLabel.text = string.Empty;
			}
		}
	}

	private int ActivePet
	{
		get { return activePet; }
		set { 
			// Negative values are ignored, which keeps ShowRound from storing a negative picker
			// index.
			if(activePet != value && value >= 0)
				activePet = value;

		}
	}

	/// <summary>
	/// Puts the manager in NONE and unpaused before Start builds anything.
	/// </summary>
	void Awake()
	{
		instance = this;
		paused = false;
		state = SlingGameState.NONE;
	}


	// Use this for initialization
	void Start()
	{

		// The particle systems are turned on later by ResetAttackVal and ResetDefVal; their
		// materials get shaders re-resolved like every loaded object.
		resetShader(attackParticles.gameObject);
		resetShader(defParticles.gameObject);

		ActivePet = 0;
		currentRound = 0;
		dooberCredit = 0; //doober credit for this run

		attackVal = 0;
		defVal = 0;
		// Must come before CreateBattlePets, because it scales petScale, which spawned pets use.
		ResizeUI();
		petPicker.gameObject.SetActive(false);
		timerLabel.text = string.Empty;

		if(isTutorialOn){
			pauseButton.SetActive(false);
		}

		// isPVP with no pvpBot means a live opponent over the network. Only then is the disconnect
		// handler hooked and the Photon message queue resumed.
		if(Singleton<LevelInfoContainerScript>.Instance.isPVP && Singleton<LevelInfoContainerScript>.Instance.pvpBot == null){
			pvpController.OnDisconnect += HandleOnDisconnect;
			PhotonNetwork.isMessageQueueRunning = true;
		}

		List<Pet> pets = new List<Pet>();
		List<Pet> enemyPets = new List<Pet>();
		if(testField == null){

			// The selected team is a list of entitlement ids; ids with no entitlement are skipped.
			System.Collections.Generic.List<System.Object> teamEntitlements = Singleton<UserCustomData>.Instance.teamsList [Singleton<LevelInfoContainerScript>.Instance.selectedTeamIndex] as System.Collections.Generic.List<System.Object>;

			foreach (object entitlement in teamEntitlements) {
				FENREREN.Collections.Entitlement p_temp_entitlement = Singleton<CollectionCore>.Instance.GetEntitlementById ((string)entitlement);
				if(p_temp_entitlement != null){
					AssetInfo petAsset = Singleton<CollectionCore>.Instance.GetAssetInfoByName(p_temp_entitlement.AssetName);
					// The tutorial keeps only pets whose asset is named BirdLevel1.
					if(!isTutorialOn || petAsset.asset.Name == "BirdLevel1")
						pets.Add(new Pet(petAsset,p_temp_entitlement));
				}
			}

			pool = Singleton<LevelInfoContainerScript>.Instance.pool;
			
			enemyPets = Singleton<LevelInfoContainerScript>.Instance.enemyPetList;

			// Looked up even for PVP; RetryBattle later reads its reward values.
			levelData = Singleton<LevelDataManager>.Instance.GetSubLevel(Singleton<LevelInfoContainerScript>.Instance.mainLevel, Singleton<LevelInfoContainerScript>.Instance.subLevel);
			
			Dictionary<string, string> customData = new Dictionary<string, string> ();
			
			customData["level_played"] = Singleton<LevelInfoContainerScript>.Instance.mainLevel.ToString() + " - " + Singleton<LevelInfoContainerScript>.Instance.subLevel.ToString();
			
			FENREREN.Core.Analytics.AnalyticsManager.Instance.PostEvent("play_level", customData);
			
			if(Singleton<LevelInfoContainerScript>.Instance.isPVP){
				pauseButton.SetActive(false);
				// int.Parse throws if a config value is not integer text, and Start stops there.
				battleResult.rewardStandardCurrency = int.Parse(Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_standard_currency_reward", null).ToString());
				battleResult.rewardPremiumCurrency = int.Parse(Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_premium_currency_reward", null).ToString());
				battleResult.rewardHeart = int.Parse(Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_heart_currency_reward", null).ToString());
				battleResult.rewardStandardLostCurrency = int.Parse(Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_standard_currency_loss", null).ToString());
			}else{
				battleResult.rewardStandardCurrency = levelData.standardCurrencyReward;
				battleResult.rewardPremiumCurrency = levelData.premiumCurrencyReward;
				battleResult.rewardHeart = levelData.heartReward;
				battleResult.rewardStandardLostCurrency = levelData.standardCurrencyLostReward;
			}
			
			CreateBattlePets(pets, enemyPets);
		}else{ //testField != null
			// Test mode: one default Pet backs both the player and the enemy, and its model comes
			// from Resources instead of a bundle.
			Pet testPet = new Pet();
			battlePets = new BattlePet[1];
			battlePets[0] = new BattlePet(testPet,null);
			enemyBattlePets = new BattlePet[1];
			enemyBattlePets[0] = new BattlePet(testPet,null);
			
			battlePetObjs = new GameObject[1];
			GameObject obj = (GameObject)Resources.Load("test_pet");
			GameObject newObj = (GameObject)Instantiate(obj, transform.position, Quaternion.identity);
			newObj.name = testPet.prefab;
			newObj.transform.localScale *= petScale;
			newObj.transform.eulerAngles = transform.eulerAngles + petRotation*Vector3.up;
			newObj.SetActive(false);
			battlePetObjs[0] = newObj;
			battlePetObjs[0].transform.position = sling.transform.position;
			battlePetObjs[0].transform.parent = sling.triggerObject.transform;
		}


		//make level objects
		if(testField == null && currentField == null){
			// The field is the one whose bundle LevelInfoContainerScript picked and loaded for this battle.
			string fieldName = Singleton<LevelInfoContainerScript>.Instance.loadedFieldBundleName;

			string fieldBundlePath = LORVINOR.Services.BundleManager.GetBundlePath(fieldName);

			// The field name serves as both the bundle name and the asset name inside it.
			GameObject fieldObjToLoad = (GameObject)Singleton<LORVINOR.Services.BundleManager>.Instance.LoadResourceFromBundle<GameObject>(fieldName,fieldName);
			
			if(fieldObjToLoad != null)
			{
				GameObject newFieldObj = (GameObject)GameObject.Instantiate(fieldObjToLoad, transform.position, Quaternion.identity);
				resetShader(newFieldObj);
				currentField = newFieldObj.GetComponent<SlingGameField>();
			}
			else if(state != SlingGameState.ENDED)
			{
				DLog.Log("Fail to load level bundle: " + fieldName,DLogColor.LIME);
				Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"),Language.Get("LOC_ALERT_ERROR_DATA_MISSING_DETAIL"),this.gameObject,"AutoLosePVP",LORVINOR.Services.AlertSizeType.MID);
			}

		}else{
			currentField = testField;
		}


		// Runs even when the field failed to load, in which case currentField stays null.
		InitRound ();
	}

	/// <summary>
	/// isPlayer true shows the resume alert with AutoLosePVP as the callback on this object. False
	/// reports the opponent leaving and calls AutoWinPVP on battleResult's object instead.
	/// </summary>
	void HandleOnDisconnect (bool isPlayer)
	{
		if(state != SlingGameState.ENDED){
			EndFeedingRound();
			if(isPlayer){
				Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_PVP_RESUME_TITLE"),Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"),this.gameObject,"AutoLosePVP",LORVINOR.Services.AlertSizeType.MID);
			}else{
				Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_PVP_OPPONENT_LEFT_TITLE"),Language.Get("LOC_ALERT_PVP_OPPONENT_LEFT_DETAIL"),battleResult.gameObject,"AutoWinPVP",LORVINOR.Services.AlertSizeType.MID);
			}
		}
	}

	void CreateBattlePets(List<Pet> pets,List<Pet> enemyPets){

		// Team size from config, with 3 as the default; both teams are cut to this size.
		int num = int.Parse(Singleton<ConfigDataManager>.Instance.GetConfigValue("default_team_space", 3).ToString());

		// The arrays are sized to what the loops below fill, at most default_team_space
		// entries.
		battlePets = new BattlePet[Math.Min(num, pets.Count)];
		battlePetObjs = new GameObject[Math.Min(num, pets.Count)];
		enemyBattlePets = new BattlePet[Math.Min(num, enemyPets.Count)];


		for(int i = 0; i < num && i < pets.Count; i++){
			if(isTutorialOn){
				// Tutorial pets get fixed shot counts: 5 for the player here and 2 for the enemy
				// below.
				pets[i].numSling = 5;
			}
			BattlePet newPet = new BattlePet(pets[i],null);
			battlePets[i] = newPet;
			
			string petBundlePath = pets[i].prefab;
			
			// Drops everything up to the first '/', so "pets/Bird" loads bundle and asset "Bird".
			// With no '/', IndexOf returns -1 and the whole name is kept.
			int endOfFolderPathIndex = petBundlePath.IndexOf('/');
			string petNameWithoutFolderPath = petBundlePath.Substring(endOfFolderPathIndex + 1,petBundlePath.Length - endOfFolderPathIndex - 1);
			GameObject petObjToLoad = (GameObject) Singleton<LORVINOR.Services.BundleManager>.Instance.LoadResourceFromBundle<GameObject>(petNameWithoutFolderPath,petNameWithoutFolderPath);
			
			if(petObjToLoad != null)
			{
				GameObject newPetObj = (GameObject)GameObject.Instantiate(petObjToLoad, transform.position, Quaternion.identity);
				newPetObj.name = pets[i].prefab;
				newPetObj.transform.localScale *= petScale;
				// Turns the pet by petRotation degrees about the vertical axis relative to this
				// manager, for example 180 to face back the other way.
				newPetObj.transform.eulerAngles = transform.eulerAngles + petRotation*Vector3.up;

				resetShader(newPetObj);

				// Hidden and parented to the sling's trigger object until a round shows it.
				newPetObj.SetActive(false);
				battlePetObjs[i] = newPetObj;
				battlePetObjs[i].transform.position = sling.transform.position;
				battlePetObjs[i].transform.parent = sling.triggerObject.transform;
			}
			else if(state != SlingGameState.ENDED)
			{
				DLog.Log("Fail to load pet bundle: " + petNameWithoutFolderPath, DLogColor.LIME);
				Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"),Language.Get("LOC_ALERT_ERROR_DATA_MISSING_DETAIL"),this.gameObject,"AutoLosePVP",LORVINOR.Services.AlertSizeType.MID);
			}
		}
		
		for(int i = 0; i < num && i < enemyPets.Count; i++){
			if(isTutorialOn)
				enemyPets[i].numSling = 2;
			BattlePet newPet = new BattlePet(enemyPets[i],null);
			enemyBattlePets[i] = newPet;
		}

		//apply all the boosts tied to specific pets in case they are team boosts
		for(int b = 0; b < battlePets.Length; b++){
			// Every pet's passive skill is applied across the whole team before any pet's boosts,
			// so boosts granted by teammates are in place when ApplyPetBoosts runs.
			battlePets[b].passiveSkill.ActivatePetSkill(battlePets);
		}
		
		for(int g = 0; g < battlePets.Length; g++){
			battlePets[g].ApplyPetBoosts();
		}
		// In a live match the opponent's client boosts its own team the same way, so both clients build both teams alike.
		if(Singleton<LevelInfoContainerScript>.Instance.isPVP && Singleton<LevelInfoContainerScript>.Instance.pvpBot == null){
			// Enemy skills and boosts are applied here only against a live opponent; bot and PVE
			// enemies are used as built.
			for(int b = 0; b < enemyBattlePets.Length; b++){
				enemyBattlePets[b].passiveSkill.ActivatePetSkill(enemyBattlePets);
			}
			for(int g = 0; g < enemyBattlePets.Length; g++){
				enemyBattlePets[g].ApplyPetBoosts();
			}
		}
		
		if(OnPetsCreated != null)
			OnPetsCreated(battlePets,enemyBattlePets);
	}
	
	void ResizeUI(){
		// Screen point (0,0) is the bottom-left corner in Unity screen coordinates, and
		// (width,height) is the top-right, so the difference in x is the visible world width.
		Vector3 topLeft = UnityEngine.Camera.main.ScreenToWorldPoint(new Vector3(0,0,0));
		Vector3 bottomRight = UnityEngine.Camera.main.ScreenToWorldPoint(new Vector3(Screen.width,Screen.height,0));
		float cameraWidth = bottomRight.x - topLeft.x;
		
		// For example, a visible width of 10 and a bar width of 5 give a ratio of 2: the bar
		// doubles in scale and petScale doubles with it.
		float scaleRatio = cameraWidth/topUIBounds.bounds.size.x;
		topUIBounds.transform.localScale *= scaleRatio;
		
		petScale *= scaleRatio;
		
		var temp = topUIBounds.transform.position;
		// Moves the top bar to the top edge minus its scaled height.
		temp.y = bottomRight.y - topUIBounds.bounds.size.y;
		topUIBounds.transform.position = temp;

		if(botUIBounds != null){
			scaleRatio = cameraWidth/botUIBounds.bounds.size.x;
			botUIBounds.transform.localScale *= scaleRatio;

			temp = botUIBounds.transform.position;
			// The bottom bar sits half its height above the bottom edge; it is optional.
			temp.y = topLeft.y + botUIBounds.bounds.size.y/2;
			botUIBounds.transform.position = temp;
		}
		
	}

	public void resetShader(GameObject o)
	{

		// Replaces every material's shader with the one Shader.Find returns for the same name.
		// Because sharedMaterials are used, every other object sharing those materials changes
		// too.
		Renderer[] renderers =  o.GetComponentsInChildren<Renderer>();

		foreach(Renderer r in renderers)
		{
			foreach(Material m in r.sharedMaterials)
			{
				var shaderPath =m.shader.name;
				m.shader = Shader.Find(shaderPath);
			}
		}
	}

	public void InitRound(){

		// Music starts fresh on round 1 and continues on later rounds.
		if(currentRound == 0){
			SoundManager.StartMusic(SoundManager.SFXType.background_music, false);
		}else{
			SoundManager.ContinueMusic(SoundManager.SFXType.background_music);
		}


		state = SlingGameState.NONE;
		
		// Both cameras stay off until ShowRound and StartRoundComplete turn them back on.
		uiCamera.enabled = false;
		battleCamera.enabled = false;
		currentRound++;
		
		attackVal = 0;
		defVal = 0;
		attackLabel.text = "0";
		defLabel.text = "0";
		
		slingsCounter.SetActive(true);
		
		currentField.StopSpawning();
		for(int i = 0; i < battlePets.Length; i++){
			if(battlePets[i] != null){
				battlePets[i].ResetBattleStats();
			}
			// Every pet object is hidden at the start of a round; ShowRound's sling reload brings
			// the active one back.
			battlePetObjs[i].SetActive(false);
		}
		
		for(int i = 0; i < enemyBattlePets.Length; i++){
			if(enemyBattlePets[i] != null){
				enemyBattlePets[i].ResetBattleStats();
			}
			
		}
		
		for(int i = 0; i < battlePets.Length; i++){
			// Looks for a living pet starting at the current one and wrapping around. For example,
			// with 3 pets where pet 1 has just died, the order checked is 1, 2, 0. If every pet is
			// dead, ActivePet is left as it was.
			int index = (ActivePet + i)%battlePets.Length;
			if(!battlePets[index].IsDead()){
				ActivePet = index;
				break;
			}
		}
		
		CurrentCombo = 0;
		currentTime = timerPerRound;
		
		if(currentRound == 1){
			// The intro calls PickPet when it finishes, so round 1 reaches the picker through it;
			// later rounds go straight there.
			mainCamera.GetComponent<LevelIntroScript>().StartLevelIntro(currentField.points, PickPet);
			string levelName = "test";
			if(testField == null){
				levelName = (pool != null) ? pool.stage_name : levelData.name;
			}
			mainCamera.GetComponent<LevelIntroScript>().label.text = levelName; 
		}else{
			PickPet();
		}
		
	}
	
	void PickPet(){
		// The tutorial skips the picker and always uses pet 0.
		if(isTutorialOn){
			ShowRound(0);
		}else{
			state = SlingGameState.PET_PICKER;
			if(OnPetsUpdated != null)
				OnPetsUpdated(battlePets,enemyBattlePets);
			petPicker.gameObject.SetActive(true);
			petPicker.PopIn ();
		}
	}
	
	
	public void ShowRound(int selectedPet){
		// Indexes at or above the array length are logged and ignored. A negative index passes
		// this check, but the ActivePet setter ignores it, so the previous pet stays active.
		if(selectedPet < battlePetObjs.Length){
			ActivePet = selectedPet;
			
			// Each round starts with the pet's full shot count, which LaunchPet then counts down.
			slingsLeft = battlePets[ActivePet].NumSling;
			slingsLabel.text = slingsLeft.ToString();
			
			petPicker.gameObject.SetActive(false);
			
			sling.gameObject.SetActive(true);
			sling.SetStartPos(currentField.slingPos.transform.position + new Vector3(0,0,-1));
			sling.Reload(false);


			ghostPet.SetStartPos(currentField.slingPos.transform.position + new Vector3(0,0,-1));
			
			roundLabel.gameObject.SetActive(true);

			if(isTutorialOn){
				roundLabel.color = Color.white;
				roundLabel.text = Language.Get("LOC_ROUND_TUT");
			}
			else if(currentRound < roundLimit){
				roundLabel.color = Color.white;
				roundLabel.text = Language.Get("LOC_ROUND_TEXT") + " " + currentRound;
			}else if(currentRound == roundLimit){
				roundLabel.color = Color.white;
				roundLabel.text = Language.Get("LOC_ROUND_FINAL");
			}else{
				roundLabel.color = Color.red;
				roundLabel.text = Language.Get("LOC_ROUND_SUDDENDEATH");
				roundSubTextLabel.gameObject.SetActive(true);
				currentSuddenDeathBonus += suddenDeathBonus;
				int bonus = (int)(currentSuddenDeathBonus*100);
				SetSubText("Damage +" + bonus + "%");
				// iTween.MoveFrom slides the label in from 10 units to the right of where it
				// rests.
				iTween.MoveFrom(roundSubTextLabel.gameObject,iTween.Hash("position",roundSubTextLabel.gameObject.transform.localPosition + new Vector3(10,0,0),"islocal",true,"time",Mathf.Min(1,startRoundDelay)));
			}
			
			iTween.MoveFrom(roundLabel.gameObject,iTween.Hash("position",roundLabel.gameObject.transform.localPosition + new Vector3(10,0,0),"islocal",true,"time",Mathf.Min(1,startRoundDelay)));
			battleCamera.enabled = true;
			
			if(testField == null){
				
				// Creates Battle Information
				if(Singleton<LevelInfoContainerScript>.Instance.isPVP){
					// Against a live opponent, the enemy pet comes from the PVP controller. A bot
					// gets a random living enemy, and PVE always faces enemy 0.
					if(Singleton<LevelInfoContainerScript>.Instance.pvpBot == null){
						battleResult.OnPetSelected(battlePets,enemyBattlePets,ActivePet,pvpController.activeEnemyPetIndex);
					}else{
						List<int> alivePets = new List<int>();
						for(int i = 0; i < enemyBattlePets.Length; i++){
							if(!enemyBattlePets[i].IsDead()){
								alivePets.Add (i);
							}
						}
						// Random.Range with int arguments excludes the upper bound, so any index
						// in alivePets can be chosen.
						int randomEnemyIndex = alivePets[UnityEngine.Random.Range(0,alivePets.Count) ];
						battleResult.OnPetSelected(battlePets,enemyBattlePets,ActivePet,randomEnemyIndex);
					}
				}else{
					battleResult.OnPetSelected(battlePets,enemyBattlePets,ActivePet,0);
				}

			}
				
			// StartRound runs after the delay; OnDestroy cancels it if the scene goes away first.
			Invoke ("StartRound", startRoundDelay);
		}else{
			UnityEngine.Debug.Log("Error: Index out of bounds");
		}
	}
	
	void StartRound(){
		
		currentField.StartSpawning (false);
		roundLabel.color = Color.white;
		roundLabel.text = Language.Get("LOC_ROUND_START");
		// The shake's completion callback decides the next step: the tutorial intro or
		// StartRoundComplete. ignoretimescale keeps it running if timeScale is 0.
		string temp = isTutorialOn ? "StartTutorialIntro": "StartRoundComplete";
		iTween.ShakeRotation(roundLabel.gameObject,iTween.Hash ("z",20,"time",1f,"oncompletetarget",gameObject, "oncomplete",temp,"ignoretimescale",true));
		roundSubTextLabel.gameObject.SetActive(false);
		
		battleResult.PlayUIAniamtion("battlestartui_popout_animation");
		
	}

	void StartTutorialIntro(){
		roundLabel.gameObject.SetActive(false);
		// Hands control to the tutorial manager; the round enters SHOOTING through some other call
		// to StartRoundComplete.
		FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GOAL;
	}

	public void StartRoundComplete()
	{
		if(testField == null){
			battleResult.StartBattleRound();
		}
		
		// Only from here does LaunchPet accept a shot and the timer in Update start counting.
		state = SlingGameState.SHOOTING;
		
		uiCamera.enabled = true;
		roundLabel.gameObject.SetActive(false);
	}
	
	public void SlingDone(){
		// Called when a shot finishes; returns state to SHOOTING before choosing what comes next.
		if(state == SlingGameState.FEEDING){
			state = SlingGameState.SHOOTING;

	
			if(instance.isTutorialOn){

				// Advances the tutorial spawn step after the red, blue or special goals, then
				// moves to the matching next tutorial state. The blue goal also adds a fixed AI
				// event of 5 and 5.
				if(FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GOT_RED || FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GOT_BLUE || FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.TAPPED_SPECIAL){
					FeedingTutorialManager.instance.IncreaseSpawnState();
				}

				if(FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GOT_RED){ // FIELD_TUTORIAL_STATE.GOT_RED
					FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.ATTACKING;
				}else if(FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GOT_BLUE){ // FIELD_TUTORIAL_STATE.GOT_BLUE
					FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.DEFENDING;
					battleResult.AddBattleEvent("AI", 5, 5);
				}else if(FeedingTutorialManager.instance.State != FIELD_TUTORIAL_STATE.GOT_SWIPE){
					FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.NONE;
				}
			}

			// The totals are reported before ResetAttackVal and ResetDefVal start tweening them
			// down, so the full, truncated values are what get sent. Nothing is sent once
			// battleResult marks the round done.
			if(testField == null && !battleResult.roundDone){
				if(Singleton<LevelInfoContainerScript>.Instance.isPVP){
					if(Singleton<LevelInfoContainerScript>.Instance.pvpBot == null){
						pvpController.SendAttack((int)attackVal, (int)defVal);
					}else{
						battleResult.AddBattleEvent(Singleton<UserCore>.Instance.mUser.UserId, (int)attackVal, (int)defVal);
					}
				}else{
					battleResult.AddBattleEvent(Singleton<UserCore>.Instance.mUser.UserId, (int)attackVal, (int)defVal);
				}
			}
			
			
			slingsCounter.SetActive(true);
			
			if(attackVal > 0){
				ResetAttackVal();
			}
			if(defVal > 0){
				ResetDefVal();
			}
			CurrentCombo = 0;
			
			if(isTutorialOn && FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GOT_SWIPE){
				EndFeedingRound();
			}else if(currentTime > 0 && slingsLeft > 0){
				sling.Reload(true);
			}else if(testField != null){
				InitRound();
			}else{
				EndFeedingRound();
			}
		}
	}
	
	public void LaunchPet(Vector2 direction)
	{
		if(state == SlingGameState.SHOOTING)
		{
			// Switching to FEEDING at once means a second launch is refused until SlingDone
			// switches back.
			state = SlingGameState.FEEDING;
			
			if(isTutorialOn){
				// In the tutorial the shot count follows the spawn step: step 0 shows 4 shots and
				// step 2 shows 2.
				slingsLeft = 4 - FeedingTutorialManager.instance.GetSpawnState();
			}else{
				slingsLeft--;
			}

			slingsLabel.text = slingsLeft.ToString();
			
			if(OnFeedingStart != null)
				OnFeedingStart();

			sling.LaunchPet(direction);


			// Sends Attack Event To PVP Opponent: Direction, Heaviness
			if(Singleton<LevelInfoContainerScript>.Instance.isPVP){
				if(Singleton<LevelInfoContainerScript>.Instance.pvpBot == null){
					// A live opponent receives the launch direction and the active pet's
					// heaviness.
					pvpController.SendLaunchedPet(direction, battlePets[ActivePet].Heavyness);
				}
			}
		}
	}

	
	public void FeedPet(FeedObject obj){
		if(state == SlingGameState.FEEDING)
		{
			if(OnFeedEaten != null)
				OnFeedEaten(obj);
			
			
			// The sound's second argument grows by a factor of 1.05946 per combo step: 1 at combo
			// 0, about 2.0 at 12, and held at about 2.52 from 16 onward.
			if(CurrentCombo < 16){
				SoundManager.StartSound(SoundManager.SFXType.catch_music, Mathf.Pow(1.059460f,CurrentCombo));
			}else{
				SoundManager.StartSound(SoundManager.SFXType.catch_music, Mathf.Pow(1.059460f,16));
			}
			
			// The combo is raised before the bonus is read, so this catch already uses the new
			// step. For example, a feedValue of 10 under a 1.5 bonus adds 15.
			CurrentCombo++;

			if(obj.type == FeedType.Attack){
				attackVal += obj.feedValue * comboBonuses[currentBonusIndex].bonus;
				attackLabel.text = ((int)attackVal).ToString();


				if(isTutorialOn && FeedingTutorialManager.instance.GetSpawnState() == 0  ){ // FIELD_TUTORIAL_STATE.ATTACKING
					FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GOT_RED;
				}
			}
			if(obj.type == FeedType.Defense){
				defVal += obj.feedValue * comboBonuses[currentBonusIndex].bonus;
				defLabel.text = ((int)defVal).ToString();

				if(isTutorialOn && FeedingTutorialManager.instance.GetSpawnState() == 1 ){ // FIELD_TUTORIAL_STATE.DEFENDING
					FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GOT_BLUE;
				}


			}
			if(obj.type == FeedType.Skill){
				// The special goal only counts at spawn step 2, while the tutorial is waiting in
				// GET_SPECIAL.
				if(isTutorialOn && FeedingTutorialManager.instance.GetSpawnState() == 2 && FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GET_SPECIAL){
					FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GOT_SPECIAL;
				}
			}
		}
	}
	
	public void EndFeedingRound(){
		// A pet that died mid-shot falls from the sling; in every other case the pet objects are
		// just hidden.
		if(state == SlingGameState.FEEDING && battlePets[ActivePet].IsDead()){
			sling.Fall();
		}else{
			HideSlingPet();
		}
		
		state = SlingGameState.NONE;
		
		battleResult.SendRoundDone();
		
		// Restores normal game speed in case the shot had changed timeScale.
		Time.timeScale = 1;
		currentField.StopSpawning();
		
		// Any remaining totals are tweened down here too, because this path can end a round
		// without going through SlingDone.
		if(attackVal > 0){
			ResetAttackVal();
		}
		if(defVal > 0){
			ResetDefVal();
		}
		
	}
	
	public void HideSlingPet(){
		if(OnFeedingEnd != null)
			OnFeedingEnd();
		
		// Hides every player pet object, not only the active one.
		for(int i = 0; i < battlePets.Length; i++){
			battlePetObjs[i].SetActive(false);
		}
	}
	
	void ResetAttackVal(){
		attackParticles.gameObject.SetActive(true);
		// The count-down lasts attackVal/5 seconds, capped at 1. For example, 2.5 takes 0.5 s and
		// 10 takes 1 s. iTween calls OnAttackValUpdate and ResetAttackDone by name on this object.
		iTween.ValueTo(gameObject,iTween.Hash("from",attackVal,"to",0f,"time",Mathf.Min (1,attackVal/5),"onupdatetarget",gameObject,"onupdate","OnAttackValUpdate","oncompletetarget",gameObject,"oncomplete","ResetAttackDone"));
	}
	
	/// <summary>
	/// Called by iTween each tween step with the current value, so attackVal itself is animated
	/// down to 0.
	/// </summary>
	void OnAttackValUpdate(float val){
		attackVal = val;
		attackLabel.text = ((int)attackVal).ToString();
	}
	
	void ResetAttackDone(){
		attackParticles.gameObject.SetActive(false);
	}
	
	void ResetDefVal(){
		defParticles.gameObject.SetActive(true);
		// Same count-down as the attack total, applied to the defense total.
		iTween.ValueTo(gameObject,iTween.Hash("from",defVal,"to",0f,"time",Mathf.Min (1,defVal/5),"onupdatetarget",gameObject,"onupdate","OnDefValUpdate","oncompletetarget",gameObject,"oncomplete","ResetDefDone"));
	}
	
	void OnDefValUpdate(float val){
		defVal = val;
		defLabel.text = ((int)defVal).ToString();
	}
	
	void ResetDefDone(){
		defParticles.gameObject.SetActive(false);
	}
	
	public int GetBonusCombo(int combo){
		// Index 0 is never tested; it is returned when no higher entry's comboReq is exceeded,
		// including when the array has a single entry.
		for(int i = comboBonuses.Length - 1; i > 0; i--){
			if(combo > comboBonuses[i].comboReq){
				return i;
			}
		}
		return 0;
	}
	
	public BattlePet GetActivePet(){
		return battlePets[ActivePet];
	}
	
	public GameObject GetActivePetObj(){
		return battlePetObjs[ActivePet];
	}
	
	public void SetPetTrigger(string trigger){
		// The active pet object must carry an Animator, since GetComponent's result is used
		// without a check.
		Animator avatarAnimator = battlePetObjs[ActivePet].GetComponent<Animator>();
		avatarAnimator.SetTrigger(trigger);
	}
	
	public void SetPetBool(string boolName, bool val){
		Animator avatarAnimator = battlePetObjs[ActivePet].GetComponent<Animator>();
		avatarAnimator.SetBool(boolName,val);
	}
	
	public void AddDooberCredit(int value){
		dooberCredit += value;
	}
	
	public bool IsFinalRound(){
		// True only when the round equals roundLimit exactly, so sudden death rounds return false.
		return currentRound == roundLimit;
	}
	
	void OnApplicationPause (bool paused)
	{
		// A pause or resume cancels any pending resume coroutine, so quick switches leave at most
		// one running.
		StopCoroutine("OnApplicationPauseReturn");
		if(paused){
			// The parameter hides the field of the same name, hence this.paused.
			this.paused = true;
			//save pet data
			for(int i = 0; i < battlePets.Length; i++){
				battlePets[i].SaveHealthToPet();
			}
			// The PVP loss is stored before disconnecting, so it can be recorded even if the app
			// never resumes; once the battle has ended its result is already recorded.
			if(Singleton<LevelInfoContainerScript>.Instance.isPVP && state != SlingGameState.ENDED){
				// In an unfinished PVP battle, the loss markers are stored in PlayerPrefs, and a
				// live match also drops its controller and disconnects.
				PlayerPrefs.SetString("NeedUpdatePVPLossId", Singleton<UserCore>.Instance.mUser.UserId);
				PlayerPrefs.SetInt("NeedUpdatePVPRating", Singleton<LevelInfoContainerScript>.Instance.opponentRating);
				PlayerPrefs.Save();
				if(Singleton<LevelInfoContainerScript>.Instance.pvpBot == null){
					if(pvpController != null){
						pvpController.OnDisconnect -= HandleOnDisconnect;
						pvpController.Cleanup();
						pvpController = null;
					}
					MultiplayerService.Instance.Disconnect();
				}
			}

			
		}else{
			StartCoroutine("OnApplicationPauseReturn");
		}
	}

	IEnumerator OnApplicationPauseReturn(){
		// Waits two frames after resuming before showing any alert.
		for(int i = 0; i < 2; i++){
			yield return 0;	
		}

		// An unfinished PVP battle can only forfeit through AutoLosePVP. Other cases open the
		// normal pause flow.
		if(Singleton<LevelInfoContainerScript>.Instance.isPVP && state != SlingGameState.ENDED){
			Singleton<LORVINOR.Services.AlertService>.Instance.ShowAlertBox(Language.Get("LOC_ALERT_PVP_RESUME_TITLE"),Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"), this.gameObject, "AutoLosePVP", LORVINOR.Services.AlertSizeType.MID);			
		}else{
			OnPause();	
		}
	}
	
	void OnPause(){
		// PVP never stops time; it only offers to quit, with QuitPVP as the answer handler. PVE
		// sets timeScale to 0 and opens the pause view.
		if(Singleton<LevelInfoContainerScript>.Instance.isPVP){
			Singleton<LORVINOR.Services.AlertService>.Instance.ShowConfirmAlertBox(Language.Get("LOC_ALERT_QUIT_BUTTON"),Language.Get("LOC_ALERT_CANCEL_BUTTON"), Language.Get("LOC_ALERT_PVP_RESUME_TITLE"),Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"), this.gameObject, "QuitPVP", LORVINOR.Services.AlertSizeType.MID);
		}else{
			Time.timeScale = 0;
			paused = true;
			PausedViewScript.ShowPauseView(gameObject,"OnPauseReturn");
		}
	}
	
	public bool isPaused(){ return paused; }

	void QuitPVP(bool confirm){
		// Quitting is ignored after the battle has ended, so the loss is not recorded twice.
		if(confirm && state != SlingGameState.ENDED){
			AutoLosePVP ();
		}
	}

	/// <summary>
	/// This forfeits, records the loss for the opponent's rating (in PVP only; the PVE bundle failures
	/// come here too), and leaves to the main scene without a transition.
	/// </summary>
	void AutoLosePVP(){
		// EndBattle runs first, so state is ENDED and pet health is saved before the scene
		// changes.
		EndBattle();
		if(Singleton<LevelInfoContainerScript>.Instance.isPVP){
			PlayerPrefs.SetString("NeedUpdatePVPLossId", Singleton<UserCore>.Instance.mUser.UserId);
			PlayerPrefs.SetInt("NeedUpdatePVPRating", Singleton<LevelInfoContainerScript>.Instance.opponentRating);
			PlayerPrefs.Save();
		}
		Singleton<LevelInfoContainerScript>.Instance.SetShouldProceedNextLevel(false,false,false);
		// Application.LoadLevel swaps the scene at once, unlike OnPauseReturn's transition.
		Application.LoadLevel("MainScene");
	}
	
	void OnPauseReturn(bool quit){
		// Undoes OnPause. Time and the round timer resume whether or not the player quits.
		Time.timeScale = 1;
		paused = false;
		
		
		if(quit && state != SlingGameState.ENDED){
			EndBattle();
			Singleton<LevelInfoContainerScript>.Instance.SetShouldProceedNextLevel(false,false,false);
			SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
		}
	}
	
	public void RetryBattle(){
		
		//reset the data for each pet
		for(int i = 0; i < battlePets.Length; i++){
			// Every pet goes back to full health, which is saved to its Pet so the next rounds
			// start healed.
			battlePets[i].CurrentHealth = battlePets[i].MaxHealth;
			battlePets[i].SaveHealthToPet();
		}
		
		ActivePet = 0;
		// With currentRound back at 0, the next InitRound counts as round 1 again.
		currentRound = 0;

		
		if(dooberCredit > 0){
			Singleton<CurrencyCore>.Instance.CreditCurrency("Coin", dooberCredit);
			dooberCredit = 0;
		}
		// ShowAward changed the rewards for the lost attempt; the continued battle starts from the level's own.
		battleResult.rewardStandardCurrency = levelData.standardCurrencyReward;
		battleResult.rewardStandardLostCurrency = levelData.standardCurrencyLostReward;
		currentSuddenDeathBonus = 0;
		
		battleResult.EndBattleRound();

	}
	
	public void EndBattle(){
		
		// ENDED makes the disconnect, quit, pause-return and bundle-failure paths skip their work.
		state = SlingGameState.ENDED;
		//save pet data
		for(int i = 0; i < battlePets.Length; i++){
			battlePets[i].SaveHealthToPet();
		}
	
		SoundManager.StopMusic();
	}

	public void ActivateField() {
		if(currentField != null){
			currentField.gameObject.SetActive(true);
		}
	}

		
	public void SetSubText(string text){
		roundSubTextLabel.text = string.Empty;
		// Places the sub-text directly under the round label, half the label's absolute height
		// below its position.
		roundSubTextLabel.transform.position = roundLabel.transform.position;
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(roundLabel.transform);
		var temp = roundSubTextLabel.transform.position;
		temp.y = roundLabel.transform.position.y - bounds.size.y/2;
		roundSubTextLabel.transform.position = temp;
		
		roundSubTextLabel.text = text;
	}
	
	
	//LOGIC
	void Update()
	{
		// The timer only runs while a shot is being aimed or flown, and never in the tutorial or
		// while paused. unscaledDeltaTime keeps it independent of timeScale.
		if(state == SlingGameState.FEEDING || state == SlingGameState.SHOOTING)
		{
			if(!paused && !isTutorialOn)
			{
				
				currentTime -= Time.unscaledDeltaTime;
				
				if(currentTime <= 0)
				{
					currentTime = 0;
					// Reaching zero ends the round only while aiming. A pet in flight finishes
					// first, and then SlingDone sees no time left and ends the round.
					if (state == SlingGameState.SHOOTING && (testField != null))
					{
						InitRound();
					} else if (state == SlingGameState.SHOOTING) {
						EndFeedingRound ();
					}
				}
				
				string previous = timerLabel.text;
				// "00" rounds to whole seconds, so 29.6 shows "30".
				timerLabel.text = currentTime.ToString("00");
				
				// Animates once per displayed-second change. It skips the full-time value, for
				// example "30", so the first frame of a round does not spin the icon.
				if(timerLabel.text != previous && (timerLabel.text != timerPerRound.ToString("00")))
				{
					StartCoroutine(RotateOverTime(timeIcon,new Vector3(0,0,-15), 0.2f));
					if(currentTime < 6)
					{
						StartCoroutine(BounceScaleOverTime(timerLabel.gameObject, 2f, 0.2f));
					}
				}
				
				
				if(currentTime <= 5)
				{
					timerLabel.color = Color.red;
				}
				else
				{
					timerLabel.color = Color.white;
				}
			}
		}
		
		// Escape opens the pause flow in any state.
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			OnPause ();
		}
		
	}
	
	IEnumerator RotateOverTime(GameObject obj, Vector3 rotation, float time)
	{
		
		float  elapsedTime = 0f;
		// Turns the total rotation into a rate per second: -15 degrees over 0.2 s is -75 degrees
		// per second.
		rotation /= time;
		while(elapsedTime < time)
		{
			elapsedTime += Time.deltaTime;
			obj.transform.localRotation = Quaternion.Euler(obj.transform.localRotation.eulerAngles + rotation * Time.deltaTime);
			yield return 0;
		}
	}
	
	IEnumerator BounceScaleOverTime(GameObject obj, float scaleTarget, float time)
	{
		//for lerping over time
		float  elapsedTime = 0f;
		
		Vector3 startScale = obj.transform.localScale;
		
		float halfTime = time/2;
		// Per-second growth that reaches scaleTarget times the start scale at half time. With a
		// target of 2 over 0.2 s, the label doubles in 0.1 s and then shrinks back.
		Vector3 scaleTick = (startScale*scaleTarget-startScale)/halfTime;
		while(elapsedTime < time)
		{
			elapsedTime += Time.deltaTime;
			
			if(elapsedTime < time/2)
			{
				obj.transform.localScale += scaleTick * Time.deltaTime;
			}
			else
			{
				obj.transform.localScale -= scaleTick * Time.deltaTime;
			}
			
			yield return 0;
		}
		
		// Snaps back to the exact start scale, removing drift from uneven frame times.
		obj.transform.localScale = startScale;
	}

	void OnDestroy()
	{
		//if invoke was called cancel before it has a chance to trigger
		CancelInvoke ("StartRound");
		CancelInvoke ("EndFeedingRound");

		//null references to certain UI as dictated in NGUI coding standards
		topUIBounds = null;
		botUIBounds = null;
		battleResult = null;
		petPicker = null;
		sling = null;
		attackLabel = null;
		defLabel = null;
		attackParticles = null;
		defParticles = null;
		pauseButton = null;
		roundLabel = null;
		timerLabel = null;
		comboLabel = null;
		bounceBonusLabel = null;
		slingsLabel = null;
		slingsCounter = null;
		comboBonuses = null;
		mainCamera = null;
		uiCamera = null;
		battleCamera = null;

		levelData = null;

		testField = null;
		

		//Cleaning up PVP stuff
		if(Singleton<LevelInfoContainerScript>.Instance.isPVP && Singleton<LevelInfoContainerScript>.Instance.pvpBot == null)
		{
			if(pvpController != null)
			{
				pvpController.OnDisconnect -= HandleOnDisconnect;
				pvpController.Cleanup();
				pvpController = null;
			}
			
			MultiplayerService.Instance.Disconnect();
		}

		//Level data
		Singleton<LevelInfoContainerScript>.Instance.UnloadBattleBundles();
		
		// Runs after the battle bundles are unloaded, so their assets can be released.
		Resources.UnloadUnusedAssets();
	}
}
