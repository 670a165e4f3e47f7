/*
 * Runs a two-player PVP matchmaking screen: it loads the local player's PVP stats, checks the
 * chosen team, connects through MultiplayerService, joins a room matched by rating and swaps team
 * and stat data through Photon player custom properties. Each side publishes a "status" property;
 * when both read JOINED the battle bundles load, and when both read LOADED a countdown starts the
 * battle scene. If no opponent joins before the configured timeout, Update leaves the room and
 * builds a bot opponent, which skips the LOADED handshake. Event handlers are added step by step
 * as the flow advances, and UnSubscribe removes all of them on cancel, disconnect or destroy.
 */
using System;
using UnityEngine;
using System.Collections;
using LORVINOR.Base;
using FENREREN.Core.Analytics;
using FENREREN.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using LORVINOR.Services;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MatchmakingController : MonoBehaviour {

	/// <summary>
	/// Passed to multiplayer.Join as the room size; the handlers only ever look at otherPlayers[0],
	/// so they expect exactly one opponent.
	/// </summary>
	private const int MAX_PLAYERS = 2;

	private MultiplayerService multiplayer;

	public UILabel playerLabel1;
	public UILabel playerLabel2;

	public UILabel playerRating;
	public UILabel playerWins;
	public UILabel playerLosses;

	public GameObject playerStatsInfoContainer;

	public GameObject otherTeamInfoContainer;
	public GameObject searchingLableObject;

	public UILabel otherRating;
	public UILabel otherWins;
	public UILabel otherLosses;

	public UIButton joinButton;
	public PetInfoContainerScript[] otherPetInfo;

	public int selectedTeamIndex;

	/// <summary>
	/// Absolute deadline in Time.time seconds, set in JoinNow and checked in Update to fall back to
	/// a bot match.
	/// </summary>
	private float matchTimer;

	/// <summary>
	/// Filled from the opponent's custom properties or made up for a bot; its rank, wins, losses
	/// and ties also feed the level seed in LoadBundles.
	/// </summary>
	private PVPStats opponentStats;

	/// <summary>
	/// Set only from the "status" custom property in HandleOnPlayerPropertiesChanged, except for
	/// the local LOADING and NONE resets.
	/// </summary>
	private PlayerStatus playerStatus;

	private PlayerStatus opponentStatus;
	private PVPPlayer pvpPlayer;
	private PVPPlayer pvpOpponent;

	//===bot battle variables===
	private Bot pvpBot;
	/// <summary>
	/// Keeps LoadBundles to one run per match attempt; Cleanup clears it.
	/// </summary>
	private bool battleStarting;

	public MyPetScrollPanel aMyPetScrollPanel;

	//===countdown begin battle variables===
	public GameObject timerObject;
	public UILabel timeCounter;

	/// <summary>
	/// Countdown length in seconds, copied into currentTimer when the countdown starts.
	/// </summary>
	private float startTimer = 5f;

	public GameObject blocker;

	/// <summary>
	/// Set by the PVP data callback and consumed by the next Update, which writes the stat labels.
	/// </summary>
	private bool refreshUI;
	/// <summary>
	/// Keeps the polling loop in InitMatchmaking running until the PVP data arrives or the
	/// connection is lost.
	/// </summary>
	private bool initingMatchmaking;

	private float currentTimer;
	private bool isCountDownToStartBattle;

	void Start() {
		// The spinner stays up until HandleOnGetPVPData takes it down.
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		refreshUI = false;



		battleStarting = false;
		isCountDownToStartBattle = false;
		blocker.SetActive(false);

		initingMatchmaking = true;

		pvpPlayer = new PVPPlayer();
		pvpPlayer.isBot = false;


		pvpOpponent = new PVPPlayer();
		pvpOpponent.isBot = false;

		playerStatus = PlayerStatus.NONE;
		opponentStatus = PlayerStatus.NONE;

		multiplayer = MultiplayerService.Instance;

		opponentStats = new PVPStats();

		playerStatsInfoContainer.SetActive(false);
		otherTeamInfoContainer.SetActive(false);
		searchingLableObject.SetActive(false);
		joinButton.gameObject.SetActive(false);

		//handle get data start
		StartCoroutine("InitMatchmaking");
		//handle get data end

		timerObject.SetActive(false);

		AnalyticsManager.Instance.PostEvent("enter_pvp", (Dictionary<string, string>) null);
	}

	/// <summary>
	/// add a small delay here to make the screen wait for awale to connect
	/// </summary>
	/// <returns>The matchmaking.</returns>
	private IEnumerator InitMatchmaking(){
		// Waits two frames before asking for data.
		int cnt = 0;
		while (cnt < 2) {
			yield return 0; //wait a frame
			cnt++;
		}
		// The handler is attached before the request so the reply cannot be missed; the handler
		// detaches itself.
		BaaSManager.Instance.OnGetPVPData += HandleOnGetPVPData;
		BaaSManager.Instance.GetPVPData (UserCore.Instance.mUser.UserId);
		// Polls once a second; if the app loses its connection before the data arrives, the loop
		// ends and the alert calls BackToMain on this object when closed.
		while (initingMatchmaking) {
			if (!AppController.Instance.IsConnected ()) {
				initingMatchmaking = false;
				AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"), gameObject, "BackToMain", AlertSizeType.MID);
			}
			yield return new WaitForSeconds (1f);	
		}
	}
	void HandleOnGetPVPData(Dictionary<string,object> data){
		LoadingSpinner.Instance.DisableLoadingSpinner();
		BaaSManager.Instance.OnGetPVPData -= HandleOnGetPVPData;
		initingMatchmaking = false;
		if (data != null && data.Count >= 1) {
			// Every entry is assigned in turn, so with several entries the last one enumerated is
			// kept.
			foreach (Dictionary<string,object> entry in data.Values) {
				UserCustomData.Instance.playerPVPStats = new PVPStats(entry);
			}
		} else {	//new user here
			UserCustomData.Instance.playerPVPStats = new PVPStats();
		}
		//handle update loss count for previous battle
		string needUpdateId = PlayerPrefs.GetString ("NeedUpdatePVPLossId", string.Empty);
		if (needUpdateId == UserCore.Instance.mUser.UserId) {
			PlayerPrefs.SetString ("NeedUpdatePVPLossId", string.Empty);
			UserCustomData.Instance.playerPVPStats.losses++;
			UserCustomData.Instance.playerPVPStats.winStreak = 0;

			//handle update rating for previous battle
			if (PlayerPrefs.GetInt ("NeedUpdatePVPRating", 0) > 0) {
				UserCustomData.Instance.playerPVPStats.UpdatePVPRating (0f, PlayerPrefs.GetInt("NeedUpdatePVPRating", 0));
				PlayerPrefs.SetInt ("NeedUpdatePVPRating", 0);
			}

			//save here
			UserCustomData.Instance.UpdatePVPStats();
			PlayerPrefs.Save();
		}
		// Sends the now-current rank, rating and record to Mixpanel as super properties.
		Dictionary<string, object> superProperties = new Dictionary<string, object>();

		superProperties.Add ("pvp_rank", UserCustomData.Instance.playerPVPStats.rank.ToString());
		superProperties.Add ("pvp_rating", UserCustomData.Instance.playerPVPStats.rating.ToString());
		superProperties.Add ("pvp_wins", UserCustomData.Instance.playerPVPStats.wins.ToString());
		superProperties.Add ("pvp_lost", UserCustomData.Instance.playerPVPStats.losses.ToString());
		superProperties.Add ("pvp_draws", UserCustomData.Instance.playerPVPStats.ties.ToString());
		MixpanelService.Instance.SetSuperProperties (superProperties);

		playerStatsInfoContainer.SetActive(true);
		joinButton.gameObject.SetActive(true);

		playerLabel1.text = UserCustomData.Instance.screenName;
	
		refreshUI = true;
	}

	/// <summary>
	/// Cleanup resets the screen and disconnects before the alert appears, so the player can press
	/// Join again.
	/// </summary>
	void HandleOnDisconnect() {
		Cleanup();
		AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"), AlertSizeType.MID);
	}

	void HandleOnPlayerDisconnect(PhotonPlayer obj) {
		Cleanup();

		AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_PVP_OPPONENT_LEFT_TITLE"), Language.Get("LOC_ALERT_ERROR_TRY_AGAIN_DETAIL"), AlertSizeType.MID);
	}

	void ShowConnectError() {
		Cleanup();
		AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_PVP_RESUME_DETAIL"), AlertSizeType.MID);
	}

	/// <summary>
	/// A team must hold exactly three entries, none of them "yet", or the player is offered the
	/// Collections scene. Any owned pet with health at or below 0 blocks the join. Ids with no
	/// entitlement are skipped here.
	/// </summary>
	private void Join() {
		selectedTeamIndex = aMyPetScrollPanel.selectedTeamIndex;
		List<object> teamList = UserCustomData.Instance.teamsList[selectedTeamIndex] as List<object>;
		if(teamList.Count != 3 || teamList.Contains("yet")){
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_GO_TO_COLLECTION"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_TITLE"), Language.Get("LOC_ALERT_NOT_FULL_TEAM_DETAIL"), gameObject,
				"GoToCollectionFinformCallback", AlertSizeType.MID
			);
			return;
		}
		foreach (object id in teamList) {
			Entitlement entitlement = CollectionCore.Instance.GetEntitlementById((string) id);
			if (entitlement != null) {
				AssetInfo ai = CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName);
				Pet pet = new Pet(ai, entitlement);
				if (pet.currentHealth <= 0) {
					AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_OK"),
						Language.Get("LOC_ALERT_DEAD_PET_TITLE"),
						Language.Get("LOC_ALERT_DEAD_PET_DETAIL"), AlertSizeType.MID);
					return;
				}
			}
		}
		playerStatsInfoContainer.SetActive(false);
		LoadingSpinner.Instance.EnableLoadingSpinner(string.Empty, true);
		// Connect is asynchronous; the spinner shown above stays up until JoinNow or an error
		// replaces it.
		Connect();
	}

	void GoToCollectionFinformCallback(bool confirmed){
		if (confirmed) {
			SceneTransitionController.Instance.LoadLevel("Collections", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
		}
	}

	private void Connect() {
		// HandleOnConnect removes this subscription itself, so every Connect call adds exactly
		// one.
		multiplayer.OnConnect += HandleOnConnect;
		multiplayer.Connect();
	}

	void HandleOnConnect(string error) {
		multiplayer.OnConnect -= HandleOnConnect;
		// The disconnect handlers are attached on success and on error alike; UnSubscribe removes
		// them.
		multiplayer.OnPhotonDisconnect += HandleOnDisconnect;
		multiplayer.OnPlayerDisconnect += HandleOnPlayerDisconnect;
		if (error == null) {
			JoinNow();
		} else {	
			ShowConnectError();
		}
	}

	private void JoinNow() {
		// Runs only when no status has been published yet and the service reports a connection;
		// otherwise the connect error resets the screen.
		if (playerStatus == PlayerStatus.NONE && multiplayer.IsConnected()) {
			
			joinButton.gameObject.SetActive(false);
			searchingLableObject.SetActive(true);

			// The Cancel button on this spinner calls Cleanup on this object by name.
			LoadingSpinner.Instance.EnableLoadingSpinnerWithButton(
				gameObject, "Cleanup",
				Language.Get("LOC_ALERT_CANCEL_BUTTON"),
				Language.Get("LOC_MATCHMAKING_SEARCHING"),
				true
			);

			// The config value is a string of seconds. For example, with Time.time at 100 and "30"
			// configured, the bot fallback can fire once Time.time passes 130.
			matchTimer = Time.time + int.Parse((string) ConfigDataManager.Instance.GetConfigValue("matchmaking_timeout"));

			multiplayer.OnPlayerPropertiesChanged += HandleOnPlayerPropertiesChanged;
			multiplayer.OnSelfJoin += HandleOnSelfJoin;
			multiplayer.OnOtherJoin += HandleOnOtherJoin;
			DLog.Log("Join/Create room : "+UserCustomData.Instance.playerPVPStats.rating);

			int pvpRatingVariance = int.Parse (ConfigDataManager.Instance.GetConfigValue ("pvp_rating_variance").ToString());

			string lobbyName = ConfigDataManager.Instance.GetConfigValue("pvp_lobby_name").ToString();

			// The room search is keyed on the player's rating, widened by the configured variance.
			multiplayer.Join(UserCustomData.Instance.playerPVPStats.rating, pvpRatingVariance, MAX_PLAYERS, lobbyName);
		} else
		{
			ShowConnectError();
		}
	}

	/// <summary>
	/// Routes a property change by player: the local player refreshes pvpPlayer, the first other
	/// player refreshes pvpOpponent. After each change both statuses are checked again.
	/// </summary>
	void HandleOnPlayerPropertiesChanged(PhotonPlayer arg1, Hashtable arg2) {
		if (PhotonNetwork.player == arg1) {
			UpdatePVPDataFromNetwork(pvpPlayer, PhotonNetwork.player);
			// UI is refreshed before the status is parsed, so SetPlayerTeam still sees the
			// previous opponentStatus.
			UpdateUIForPlayer(pvpPlayer, true);

			// Get the player status
			if (arg2.ContainsKey("status")) {
				// Enum.Parse throws if the value is not a PlayerStatus name.
				playerStatus = (PlayerStatus) Enum.Parse(typeof(PlayerStatus), arg2["status"].ToString());
			}

			CheckIfReadyToStart();
		} else if (PhotonNetwork.otherPlayers != null && PhotonNetwork.otherPlayers[0] == arg1) {
			UpdatePVPDataFromNetwork(pvpOpponent, PhotonNetwork.otherPlayers[0]);
			UpdateUIForPlayer(pvpOpponent, false);

			// Get the player status
			if (arg2.ContainsKey("status")) {
				opponentStatus = (PlayerStatus) Enum.Parse(typeof(PlayerStatus), arg2["status"].ToString());
			}

			CheckIfReadyToStart();
		}
	}

	/// <summary>
	/// Publishes the team as keys "pet1_asset", "pet1_health" through "pet3_...", plus stats and
	/// status JOINED, all as strings. Setting them raises the property-changed event for this
	/// player, and that handler moves playerStatus to JOINED.
	/// </summary>
	void HandleOnSelfJoin(string error) {
		if (error == null) {
			List<object> teamList = UserCustomData.Instance.teamsList[selectedTeamIndex] as List<object>;
			Hashtable pvpData = new Hashtable();

			for (int i = 0; i < teamList.Count; i++) {
				string petId = teamList[i].ToString();
				Entitlement entitlement = CollectionCore.Instance.GetEntitlementById(petId);

				if (entitlement != null) {
					AssetInfo ai = CollectionCore.Instance.GetAssetInfoByName(entitlement.AssetName);
					Pet pet = new Pet(ai, entitlement);

					pvpData["pet" + (i + 1) + "_asset"] = ai.asset.Name;
					pvpData["pet" + (i + 1) + "_health"] = pet.currentHealth.ToString();
				} else {
					Debug.Log("Missing data: "+petId);
					ShowConnectError();
				}
			}

			pvpData["fenrerenId"] = UserCore.Instance.mUser.UserId;
			pvpData["rank"] = UserCustomData.Instance.playerPVPStats.rank.ToString();
			pvpData["rating"] = UserCustomData.Instance.playerPVPStats.rating.ToString();

			pvpData["wins"] = UserCustomData.Instance.playerPVPStats.wins.ToString();
			pvpData["losses"] = UserCustomData.Instance.playerPVPStats.losses.ToString();
			pvpData["ties"] = UserCustomData.Instance.playerPVPStats.ties.ToString();

			pvpData["status"] = PlayerStatus.JOINED.ToString();

			PhotonNetwork.player.SetCustomProperties(pvpData);
			multiplayer.SetName(PhotonNetwork.player, UserCustomData.Instance.screenName);
		} else {
			ShowConnectError();
		}
	}

	void HandleOnOtherJoin(string error) {
		if (error == null) {
			Debug.Log("another player joined");
		}
	}

	/// <summary>
	/// Rebuilds the pet list from pet1 to pet3, skipping any slot that lacks either key. Network
	/// pets have no entitlement, only asset info and health. Stats are read only for the opponent,
	/// and a missing key leaves the earlier value.
	/// </summary>
	private void UpdatePVPDataFromNetwork(PVPPlayer player, PhotonPlayer networkPlayer) {
		player.pets.Clear();

		for (int i = 0; i < 3; i++) {
			int petIndex = i + 1;
			if (networkPlayer.customProperties.ContainsKey("pet"+petIndex+"_asset") && networkPlayer.customProperties.ContainsKey("pet"+petIndex+"_health")) {
				AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(networkPlayer.customProperties["pet"+petIndex+"_asset"].ToString());
				Pet pet = new Pet(assetInfo, (Entitlement) null);
				pet.currentHealth = int.Parse(networkPlayer.customProperties["pet"+petIndex+"_health"].ToString());

				player.pets.Add(pet);
			}
		}

		player.playerName = multiplayer.GetName(networkPlayer);
		if (PhotonNetwork.player != networkPlayer) {
			if (networkPlayer.customProperties.ContainsKey("rank")) {
				opponentStats.rank = int.Parse(networkPlayer.customProperties["rank"].ToString());	
			}

			if (networkPlayer.customProperties.ContainsKey("rating")) {
				opponentStats.rating = int.Parse(networkPlayer.customProperties["rating"].ToString());	
			}

			if (networkPlayer.customProperties.ContainsKey("wins")) {
				opponentStats.wins = int.Parse(networkPlayer.customProperties["wins"].ToString());	
			}

			if (networkPlayer.customProperties.ContainsKey("losses")) {
				opponentStats.losses = int.Parse(networkPlayer.customProperties["losses"].ToString());	
			}

			if (networkPlayer.customProperties.ContainsKey("ties")) {
				opponentStats.ties = int.Parse(networkPlayer.customProperties["ties"].ToString());	
			}

			// Update and show the opponent's DATA
			otherRating.text = opponentStats.rating.ToString();
			otherWins.text = opponentStats.wins.ToString();
			otherLosses.text = opponentStats.losses.ToString();
		}
	}

	/// <summary>
	/// There are two handshake stages. When both players are JOINED, the join handlers are dropped
	/// and LoadBundles runs. When both are LOADED, property listening stops and the countdown
	/// starts. LoadBundles sets playerStatus to LOADING locally, so the JOINED branch cannot fire
	/// twice for this side.
	/// </summary>
	private void CheckIfReadyToStart() {
		if (PhotonNetwork.otherPlayers.Length > 0) {
			if (playerStatus == PlayerStatus.LOADED && opponentStatus == PlayerStatus.LOADED) {
				multiplayer.OnPlayerPropertiesChanged -= HandleOnPlayerPropertiesChanged;
				LoadingSpinner.Instance.DisableLoadingSpinner();
				timerObject.SetActive(true);//add timercount down to start battle
				//count down to start battle now
				isCountDownToStartBattle = true;

				blocker.SetActive(true);

				currentTimer = startTimer;
			} else if (playerStatus == PlayerStatus.JOINED && opponentStatus == PlayerStatus.JOINED) {
				multiplayer.OnSelfJoin -= HandleOnSelfJoin;
				multiplayer.OnOtherJoin -= HandleOnOtherJoin;

				LoadBundles();
			}
		}
	}

	/// <summary>
	/// Disconnects first so no room events arrive during a bot match. If no bot comes back, nothing
	/// further happens here.
	/// </summary>
	private void StartBotBattle() {
		Disconnect();

		pvpBot = BotDataManager.Instance.GetRandomBotByRating(UserCustomData.Instance.playerPVPStats.rating);

		if (pvpBot != null) {
			pvpOpponent.pets.Clear();
			pvpBot.RandomizePets();

			for (int i = 0; i < 3; i++) {
				AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName(pvpBot.pets[i].asset);
				Pet pet = new Pet(assetInfo, (Entitlement) null);
				pvpOpponent.pets.Add(pet);
			}

			// Update opponent's stats
			UnityEngine.Random.seed = (int) DateTime.Now.Ticks;
			opponentStats.rank = UserCustomData.Instance.playerPVPStats.rank;
			// Unity's integer Random.Range excludes its upper bound, so the offset runs from -10
			// to 9.
			opponentStats.rating = UserCustomData.Instance.playerPVPStats.rating + UnityEngine.Random.Range(-10, 10);
			// The lower bound is wins minus 5, floored at 0. For example, wins 3 gives Range(0,
			// 8), so 0 to 7; wins 12 gives 7 to 16.
			opponentStats.wins = UnityEngine.Random.Range(UserCustomData.Instance.playerPVPStats.wins >= 5 ? UserCustomData.Instance.playerPVPStats.wins - 5 : 0, UserCustomData.Instance.playerPVPStats.wins + 5);
			opponentStats.losses = UnityEngine.Random.Range(UserCustomData.Instance.playerPVPStats.losses >= 5 ? UserCustomData.Instance.playerPVPStats.losses - 5 : 0, UserCustomData.Instance.playerPVPStats.losses + 5);
			opponentStats.ties = UnityEngine.Random.Range(UserCustomData.Instance.playerPVPStats.ties >= 5 ? UserCustomData.Instance.playerPVPStats.ties - 5 : 0, UserCustomData.Instance.playerPVPStats.ties + 5);

			// Update and show the opponent's DATA
			otherRating.text = opponentStats.rating.ToString();
			otherWins.text = opponentStats.wins.ToString();
			otherLosses.text = opponentStats.losses.ToString();

			pvpOpponent.isBot = true;
			pvpOpponent.playerName = pvpBot.name;

			UpdateUIForPlayer(pvpOpponent, false);

			LoadBundles();
		}
	}

	private void LoadBundles() {

		if (!battleStarting) {
			playerStatus = PlayerStatus.LOADING;

			battleStarting = true;

			searchingLableObject.SetActive(false);
			otherTeamInfoContainer.SetActive(true);

			LoadingSpinner.Instance.EnableLoadingSpinner(Language.Get("LOC_MATCHMAKING_DATA"), true); //can't touch the phone when loading

			//Randomly select the level
			int seed = opponentStats.rank + UserCustomData.Instance.playerPVPStats.rank + opponentStats.wins + UserCustomData.Instance.playerPVPStats.wins + opponentStats.losses + UserCustomData.Instance.playerPVPStats.losses + opponentStats.ties + UserCustomData.Instance.playerPVPStats.ties;
			UnityEngine.Random.seed = seed;
			List<object> levels = ConfigDataManager.Instance.GetConfigValue("pvp_levels") as List<object>;
			int random = UnityEngine.Random.Range(0, levels.Count);
			// Each "pvp_levels" entry is split on '-' into episode and level; for example, "3-7"
			// gives episode 3, level 7.
			string[] levelPair = levels[random].ToString().Split('-');
			int episode = int.Parse(levelPair[0]);
			int level = int.Parse(levelPair[1]);

			// pvpBot is null in a human match, which marks the level as a networked PVP battle.
			LevelInfoContainerScript.Instance.SetLevelInfo(episode, level, true, pvpBot, opponentStats.rating);

			LevelInfoContainerScript.Instance.FeedingPreparation(pvpOpponent.pets, null, null, selectedTeamIndex);

			LevelInfoContainerScript.Instance.LoadBattleBundles(true, true, true, (success) => {
				// Guards against the callback arriving after this object has been destroyed.
				if (gameObject != null) {
					if (!success) {
						ShowConnectError();
					} else if (playerStatus == PlayerStatus.LOADING || pvpOpponent.isBot) {
						// A bot opponent starts the countdown at once. A human match publishes
						// LOADED and waits for CheckIfReadyToStart to see both sides LOADED.
						if (pvpOpponent.isBot) {
							LoadingSpinner.Instance.DisableLoadingSpinner();
							timerObject.SetActive(true);//add timercount down to start battle
							//count down to start battle now
							isCountDownToStartBattle = true;

							blocker.SetActive(true);

							currentTimer = startTimer;
						} else {
							LoadingSpinner.Instance.EnableLoadingSpinner(Language.Get("LOC_MATCHMAKING_WAITING"), true); //can't touch the phone
							Hashtable data = new Hashtable();
							data["status"] = PlayerStatus.LOADED.ToString();
							PhotonNetwork.player.SetCustomProperties(data);
						}
					}
				}
			});
		}
	}

	private void StartBattleScene() {
		Dictionary<string, string> eventData = new Dictionary<string, string>();
		eventData["player_rank"] = UserCustomData.Instance.playerPVPStats.rank.ToString();
		eventData["player_rating"] = UserCustomData.Instance.playerPVPStats.rating.ToString();
		eventData["opponent"] = pvpOpponent.playerName;
		eventData["bot"] = pvpOpponent.isBot.ToString();
		AnalyticsManager.Instance.PostEvent("pvp_match", eventData);

		// For a human match, pausing the Photon message queue and hiding the room keeps incoming
		// messages and new players out while the battle scene loads.
		if (LevelInfoContainerScript.Instance.isPVP && LevelInfoContainerScript.Instance.pvpBot == null) {
			PhotonNetwork.isMessageQueueRunning = false;
			PhotonNetwork.room.visible = false;
		}

		SceneTransitionController.Instance.LoadLevel("BaseBattleSceneSling", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
	}

	private void UpdateUIForPlayer(PVPPlayer player, bool isSelf) {
		DLog.Log("UPDATE UI FOR PLAYER: "+isSelf, DLogColor.CYAN);

		if (isSelf) {
			playerLabel1.text = player.playerName;
			SetPlayerTeam (player.pets, true);
		} else {
			playerLabel2.text = player.playerName;
			SetPlayerTeam (player.pets, false);
		}
	}

	/// <summary>
	/// Opponent pet cards are filled only while opponentStatus is still NONE. Because the status is
	/// parsed after this call, the first opponent update gets through and later ones are ignored.
	/// The local team is never drawn here.
	/// </summary>
	private void SetPlayerTeam(List<Pet> pets, bool isSelf) {
		if (!isSelf && opponentStatus != PlayerStatus.NONE) {
			return;
		}
		if (!isSelf && pets.Count == 3) {
			for (int i = 0; i < 3; i++) {
				// Network and bot pets carry no entitlement, so they take the asset-info branch.
				if (pets[i].GetEntitlement() != null) {
					otherPetInfo[i].SetPetInfo(pets[i].GetEntitlement(), true, (Dictionary<string, UIAtlas>) null);
				} else {
					otherPetInfo[i].SetPetInfo(pets[i].GetAssetInfo(), true, true, (Dictionary<string, UIAtlas>) null);
				}
			}

		}

		DLog.Log("LOAD TEAM FOR PLAYER: "+isSelf+" "+pets.Count, DLogColor.CYAN);
	}

	//UI signal
	public void BackToMain() {
		Cleanup();
		SceneTransitionController.Instance.LoadLevel("MainScene", 0.5f, 0.5f, SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
	}

	private void UnSubscribe() {
		multiplayer.OnPlayerPropertiesChanged -= HandleOnPlayerPropertiesChanged;
		multiplayer.OnSelfJoin -= HandleOnSelfJoin;
		multiplayer.OnOtherJoin -= HandleOnOtherJoin;
		multiplayer.OnConnect -= HandleOnConnect;
		multiplayer.OnPhotonDisconnect -= HandleOnDisconnect;
		multiplayer.OnPlayerDisconnect -= HandleOnPlayerDisconnect;
	}

	//UI signal, this is when user pushes Cancel button
	void Cleanup()
    {
        LoadingSpinner.Instance.DisableLoadingSpinner();

		playerStatus = PlayerStatus.NONE;
		opponentStatus = PlayerStatus.NONE;

		playerStatsInfoContainer.SetActive(true);
		otherTeamInfoContainer.SetActive(false);
		searchingLableObject.SetActive(false);
		joinButton.gameObject.SetActive(true);

		//==bot battle=
		isCountDownToStartBattle = false;
		blocker.SetActive(false);

		battleStarting = false;

		pvpOpponent.isBot = false;
		Disconnect();
	}

	private void Disconnect() {
		UnSubscribe();
		multiplayer.Disconnect();
	}

	void Update() {
		if (refreshUI) {
			refreshUI = false;
			playerRating.text = UserCustomData.Instance.playerPVPStats.rating.ToString();
			playerWins.text = UserCustomData.Instance.playerPVPStats.wins.ToString();
			playerLosses.text = UserCustomData.Instance.playerPVPStats.losses.ToString();
		}
		// Fires only while this side is JOINED and no opponent status has come in past the
		// deadline. Resetting playerStatus to NONE first makes it fire once.
		if (playerStatus == PlayerStatus.JOINED && opponentStatus == PlayerStatus.NONE && matchTimer < Time.time) {
			playerStatus = PlayerStatus.NONE;
			multiplayer.LeaveRoom();
			StartBotBattle();
		}

		if (isCountDownToStartBattle) {
			currentTimer -= Time.deltaTime;
			if (currentTimer > 0f) {
				// ToString("0") rounds, so 4.6 seconds left shows "5".
				timeCounter.text = currentTimer.ToString("0");
			} else {
				isCountDownToStartBattle = false;
				timeCounter.text = "0";
				StartBattleScene();

			}
		}
	}

	void OnDestroy() {
		// Unsubscribing keeps MultiplayerService from calling handlers on a destroyed object.
		UnSubscribe();

		otherTeamInfoContainer = null;

		playerLabel1 = null;
		playerLabel2 = null;

		playerRating = null;
		playerWins = null;
		playerLosses = null;

		otherTeamInfoContainer = null;
		searchingLableObject = null;

		otherRating = null;
		otherWins = null;
		otherLosses = null;

		joinButton = null;
		otherPetInfo = null;

		// Releases assets that are no longer referenced now that the scene's references are gone.
		Resources.UnloadUnusedAssets();
	}
}
