/*
 * Runs the on-screen fight between the front player pet and the front enemy pet, then decides the
 * round and battle outcome and opens the results screen. Pet objects are built when
 * SlingGameManager raises OnPetsCreated, which must happen before OnPetSelected, because that
 * method writes into the arrays CreatePetObjects allocates; OnPetSelected then rotates and sorts
 * the rosters, starts the shield and effect bundle loads and resets the bars. Attacks enter as
 * BattleEvents through AddBattleEvent, and RunBattleLogic plays them one at a time with
 * PlayAttackSequence. A round end passes through SendRoundDone and OnRoundDone, which wait on the
 * playingBattleEvent and waitingForRoundDone flags until the queue drains; ShowRoundDone and
 * CheckBattleResults then follow on timed Invokes, either starting a new round or ending the
 * battle with rewards and PVP stats. A failed pet or effect load sets failDownload, which
 * FixedUpdate turns into an error alert.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LORVINOR.Services;

/// <summary>
/// Outcome handed to ShowAward and on to GameResultsController.AwardPrizes. CheckBattleResults only
/// chooses WIN, LOSE or DRAW, and AutoWinPVP passes WIN; ShowAward treats WIN and FINAL_WIN as a
/// win when sharing out the doober credit and every other value as a loss.
/// </summary>
public enum BATTLE_RESULT
{
	WIN,
	LOSE,
	DRAW,
	FINAL_WIN,
	FINAL_LOSE,
	FINAL_DRAW,
}

public class PVEBattleResultManager : MonoBehaviour
{
	
	/// <summary>
	/// Root of the battle HUD. It needs a 2D collider, whose bounds ResizeUI uses to fit it to the
	/// screen, and an Animation component for PlayUIAniamtion.
	/// </summary>
	public GameObject uiContainer;
	public PetInfoContainerScript[] playerIcons;
    public PetInfoContainerScript[] enemyIcons;
    /// <summary>
    /// Each blocker is shown over the icon of a dead pet by UpdatePetIcons, index for index with
    /// the sorted roster arrays.
    /// </summary>
    public GameObject[] playerIconBlockers;
    public GameObject[] enemyIconBlockers;
	public UILabel playerName;
    public UILabel playerKO;
	public UILabel enemyName;
    public UILabel enemyKO;
	public MeterBar playerHealthBar;
    public MeterBar enemyHealthBar;
    public MeterBar playerDefBar;
    public MeterBar enemyDefBar;
	
	/// <summary>
	/// Spawned once for each hit that lands, at the attack effect plus a side offset; its colour is
	/// picked from the three colours below according to the affinity result.
	/// </summary>
	public GameObject damageFloater;
	public Color floaterCrit;
	public Color floaterWeak;
	public Color floaterNormal;	
	/// <summary>
	/// Multiplied together with uiScale onto each pet object's own scale in CreatePetObjects, so
	/// pets grow and shrink with the HUD.
	/// </summary>
	public float petScale = 2.0f;
	
	public GameObject resultsPrefab;
	public GameObject resultsPrefab_PVP;
	
	public GameObject gameoverPrefab;

	private BattleAnimObject battleAnimation;
	
	/// <summary>
	/// Reward totals passed to the results screen by ShowAward. That method adds the doober credit
	/// to either the standard or the lost amount, depending on the result, and zeroes the other.
	/// </summary>
	[HideInInspector]
	public int rewardStandardCurrency = 0;
	[HideInInspector]
	public int rewardPremiumCurrency = 0;
	[HideInInspector]
	public int rewardHeart = 0;
	[HideInInspector]
	public int rewardStandardLostCurrency = 0;
	/// <summary>
	/// Set once OnRoundDone runs its end phase. It stops both the battle and AI coroutines, and
	/// OnPetSelected clears it for the next selection.
	/// </summary>
	[HideInInspector]
	public bool roundDone = false;
	
	/// <summary>
	/// Rosters for the current round, allocated by CreatePetObjects and filled by OnPetSelected.
	/// Every fight step uses index 0 as the active pet, and SortPets keeps the object arrays in the
	/// same order as the pet arrays.
	/// </summary>
	private BattlePet[] playerBattlePets;
	private BattlePet[] enemyBattlePets;
	private GameObject[] playerBattlePetObjs;
	private GameObject[] enemyBattlePetObjs;
	
	/// <summary>
	/// Pending attacks. AddBattleEvent fills the queue and RunBattleLogic drains it one event at a
	/// time; OnRoundDone holds back the end of the round until the queue is empty.
	/// </summary>
	Queue<BattleEvent> battleEvents;
	
	/// <summary>
	/// Filled inside the asynchronous bundle callbacks of CreateBattleEffects, so they stay null
	/// until their bundle has loaded. Each new selection destroys and reloads them.
	/// </summary>
	ShieldInfoScript playerShield;
	ShieldInfoScript enemyShield;
	GameObject playerEffect;
	GameObject enemyEffect;
	GameObject playerAttackingEffect;
	GameObject enemyAttackingEffect;
	
	/// <summary>
	/// Created only for non-PVP fights and for PVP against a bot, under the same test that
	/// StartBattleRound uses before it starts AILogic.
	/// </summary>
	private AIBot aiBot = null;

	/// <summary>
	/// Rating held just before the last PVP result was applied, passed to AwardPrizes alongside the
	/// updated stats.
	/// </summary>
	private int previousPVPRating = 0;

	//Scaling and layout
	private float uiScale;
	
	/// <summary>
	/// These two flags tie the attack player to the round end. playingBattleEvent is true while
	/// PlayAttackSequence runs. waitingForRoundDone marks a round end that arrived during the
	/// sequence, which the sequence replays by calling OnRoundDone when it finishes.
	/// </summary>
	bool playingBattleEvent = false;
	bool waitingForRoundDone = false;
	
	/// <summary>
	/// Set by a failed pet or effect load, including loads that fail inside bundle callbacks.
	/// FixedUpdate reads and clears it.
	/// </summary>
	private bool failDownload = false;
	
	/// <summary>
	/// ResizeUI has to run here, before the pets are created, because CreatePetObjects multiplies
	/// each pet's scale by the uiScale that ResizeUI computes.
	/// </summary>
	void Awake()
	{		
		battleEvents = new Queue<BattleEvent>();
		
		if (!LevelInfoContainerScript.Instance.isPVP || LevelInfoContainerScript.Instance.pvpBot != null)
		{
			aiBot = new AIBot();
		}
		playingBattleEvent = false;
		waitingForRoundDone = false;
		previousPVPRating = 0;

		ResizeUI();
		
		battleAnimation = gameObject.GetComponent<BattleAnimObject>();
		// CreatePetObjects removes itself from this event on its first call, so the pet objects
		// are built only once for this manager.
		SlingGameManager.instance.OnPetsCreated += CreatePetObjects;
	}
	
	private void ResizeUI()
	{
		// Turning the two screen corners into world points gives the visible world rectangle that
		// the HUD is fitted into.
		Vector3 min = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
		Vector3 max = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
		float width = max.x - min.x;
		float height = max.y - min.y;
		// Fits the container inside the visible area and keeps its aspect. With a visible area of
		// 10 by 6 world units and a 5 by 2 collider, the ratios are 2 and 3; the smaller one, 2,
		// is used, so the width fills the screen.
		uiScale = Mathf.Min(width / uiContainer.collider2D.bounds.size.x, height / uiContainer.collider2D.bounds.size.y);
		uiContainer.transform.localScale = uiContainer.transform.localScale * uiScale;
		
		//place ui at bottom of screen
		Vector3 pos = uiContainer.transform.position;
		// Sets the container's centre half its collider height above the bottom edge of the
		// screen.
		pos.y = min.y + uiContainer.collider2D.bounds.size.y / 2f;

		uiContainer.transform.position = pos;
	}
	
	/// <summary>
	/// Plays the named clip on the container's Animation component; OnPetSelected uses it for the
	/// HUD pop-in.
	/// </summary>
	public void PlayUIAniamtion(string clip)
	{
		Animation animation = uiContainer.GetComponent<Animation>();
		animation.Play(clip);
	}
	
	/// <summary>
	/// Rotates each incoming roster so that the chosen pet comes first. For a roster of 3 with
	/// currentPetIndex 1, the order becomes 1, 2, 0. SortPets then moves dead pets behind live
	/// ones, so if the chosen pet is dead, a different pet ends up at index 0. The bars, names and
	/// visible objects are all set up from index 0.
	/// </summary>
	public void OnPetSelected(BattlePet[] playerBattlePets, BattlePet[] enemyBattlePets, int currentPetIndex, int currentEnemyPetIndex)
	{
		for (int i = 0; i < playerBattlePets.Length; i++)
		{
			this.playerBattlePets[i] = playerBattlePets[(i + currentPetIndex) % playerBattlePets.Length];
		}
		for (int i = 0; i < enemyBattlePets.Length; i++)
		{
			this.enemyBattlePets[i] = enemyBattlePets[(i + currentEnemyPetIndex) % enemyBattlePets.Length];
		}
		
		// Reopens the round so that the coroutines StartBattleRound launches keep looping.
		roundDone = false;

		CreateBattleEffects();
		SortPets();
		
		playerHealthBar.SetUp(this.playerBattlePets[0].MaxHealth, this.playerBattlePets[0].CurrentHealth, MeterTextStyle.valueOverMax);
		enemyHealthBar.SetUp(this.enemyBattlePets[0].MaxHealth, this.enemyBattlePets[0].CurrentHealth, MeterTextStyle.valueOverMax);
		// The defence bar's maximum is half the max health, using integer division: 101 health
		// gives 50. The bar starts empty at each selection.
		playerDefBar.SetUp(this.playerBattlePets[0].MaxHealth / 2, 0, MeterTextStyle.valueOverMax);
		enemyDefBar.SetUp(this.enemyBattlePets[0].MaxHealth / 2, 0, MeterTextStyle.valueOverMax);
		playerName.text = this.playerBattlePets[0].PetInfo.displayTitle;
		enemyName.text = this.enemyBattlePets[0].PetInfo.displayTitle;
		// Only the two front pets are shown; EndBattleRound hides every pet object again.
		playerBattlePetObjs[0].SetActive(true);
		enemyBattlePetObjs[0].SetActive(true);
		
		//update pet icons
        UpdatePetIcons();
		
		PlayUIAniamtion("battlestartui_popin_animation");
	}
	
	/// <summary>
	/// Starts the AI coroutine only where Awake created an AIBot. The event player runs in every
	/// mode until roundDone is set.
	/// </summary>
	public void StartBattleRound()
	{
		if (!LevelInfoContainerScript.Instance.isPVP || LevelInfoContainerScript.Instance.pvpBot != null)
		{
			SetUpAIBot();
			StartCoroutine(AILogic());
		}
		StartCoroutine(RunBattleLogic());
	}
	
	/// <summary>
	/// Bot values take precedence over the level pool. Each range scales the front enemy's current
	/// attack or half its max health and is truncated to int. With CurrentAttack 40 and attackMin
	/// 0.5, the minimum attack is 20; with MaxHealth 200 and defMin 0.4, the minimum defence is 40.
	/// </summary>
	private void SetUpAIBot()
	{
		if (LevelInfoContainerScript.Instance.pvpBot != null)
		{
            Bot.BotPet botPet = LevelInfoContainerScript.Instance.pvpBot.pets[0];

			aiBot.SetUpAIBot(
				(int)(enemyBattlePets[0].CurrentAttack * botPet.attackMin),
                (int)(enemyBattlePets[0].CurrentAttack * botPet.attackMax),
				(int)(enemyBattlePets[0].MaxHealth / 2f * botPet.defMin),
                (int)(enemyBattlePets[0].MaxHealth / 2f * botPet.defMax),
				enemyBattlePets[0].NumSling, botPet.speed, botPet.speedVariance);
			aiBot.ScheduleNextAttack();
		}
		else if (LevelInfoContainerScript.Instance.pool != null)
		{
			SpawnPool pool = LevelInfoContainerScript.Instance.pool;

			aiBot.SetUpAIBot(
				(int)(enemyBattlePets[0].CurrentAttack * pool.minAttackMultiplier),
                (int)(enemyBattlePets[0].CurrentAttack * pool.maxAttackMultiplier),
				(int)(enemyBattlePets[0].MaxHealth / 2f * pool.minDef),
                (int)(enemyBattlePets[0].MaxHealth / 2f * pool.maxDef),
				enemyBattlePets[0].NumSling, pool.attackSpeed, pool.attackSpeedVariance);
			// During the tutorial no first attack is scheduled here.
			if (!SlingGameManager.instance.isTutorialOn)
			{
				aiBot.ScheduleNextAttack();
			}
		}
	}
	
	/// <summary>
	/// Polls once per frame while the round is open and the bot still has an attack scheduled. Each
	/// due attack is queued as an event and the next one is scheduled. A due sling launches the
	/// ghost pet with a random sideways push between -1 and 1 and an upward push of four times the
	/// front enemy's launch speed, then clears the sling flag. However the loop ends, the bot is
	/// reset afterwards; if nothing is scheduled at the start, the reset comes at once.
	/// </summary>
	private IEnumerator AILogic()
	{
		while (!roundDone && aiBot != null && aiBot.HasAttackScheduled())
		{
			if (aiBot.GetNextAttack() <= Time.time)
			{
				// PlayAttackSequence treats any id other than the local user's as the enemy side,
				// so these events hit the player's pet.
				AddBattleEvent("AI", aiBot.GetAttackPower(), aiBot.GetDefPower());
				aiBot.ScheduleNextAttack();
			}
			if (aiBot.hasSlingScheduled)
			{
				if (aiBot.GetNextSling() <= Time.time)
				{
					SlingGameManager.instance.ghostPet.LaunchGhostPet(new Vector2(Random.Range(-1.0f, 1.0f), 4 * enemyBattlePets[0].LaunchSpeed), enemyBattlePets[0].Heavyness);
					aiBot.hasSlingScheduled = false;
				}
			}
			yield return 0;
		}
		
		aiBot.Reset();
	}
	
	/// <summary>
	/// Plays queued events strictly one after another by yielding on each sequence, and waits a
	/// frame when the queue is empty. roundDone is only checked between events.
	/// </summary>
	private IEnumerator RunBattleLogic()
	{
		while (!roundDone)
		{
			if (battleEvents.Count > 0)
			{
				BattleEvent battleEvent = battleEvents.Dequeue();
				yield return StartCoroutine(PlayAttackSequence(battleEvent));
			}
			else
			{
				yield return 0;
			}
		}
	}
	
	/// <summary>
	/// Queues one attack; playerId later decides which side attacks. The attack and defence values
	/// are added onto the attacker's current values rather than replacing them.
	/// </summary>
	public void AddBattleEvent(string playerId, int attack, int def)
	{
		BattleEvent battleEvent = new BattleEvent();
		battleEvent.playerId = playerId;
		battleEvent.attackPower = attack;
		battleEvent.defPower = def;
		
		battleEvents.Enqueue(battleEvent);
	}
	
	/// <summary>
	/// Plays one attack for either side. The event's attack and defence are added to the attacker
	/// and its defence bar fills. If any attack has built up, the pet animates, the effect appears
	/// and the target is hit through OnHit. Timings come from the attacker's PetObjectInfo and
	/// EffectAnimInfo where those exist, and otherwise default to 0.7 and 0.3 seconds. At the end,
	/// either a pending round end is replayed or, if the target died, the feeding round is ended.
	/// </summary>
	IEnumerator PlayAttackSequence(BattleEvent battleEvent)
	{
		//default animation time
		float attackToEffectTime = 0.7f;
		float effectToHitTime = 0.3f;
		
		playingBattleEvent = true;
		
		BattlePet attacker;
		BattlePet target;
		Animator attackerAni;
		Animator targetAni;
		ShieldInfoScript targetShield;
		GameObject attackEffect;
		GameObject attackingEffect;
		MeterBar attackerDefBar;
		MeterBar targetDefBar;
		MeterBar targetHealthBar;
		string healthUpdateFunc;
		Vector3 floaterDir;
		
		// An id matching the local user means the player attacks; every other id, the AI's
		// included, means the enemy attacks.
		if (battleEvent.playerId == UserCore.Instance.mUser.UserId)
		{
			attacker = playerBattlePets[0];
			target = enemyBattlePets[0];
			attackerAni = playerBattlePetObjs[0].GetComponent<Animator>();
			targetAni = enemyBattlePetObjs[0].GetComponent<Animator>();
			targetShield = enemyShield;
			attackEffect = playerEffect;
			attackingEffect = playerAttackingEffect;
			attackerDefBar = playerDefBar;
			targetDefBar = enemyDefBar;
			targetHealthBar = enemyHealthBar;
			healthUpdateFunc = "UpdateEnemyHealthBar";
			floaterDir = new Vector3(0.3f, 1.5f, 0);
			
			//animation times
			PetObjectInfo pAInfo = playerBattlePetObjs[0].GetComponent<PetObjectInfo>();
			EffectAnimInfo eAInfo = playerBattlePetObjs[0].GetComponent<EffectAnimInfo>();
			
			if(pAInfo != null)
				attackToEffectTime = pAInfo.attackToEffectTime;
			if(eAInfo != null)
				effectToHitTime = eAInfo.effectToHitTime;
			
			// A pet that is already dead can still have a queued event. That event is labelled as
			// the pet's last strike and still plays.
			if (attacker.IsDead())
			{
				SlideInText(playerKO, Language.Get("LOC_LAST_STRIKE"), floaterCrit, new Vector3(-10, 0, 0));
			}
		}
		else
		{
			attacker = enemyBattlePets[0];
			target = playerBattlePets[0];
			attackerAni = enemyBattlePetObjs[0].GetComponent<Animator>();
			targetAni = playerBattlePetObjs[0].GetComponent<Animator>();
			targetShield = playerShield;
			attackEffect = enemyEffect;
			attackingEffect = enemyAttackingEffect;
			attackerDefBar = enemyDefBar;
			targetDefBar = playerDefBar;
			targetHealthBar = playerHealthBar;
			healthUpdateFunc = "UpdatePlayerHealthBar";
			floaterDir = new Vector3(-0.3f, 1.5f, 0);
			
			//animation times
			PetObjectInfo pAInfo = enemyBattlePetObjs[0].GetComponent<PetObjectInfo>();
			EffectAnimInfo eAInfo = enemyBattlePetObjs[0].GetComponent<EffectAnimInfo>();
			
			if(pAInfo != null)
				attackToEffectTime = pAInfo.attackToEffectTime;
			if(eAInfo != null)
				effectToHitTime = eAInfo.effectToHitTime;

			if (attacker.IsDead())
			{
				SlideInText(enemyKO, Language.Get("LOC_LAST_STRIKE"), floaterCrit, new Vector3(10, 0, 0));	
			}
		}
		
		attacker.CurrentAttack += battleEvent.attackPower;
		
		//Apply Sudden Death Bonus
        if (SlingGameManager.instance.currentRound > SlingGameManager.instance.roundLimit)
        {
			// Once the round count passes the limit, the whole accumulated attack is multiplied,
			// not only this event's share: 40 with a bonus of 0.5 becomes 60, truncated to int.
			attacker.CurrentAttack = (int)(attacker.CurrentAttack * (1 + SlingGameManager.instance.CurrentSuddenDeathBonus));
        }
		
		attacker.CurrentDef += battleEvent.defPower;
		// The target's shield stays hidden while the attacker's defence bar fills over half a
		// second.
		targetShield.gameObject.SetActive(false);
		attackerDefBar.UpdateValue(attacker.CurrentDef, 0.5f);
		yield return new WaitForSeconds(0.5f);
		
		// An event with no accumulated attack only updates the defence bar. It still has to clear
		// playingBattleEvent and replay a round end that arrived meanwhile, or the round would
		// wait forever.
		if (attacker.CurrentAttack == 0)
		{
			playingBattleEvent = false; //reset
			if (waitingForRoundDone)
			{
				OnRoundDone();
			}
			yield break;
		}
		
		// From here the attack is shown in three timed steps: the attacker animates, the effect
		// appears, and then the hit lands.
		attackerAni.SetTrigger("creature_attack");
		if (attackingEffect != null)
		{
			attackingEffect.SetActive(true);
		}
		yield return new WaitForSeconds(attackToEffectTime);
		
		attackEffect.SetActive(true);
		
		yield return new WaitForSeconds(effectToHitTime);
		
		//Update tutorial state
		if (SlingGameManager.instance.isTutorialOn)
		{
			// A hit moves the tutorial from ATTACKING to OW, or from DEFENDING to SHIELD_OW; other
			// tutorial states are left as they are.
			if (FeedingTutorialManager.instance.State == (FIELD_TUTORIAL_STATE.ATTACKING))
			{
				FeedingTutorialManager.instance.State = (FIELD_TUTORIAL_STATE.OW);
			}
			else if (FeedingTutorialManager.instance.State == (FIELD_TUTORIAL_STATE.DEFENDING))
			{
				FeedingTutorialManager.instance.State = (FIELD_TUTORIAL_STATE.SHIELD_OW);
			}
		}

		// Defence before the hit, kept so the code below can tell a shield broken by this hit from
		// one that was already gone.
		int prevTargetDef = target.CurrentDef;
		
		target.OnHit(attacker, attacker.CurrentAttack);
		
		// The number shown on the floater and used for timing comes from GetPetAttack with the
		// target's affinity. It is computed separately from the OnHit call above.
		int damageDone = attacker.GetPetAttack(target.PetInfo.affinity, attacker.CurrentAttack); 
		// The hit time scales with the share of max health taken and is clamped to between 0.5 and
		// 1.5 seconds. 30 damage against 100 max health gives 0.3, which is raised to 0.5; 120
		// damage gives 1.2.
		float hitWaitTime = Mathf.Clamp(damageDone / (float)target.MaxHealth, 0.5f, 1.5f);
		
		AffinityResult result = AffinityUtils.Compare(attacker.PetInfo.affinity, target.PetInfo.affinity);
		//display floater damage
		GameObject floaterObj = (GameObject)Instantiate(damageFloater, attackEffect.transform.position + floaterDir, Quaternion.identity);
		Floater floater = floaterObj.GetComponent<Floater>();
		floater.direction = floaterDir;
		// Weak and strong affinity each get a note and their own colour; here the percentages are
		// only display text.
		if (result == AffinityResult.WeakAgainst)
		{
			floater.SetValue(damageDone.ToString(), "(-25%)", floaterWeak);
			
		}
		else if (result == AffinityResult.StrongAgainst)
		{
			floater.SetValue(damageDone.ToString(), "(+50%)", floaterCrit);
			
		}
		else
		{
			floater.SetValue(damageDone.ToString(), string.Empty, floaterNormal);
		}
		
		// The camera shakes only when the enemy side attacks.
		if (battleEvent.playerId != UserCore.Instance.mUser.UserId)
		{
			SlingGameManager.instance.mainCamera.GetComponent<CameraShake>().Shake();
		}
		
		// Three outcomes follow: the shield breaks on this hit, the shield was already gone, or
		// the shield blocks the whole hit.
		if (target.CurrentDef <= 0)
		{
			if (prevTargetDef > 0) //Broke shield
			{
				targetShield.gameObject.SetActive(true);
				targetShield.shieldEffect.SetActive(true);
				targetAni.SetTrigger("creature_shield");
                // Splits the hit time between draining the shield and dropping the health bar, in
                // proportion to the damage the shield absorbed, clamped to between 0.1 and 0.5
                // seconds. 20 defence, 80 damage and a 0.8 second hit give 0.2 seconds for the
                // shield and 0.6 for the health bar.
                float shieldTime = Mathf.Clamp(prevTargetDef/(float)damageDone * hitWaitTime, 0.1f, 0.5f);
                targetDefBar.UpdateValue(target.CurrentDef, shieldTime);
				yield return new WaitForSeconds(shieldTime);
				
				targetShield.breakEffect.SetActive(true);
				targetShield.shieldEffect.SetActive(false);
				targetAni.SetTrigger("creature_gethit");
                targetHealthBar.UpdateValue(target.CurrentHealth, hitWaitTime - shieldTime);
				// wait for animation to finish
                yield return new WaitForSeconds(hitWaitTime - shieldTime);
			}
			else //already broke shield, 
			{
				targetAni.SetTrigger("creature_gethit");
				targetShield.shieldEffect.SetActive(false);
                targetHealthBar.UpdateValue(target.CurrentHealth, hitWaitTime);
				// wait for animation to finish
				yield return new WaitForSeconds(hitWaitTime);
			}
		}
		else //Blocked all attack
		{
            // Defence is still above zero, so only the defence bar moves and the health bar is
            // left untouched.
            targetDefBar.UpdateValue(target.CurrentDef, hitWaitTime);
			targetShield.gameObject.SetActive(true);
			targetShield.shieldEffect.SetActive(true);
			targetAni.SetTrigger("creature_shield");
			yield return new WaitForSeconds(hitWaitTime);
		}
		
		// Hides every effect shown during the sequence, so the next event starts from a clean
		// scene.
		attackEffect.SetActive(false);
		targetShield.gameObject.SetActive(false);
		targetShield.breakEffect.SetActive(false);
		if (attackingEffect != null)
		{
			attackingEffect.SetActive(false);
		}
		// ResetBattleAttack runs before playingBattleEvent is cleared, so a replayed round end
		// sees the attacker after its reset.
		attacker.ResetBattleAttack();
		
		playingBattleEvent = false;
		
		// A round end that arrived during the sequence takes priority over ending the feeding
		// round on a kill.
		if (waitingForRoundDone)
		{
			OnRoundDone();
		}
		else if (target.IsDead())
		{
			SlingGameManager.instance.EndFeedingRound();
		}
	}
	
	/// <summary>
	/// Ignored while a round end is pending but not yet finished. In the tutorial this only moves
	/// the tutorial to DONE. Online PVP without a bot reports to pvpController instead of ending
	/// the round locally. Every other mode ends the round here.
	/// </summary>
	public void SendRoundDone()
	{
		if (!waitingForRoundDone || roundDone)
		{
			if (SlingGameManager.instance.isTutorialOn )
			{
				FeedingTutorialManager.instance.State = (FIELD_TUTORIAL_STATE.DONE);
			}
            else if (LevelInfoContainerScript.Instance.isPVP && LevelInfoContainerScript.Instance.pvpBot == null)
			{
				SlingGameManager.instance.pvpController.SendRoundDone();
			}
			else
			{
				OnRoundDone();
			}
		}
	}
	
	/// <summary>
	/// Ends the round only when no event is playing and none is queued; otherwise it leaves
	/// waitingForRoundDone set, and PlayAttackSequence calls back here when it finishes. Once the
	/// round ends, KO animations play, the round label is shown, and ShowRoundDone follows.
	/// </summary>
	public void OnRoundDone()
	{
		// Delay the end phase till all battle events are done
		waitingForRoundDone = true;
		if (!playingBattleEvent && battleEvents.Count == 0)
		{
			waitingForRoundDone = false;
			roundDone = true;
			
			//Check KO animation
			if (playerBattlePets[0].IsDead())
			{
				playerBattlePetObjs[0].GetComponent<Animator>().SetTrigger("creature_getdead");
				PopInText(playerKO, Language.Get("LOC_KO"), floaterCrit, new Vector3(0, -4, 0));
			}
			if (enemyBattlePets[0].IsDead())
			{
				enemyBattlePetObjs[0].GetComponent<Animator>().SetTrigger("creature_getdead");
				PopInText(enemyKO, Language.Get("LOC_KO"), floaterCrit, new Vector3(0, -4, 0));
			}

			if (SlingGameManager.instance.isTutorialOn)
			{
				ShowRoundDone ();
			}
			else
			{
				// A double KO and a draw each get a round label; a one-sided KO shows only the KO
				// label over the fallen pet. Either way, ShowRoundDone follows two seconds later.
				if (playerBattlePets[0].IsDead() && enemyBattlePets[0].IsDead())
				{
					PopInText(SlingGameManager.instance.roundLabel, Language.Get("LOC_DOUBLE_KO"), floaterCrit, new Vector3(0, -4, 0));
				}
				else if (!playerBattlePets[0].IsDead() && !enemyBattlePets[0].IsDead())
				{
					PopInText(SlingGameManager.instance.roundLabel, Language.Get("LOC_DRAW"), floaterNormal, new Vector3(0, -4, 0));
				}
				Invoke("ShowRoundDone", 2.0f);
			}
		}
	}
	
	/// <summary>
	/// Shows the label, slides it in from its position plus startOffset, and scales it from half
	/// size back to its captured original scale, both over 0.4 seconds.
	/// </summary>
	private void PopInText(UILabel label, string message, Color color, Vector3 startOffset)
	{
		label.gameObject.SetActive(true);
		label.text = message;
		label.color = color;
		
		// MoveFrom runs before the scale is halved, so the start position is taken from the label
		// as it was.
		iTween.MoveFrom(label.gameObject, iTween.Hash("position", label.gameObject.transform.localPosition + startOffset, "islocal", true, "time", 0.4f ));
		Vector3 originalScale = label.transform.localScale; 
		label.transform.localScale = label.transform.localScale * 0.5f;
		iTween.ScaleTo(label.gameObject, iTween.Hash("scale", originalScale, "easetype", iTween.EaseType.easeInOutBounce, "time", 0.4f));
	}
	
	/// <summary>
	/// Shows the label and slides it in from its position plus startOffset over one second, with no
	/// scaling.
	/// </summary>
	void SlideInText(UILabel label, string message, Color color, Vector3 startOffset)
	{
		label.gameObject.SetActive(true);
		label.text = message;
		label.color = color;		
		iTween.MoveFrom(label.gameObject, iTween.Hash("position", label.gameObject.transform.localPosition + startOffset, "islocal", true, "time", 1.0f ));
	}
	
	
	/// <summary>
	/// Shows the round-over or tutorial-over text, hides both KO labels, and three seconds later
	/// calls CheckBattleResults.
	/// </summary>
	private void ShowRoundDone()
	{
		SlingGameManager.instance.roundLabel.color = Color.white;
		if (SlingGameManager.instance.isTutorialOn)
		{
			SlideInText(SlingGameManager.instance.roundLabel, Language.Get("LOC_TUT_OVER"), Color.white, new Vector3(10, 0, 0));
		}
		else
		{
			SlideInText(SlingGameManager.instance.roundLabel, Language.Get("LOC_ROUND_OVER"), Color.white, new Vector3(10, 0, 0));
		}
		playerKO.gameObject.SetActive(false);
		enemyKO.gameObject.SetActive(false);

		Invoke("CheckBattleResults", 3);
	}
	
	/// <summary>
	/// Counts the live pets on each side to decide whether the battle ends. A side with no live
	/// pets has lost, and both sides empty is a draw. When both sides still have pets, a new round
	/// starts.
	/// </summary>
	public void CheckBattleResults()
	{
		SlingGameManager.instance.roundLabel.gameObject.SetActive(false);
		
		int numPlayerAlive = 0;
		int numEnemyAlive = 0;
		for (int i = 0; i < playerBattlePets.Length; i++)
		{
			if (!playerBattlePets[i].IsDead())
			{
				numPlayerAlive++;
			}
		}
		for (int i = 0; i < enemyBattlePets.Length; i++)
		{
			if (!enemyBattlePets[i].IsDead())
			{
				numEnemyAlive++;
			}
		}
		
		bool playerWin = (numEnemyAlive == 0);
		bool enemyWin = (numPlayerAlive == 0);
		bool endBattle = false;
		
		var battleResult = BATTLE_RESULT.WIN;
		// The tutorial always takes the win branch. A win sets the all-levels-finished flag when
		// progress stands at the last sub level of the last main level: with 5 main levels, main
		// progress must be 5 and sub progress must equal the sub level count of main level index
		// 4.
		if (SlingGameManager.instance.isTutorialOn || (playerWin && !enemyWin))
		{
			if (UserCustomData.Instance.GetMainProgressLevel() == LevelDataManager.Instance.mainLevels.Count && 
				UserCustomData.Instance.GetSubProgressLevel() == LevelDataManager.Instance.mainLevels[LevelDataManager.Instance.mainLevels.Count-1].subLevels.Count)
			{
				UserCustomData.Instance.SetAllLevelFinished(true);
			}
			
			endBattle = true;
		}
		else if (!playerWin && enemyWin)
		{
			endBattle = true;
			battleResult = BATTLE_RESULT.LOSE;
		}
		else if (playerWin && enemyWin)
		{
			endBattle = true;
			battleResult = BATTLE_RESULT.DRAW;
		}
		
		// Both sides with live pets leave endBattle false, so the battle goes on with a new round.
		if (endBattle)
		{
			// The battle camera is turned off after the stats update and before the results screen
			// is spawned.
			SlingGameManager.instance.EndBattle();
			
			if (LevelInfoContainerScript.Instance.isPVP)
			{
				UpdatePVPStats(playerWin, enemyWin);
			}
			
			SlingGameManager.instance.battleCamera.enabled = false;
			ShowAward(battleResult, LevelInfoContainerScript.Instance.isPVP);
		}
		else
		{
			EndBattleRound();
		}
	}
	
	/// <summary>
	/// Hides every pet object on both sides, then asks SlingGameManager for the next round, which
	/// leads to a new OnPetSelected.
	/// </summary>
	public void EndBattleRound()
	{
		for (int i = 0; i < playerBattlePetObjs.Length; i++)
		{
			playerBattlePetObjs[i].SetActive(false);	
		}
		for (int i = 0; i < enemyBattlePetObjs.Length; i++)
		{
			enemyBattlePetObjs[i].SetActive(false);
		}
		SlingGameManager.instance.InitRound();
	}
	
	/// <summary>
	/// Spawns the PVP or PVE results prefab at this object's position and passes it the totals.
	/// playerHealth and enemyHealth default to 0, and neither caller here passes them.
	/// </summary>
	private void ShowAward(BATTLE_RESULT result, bool isPVP, int playerHealth = 0, int enemyHealth = 0)
	{
        SlingGameManager.instance.ActivateField();

        GameObject resultsGui = (GameObject)Instantiate(isPVP ? resultsPrefab_PVP : resultsPrefab, transform.position,  Quaternion.identity);

		//dobber counts as both standard currency and lost staudard currency
		if (result == BATTLE_RESULT.WIN || result == BATTLE_RESULT.FINAL_WIN)
		{
			// A win adds the doober credit to the standard reward and zeroes the lost amount; any
			// other result adds it to the lost amount and zeroes the standard reward. With a
			// credit of 30 and 100 standard already held, a win sends 130 and a loss sends 0
			// standard. The credit is cleared afterwards in both cases.
			rewardStandardCurrency += SlingGameManager.instance.dooberCredit;
			rewardStandardLostCurrency = 0;
		}
		else
		{
			rewardStandardLostCurrency += SlingGameManager.instance.dooberCredit;
			rewardStandardCurrency = 0;
		}
		SlingGameManager.instance.dooberCredit = 0;
		
		GameResultsController resultsController = resultsGui.GetComponent<GameResultsController>();
		resultsController.AwardPrizes(result, isPVP, rewardStandardCurrency, rewardPremiumCurrency, rewardHeart, rewardStandardLostCurrency, playerHealth, enemyHealth, previousPVPRating);
	}
	
	private void UpdatePVPStats(bool playerWin, bool enemyWin)
	{
		if (LevelInfoContainerScript.Instance.isPVP)
		{
			// Taken before UpdatePVPRating runs, so it holds the rating from before this result.
			previousPVPRating = UserCustomData.Instance.playerPVPStats.rating;
			
			DLog.Log("#### END MULTIPLAYER BATTLE: " + playerWin + " " + enemyWin);
			// The scores passed to the rating are 1 for a win, 0 for a loss and 0.5 for a tie; a
			// win also raises the streak, while a loss or tie resets it. Using & on bools gives
			// the same result as &&.
			if (playerWin & !enemyWin)
			{
				UserCustomData.Instance.playerPVPStats.wins++;
				UserCustomData.Instance.playerPVPStats.winStreak++;
				UserCustomData.Instance.playerPVPStats.UpdatePVPRating(1, LevelInfoContainerScript.Instance.opponentRating);
			}
			else if (!playerWin & enemyWin)
			{
				UserCustomData.Instance.playerPVPStats.losses++;
				UserCustomData.Instance.playerPVPStats.winStreak = 0;
				UserCustomData.Instance.playerPVPStats.UpdatePVPRating(0, LevelInfoContainerScript.Instance.opponentRating);
			}
			else if (playerWin & enemyWin)
			{
				UserCustomData.Instance.playerPVPStats.ties++;
				UserCustomData.Instance.playerPVPStats.winStreak = 0;
				UserCustomData.Instance.playerPVPStats.UpdatePVPRating(0.5f, LevelInfoContainerScript.Instance.opponentRating);
			}
			
			UserCustomData.Instance.UpdatePVPStats();
		}
	}

	/// <summary>
	/// Grants a PVP win outright unless the game has already ended, which keeps a finished battle
	/// from being scored twice.
	/// </summary>
	public void AutoWinPVP()
	{
		if (SlingGameManager.instance.state != SlingGameState.ENDED)
		{
			SlingGameManager.instance.EndBattle();
			UpdatePVPStats(true, false);
			ShowAward(BATTLE_RESULT.WIN, true);
		}
	}
	
	/// <summary>
	/// Refreshes the icons and death blockers from the sorted rosters, so dead pets show at the end
	/// of the row.
	/// </summary>
	private void UpdatePetIcons()
	{
		for (int i = 0; i < playerBattlePets.Length; i++)
		{
			playerIcons[i].SetPetInfo(playerBattlePets[i].PetInfo.GetAssetInfo());
			playerIconBlockers[i].SetActive(playerBattlePets[i].IsDead());
		}
		for (int i = 0; i < enemyBattlePets.Length; i++)
		{
			enemyIcons[i].SetPetInfo(enemyBattlePets[i].PetInfo.GetAssetInfo());
			enemyIconBlockers[i].SetActive(enemyBattlePets[i].IsDead());
		}
		
		//Turn off remainder of enemy icon slots
		for (int i = enemyBattlePets.Length; i < enemyIcons.Length; i++)
		{
			// Enemy slots past the roster's length are hidden; player slots are not trimmed this
			// way.
			enemyIcons[i].gameObject.SetActive(false);	
		}
	}

	/// <summary>
	/// Moves dead pets behind live ones, keeping live pets in order and filling dead ones from the
	/// back. [A dead, B, C dead] becomes [B, C, A]. The pet objects are then reordered to match.
	/// </summary>
	private void SortPets()
	{
		// Sort player pets
		BattlePet[] temp = (BattlePet[])playerBattlePets.Clone();
		int index = 0;
		int rightIndex = temp.Length - 1;
		for (int i = 0; i < temp.Length; ++i)
		{
			if (!temp[i].IsDead())
			{
				playerBattlePets[index] = temp[i];
				index++;
			}
			else
			{
				playerBattlePets[rightIndex] = temp[i];
				rightIndex--;
			}
		}
		// For each pet, searches from index i onward for the object named after the pet's prefab
		// path, a name CreatePetObjects assigns, and swaps it into slot i. Pets that share a
		// prefab still pair up, because each search skips the slots already settled.
		for (int i = 0; i < playerBattlePets.Length; ++i)
		{
			int j = i;
			for (; j < playerBattlePetObjs.Length; ++j)
			{
				if (playerBattlePetObjs[j].name == playerBattlePets[i].PetInfo.prefab)
				{
					break;
				}
			}
			if (i != j)
			{
				GameObject tempObj = playerBattlePetObjs[i];
				playerBattlePetObjs[i] = playerBattlePetObjs[j];
				playerBattlePetObjs[j] = tempObj;			
			}
		}
		
		// Sort Enemy pets
		temp = (BattlePet[])enemyBattlePets.Clone();
		index = 0;
		rightIndex = temp.Length - 1;
		for (int i = 0; i < temp.Length; ++i)
		{
			if (!temp[i].IsDead())
			{
				enemyBattlePets[index] = temp[i];
				index++;
			}
			else
			{
				enemyBattlePets[rightIndex] = temp[i];
				rightIndex--;
			}
		}
		for (int i = 0; i < enemyBattlePets.Length; ++i)
		{
			int j = i;
			for (; j < enemyBattlePetObjs.Length; ++j)
			{
				if (enemyBattlePetObjs[j].name == enemyBattlePets[i].PetInfo.prefab)
				{
					break;
				}
			}
			if (i != j)
			{
				GameObject tempObj = enemyBattlePetObjs[i];
				enemyBattlePetObjs[i] = enemyBattlePetObjs[j];
				enemyBattlePetObjs[j] = tempObj;			
			}
		}
	}
	
	/// <summary>
	/// Replaces the shields and attack effects for the two front pets. Each asset path is cut to
	/// its name after the first '/', its bundle data is looked up, and the bundle is loaded
	/// asynchronously with that entry's md5. The callback instantiates the prefab at a battle
	/// location, hides it and stores it in a field. A load error sets failDownload, while a missing
	/// dictionary entry is only logged. The attacking effects are optional and are skipped when
	/// their path is empty.
	/// </summary>
	private void CreateBattleEffects()
	{	
		// Update Shields
		if (playerShield != null)
		{
			// The old shields are destroyed first so a new selection does not stack them on the
			// pet locations.
			Destroy(playerShield.gameObject);
			playerShield = null;
		}
		if (enemyShield != null)
		{
			Destroy(enemyShield.gameObject);
			enemyShield = null;
		}
		
		// Everything after the first '/' is taken as the asset name: "Effects/Shield01" gives
		// "Shield01". With no '/', IndexOf returns -1 and the whole string is kept.
		string playerShieldFullPath = playerBattlePets[0].PetInfo.shieldEffect;
        // find out the first "/"
        var playerShieldSlashPosition = playerShieldFullPath.IndexOf('/');
        // cut the string and get the second part (actual prefab name)
        var playerShieldFilename = playerShieldFullPath.Substring(playerShieldSlashPosition + 1, playerShieldFullPath.Length - playerShieldSlashPosition - 1);

        var playerShieldBundleName = BundleManager.GetBundleName(playerShieldFilename);
        var playerShieldBundlePath = BundleManager.GetBundlePath(playerShieldFilename);

        // A bundle with no data entry is only logged and failDownload stays false, so no alert
        // follows and the shield stays null.
        if (AssetBundleDataHandler.Instance.assetBundleDataDict.ContainsKey(playerShieldBundleName))
        {
            AssetBundleDataInfo vBundleDataPlayer = AssetBundleDataHandler.Instance.assetBundleDataDict[playerShieldBundleName];
            string tempMd5Player = vBundleDataPlayer.md5;
            // The shield fields are assigned only inside this callback, so they remain null until
            // the load completes.
            BundleManager.Instance.LoadAssetBundle(playerShieldBundlePath, tempMd5Player, (string error, AssetBundle _assetBundle) => {
                if (string.IsNullOrEmpty(error))
                {
                    var playerShieldObj = _assetBundle.Load(playerShieldFilename, typeof(GameObject)) as GameObject;
                    if (playerShieldObj != null)
                    {
                        GameObject briefcaseVo = (GameObject)Instantiate(playerShieldObj, battleAnimation.playerPetLocation.transform.position, battleAnimation.playerPetLocation.transform.localRotation);
                        SlingGameManager.instance.resetShader(briefcaseVo);

                        // Parented under the pet location, moved to this manager's layer and
                        // hidden; PlayAttackSequence shows it when a hit is blocked or a shield
                        // breaks.
                        briefcaseVo.transform.parent = battleAnimation.playerPetLocation.transform;
                        ChangeLayersRecursively(briefcaseVo, gameObject.layer);
                        briefcaseVo.SetActive(false);
                        playerShield = briefcaseVo.GetComponent<ShieldInfoScript>();
                        // After the player shield is taken out, its bundle is removed through
                        // BundleManager.
                        BundleManager.Instance.RemoveBundle(playerShieldBundlePath);
                    }
                }
                else
                {
					DLog.Log("Fail to download bundle: " + playerShieldBundleName, DLogColor.LIME);	
					failDownload = true;
                }
            });
        }
        else
        {
			DLog.Log("missing bundle data: " + playerShieldBundleName, DLogColor.LIME);
        }

        
		//enemy pet
        string enemyShieldFullPath = enemyBattlePets[0].PetInfo.shieldEffect;
        // find out the first "/"
        var enemyShieldSlashPosition = enemyShieldFullPath.IndexOf('/');
        // cut the string and get the second part (actual prefab name)
        var enemyShieldFilename = enemyShieldFullPath.Substring(enemyShieldSlashPosition + 1, enemyShieldFullPath.Length - enemyShieldSlashPosition - 1);

        var enemyShieldBundleName = BundleManager.GetBundleName(enemyShieldFilename);
        var enemyShieldBundlePath = BundleManager.GetBundlePath(enemyShieldFilename);

        if (AssetBundleDataHandler.Instance.assetBundleDataDict.ContainsKey(enemyShieldBundleName))
        {
            AssetBundleDataInfo vBundleDataEnemy = AssetBundleDataHandler.Instance.assetBundleDataDict[enemyShieldBundleName];
            string tempMd5Enemy = vBundleDataEnemy.md5;
            BundleManager.Instance.LoadAssetBundle(enemyShieldBundlePath, tempMd5Enemy, (string error, AssetBundle _assetBundle) => {
                if (string.IsNullOrEmpty(error))
                {
                    var enemyShieldObj = _assetBundle.Load(enemyShieldFilename, typeof(GameObject)) as GameObject;
                    if (enemyShieldObj != null)
                    {
                        GameObject briefcaseVo = (GameObject)Instantiate(enemyShieldObj, battleAnimation.enemyPetLocation.transform.position, battleAnimation.enemyPetLocation.transform.localRotation);
                        SlingGameManager.instance.resetShader(briefcaseVo);

                        // Assign the parent
                        briefcaseVo.transform.parent = battleAnimation.enemyPetLocation.transform;
                        // Change the layer
                        ChangeLayersRecursively(briefcaseVo, gameObject.layer);
                        briefcaseVo.SetActive(false);
                        enemyShield = briefcaseVo.GetComponent<ShieldInfoScript>();
                    }
                }
                else
                {
                    DLog.Log("Fail to download bundle: " + enemyShieldBundleName, DLogColor.LIME);
					failDownload = true;
                }
            });
        }
        else
        {
			DLog.Log("missing bundle data: " + enemyShieldBundleName, DLogColor.LIME);
        }

		// Update Effects
		if (playerEffect != null)
		{
			// The previous attack and attacking effects are destroyed before their replacements
			// are requested.
			Destroy(playerEffect);
			playerEffect = null;
		}
		if (enemyEffect != null)
		{
			Destroy(enemyEffect);
			enemyEffect = null;
		}
		if (playerAttackingEffect != null)
		{
			Destroy(playerAttackingEffect);
			playerAttackingEffect = null;
		}
		if (enemyAttackingEffect != null)
		{
			Destroy(enemyAttackingEffect);
			enemyAttackingEffect = null;
		}

		// ============================== Player Attack Effect =====================================
        // player pet attack effect
        string playerAttackFullPath = playerBattlePets[0].PetInfo.attackEffect;
        // find out the first "/"
        var playerAttackSlashPosition = playerAttackFullPath.IndexOf('/');
        // cut the string and get the second part (actual prefab name)
        var playerAttackFilename = playerAttackFullPath.Substring(playerAttackSlashPosition + 1, playerAttackFullPath.Length - playerAttackSlashPosition - 1);

        var playerAttackBundleName = BundleManager.GetBundleName(playerAttackFilename);
        var playerAttackBundlePath = BundleManager.GetBundlePath(playerAttackFilename);

        if (AssetBundleDataHandler.Instance.assetBundleDataDict.ContainsKey(playerAttackBundleName))
        {
            AssetBundleDataInfo vBundleDataPlayer = AssetBundleDataHandler.Instance.assetBundleDataDict[playerAttackBundleName];
            string tempMd5Player = vBundleDataPlayer.md5;
            BundleManager.Instance.LoadAssetBundle(playerAttackBundlePath, tempMd5Player, (string error, AssetBundle _assetBundle) => {
                if (string.IsNullOrEmpty(error))
                {
                    var playerAttackObj = _assetBundle.Load(playerAttackFilename, typeof(GameObject)) as GameObject;

                    if (playerAttackObj != null)
                    {
                        playerEffect = (GameObject)Instantiate(playerAttackObj, battleAnimation.playerEffectLocation.transform.position, Quaternion.identity);
                        SlingGameManager.instance.resetShader(playerEffect);

                        // The player's attack effect sits under the player effect location, and
                        // its position is where the damage floater spawns.
                        playerEffect.transform.parent = battleAnimation.playerEffectLocation.transform;
                        ChangeLayersRecursively(playerEffect, gameObject.layer);
                        playerEffect.SetActive(false);
                    }
                }
                else
                {
                    DLog.Log("Fail to download bundle: " + playerAttackBundleName, DLogColor.LIME);
					failDownload = true;
                }
            });
        }
        else
        {
			DLog.Log("missing bundle data: " + playerAttackBundleName, DLogColor.LIME);
        }

        // player attacking effect
        string playerAttackingFullPath = playerBattlePets[0].PetInfo.attackingEffect;
        // An attacking effect is optional: an empty path skips the load, and PlayAttackSequence
        // checks the field for null before using it.
        if (!string.IsNullOrEmpty(playerAttackingFullPath))
        {
            // find out the first "/"
            var playerAttackingSlashPosition = playerAttackingFullPath.IndexOf('/');
            // cut the string and get the second part (actual prefab name)
            var playerAttackingFilename = playerAttackingFullPath.Substring(playerAttackingSlashPosition + 1, playerAttackingFullPath.Length - playerAttackingSlashPosition - 1);

            var playerAttackingBundleName = BundleManager.GetBundleName(playerAttackingFilename);
            var playerAttackingBundlePath = BundleManager.GetBundlePath(playerAttackingFilename);

            if (AssetBundleDataHandler.Instance.assetBundleDataDict.ContainsKey(playerAttackingBundleName))
            {
                AssetBundleDataInfo vBundleDataPlayer = AssetBundleDataHandler.Instance.assetBundleDataDict[playerAttackingBundleName];
                string tempMd5Player = vBundleDataPlayer.md5;
                BundleManager.Instance.LoadAssetBundle(playerAttackingBundlePath, tempMd5Player, (string error, AssetBundle _assetBundle) => {
                    if (string.IsNullOrEmpty(error))
                    {
                        var playerAttackingObj = _assetBundle.Load(playerAttackingFilename, typeof(GameObject)) as GameObject;
                        if (playerAttackingObj != null)
                        {
                            // The player's attacking effect is placed at the enemy effect
                            // location, and the enemy's attacking effect at the player's.
                            playerAttackingEffect = (GameObject)Instantiate(playerAttackingObj, battleAnimation.enemyEffectLocation.transform.position, Quaternion.identity);
                            SlingGameManager.instance.resetShader(playerAttackingEffect);

                            playerAttackingEffect.transform.parent = battleAnimation.enemyEffectLocation.transform;
                            ChangeLayersRecursively(playerAttackingEffect, gameObject.layer);
                            playerAttackingEffect.SetActive(false);
                        }
                    }
                    else
                    {
                        DLog.Log("Fail to download bundle: " + playerAttackingBundleName, DLogColor.LIME);
						failDownload = true;
                    }
                });
            }
            else
            {
				DLog.Log("missing bundle data: " + playerAttackingBundleName, DLogColor.LIME);
            }
        }



		// ============================== Enemy Attack Effect =====================================
        // enemy pet attack effect
        string enemyAttackFullPath = enemyBattlePets[0].PetInfo.attackEffect;
        // find out the first "/"
        var enemyAttackSlashPosition = enemyAttackFullPath.IndexOf('/');
        // cut the string and get the second part (actual prefab name)
        var enemyAttackFilename = enemyAttackFullPath.Substring(enemyAttackSlashPosition + 1, enemyAttackFullPath.Length - enemyAttackSlashPosition - 1);

        var enemyAttackBundleName = BundleManager.GetBundleName(enemyAttackFilename);
        var enemyAttackBundlePath = BundleManager.GetBundlePath(enemyAttackFilename);

        if (AssetBundleDataHandler.Instance.assetBundleDataDict.ContainsKey(enemyAttackBundleName))
        {
            AssetBundleDataInfo vBundleDataEnemy = AssetBundleDataHandler.Instance.assetBundleDataDict[enemyAttackBundleName];
            string tempMd5Enemy = vBundleDataEnemy.md5;
            BundleManager.Instance.LoadAssetBundle(enemyAttackBundlePath, tempMd5Enemy, (string error, AssetBundle _assetBundle) => {
                if (string.IsNullOrEmpty(error))
                {
                    var enemyAttackObj = _assetBundle.Load(enemyAttackFilename, typeof(GameObject)) as GameObject;
                    if (enemyAttackObj != null)
                    {
                        enemyEffect = (GameObject)Instantiate(enemyAttackObj, battleAnimation.enemyEffectLocation.transform.position, Quaternion.identity);
                        SlingGameManager.instance.resetShader(enemyEffect);

                        enemyEffect.transform.parent = battleAnimation.enemyEffectLocation.transform;
                        ChangeLayersRecursively(enemyEffect, gameObject.layer);
                        enemyEffect.SetActive(false);
                    }
                }
                else
                {
                    DLog.Log("Fail to download bundle: " + enemyAttackBundleName, DLogColor.LIME);
					failDownload = true;
                }
            });
        }
        else
        {
			DLog.Log("missing bundle data: " + enemyAttackBundleName, DLogColor.LIME);
        }

        // enemy pet attacking effect
        string enemyAttackingFullPath = enemyBattlePets[0].PetInfo.attackingEffect;
        if (!string.IsNullOrEmpty(enemyAttackingFullPath))
        {
            // find out the first "/"
            var enemyAttackingSlashPosition = enemyAttackingFullPath.IndexOf('/');
            // cut the string and get the second part (actual prefab name)
            var enemyAttackingFilename = enemyAttackingFullPath.Substring(enemyAttackingSlashPosition + 1, enemyAttackingFullPath.Length - enemyAttackingSlashPosition - 1);

            var enemyAttackingBundleName = BundleManager.GetBundleName(enemyAttackingFilename);
            var enemyAttackingBundlePath = BundleManager.GetBundlePath(enemyAttackingFilename);

            if (AssetBundleDataHandler.Instance.assetBundleDataDict.ContainsKey(enemyAttackingBundleName))
            {
                AssetBundleDataInfo vBundleDataEnemy = AssetBundleDataHandler.Instance.assetBundleDataDict[enemyAttackingBundleName];
                string tempMd5Enemy = vBundleDataEnemy.md5;
                BundleManager.Instance.LoadAssetBundle(enemyAttackingBundlePath, tempMd5Enemy, (string error, AssetBundle _assetBundle) => {
                    if (string.IsNullOrEmpty(error))
                    {
                        var enemyAttackingObj = _assetBundle.Load(enemyAttackingFilename, typeof(GameObject)) as GameObject;

                        if (enemyAttackingObj != null)
                        {
                            enemyAttackingEffect = (GameObject)Instantiate(enemyAttackingObj, battleAnimation.playerEffectLocation.transform.position, Quaternion.identity);
                            SlingGameManager.instance.resetShader(enemyAttackingEffect);

                            enemyAttackingEffect.transform.parent = battleAnimation.playerEffectLocation.transform;
                            ChangeLayersRecursively(enemyAttackingEffect, gameObject.layer);
                            enemyAttackingEffect.SetActive(false);
                        }
                    }
                    else
                    {
                        DLog.Log("Fail to download bundle: " + enemyAttackingBundleName, DLogColor.LIME);
						failDownload = true;
                    }
                });
            }
            else
            {
				DLog.Log("missing bundle data: " + enemyAttackingBundleName, DLogColor.LIME);
			}
		}
}
	
	/// <summary>
	/// Builds a hidden game object for every pet on both sides from bundle prefabs and allocates
	/// the roster arrays that OnPetSelected fills. Each object is named after its full prefab path
	/// so that SortPets can match it, is scaled by petScale times uiScale, and is layered like its
	/// pet location. A prefab that fails to load sets failDownload and leaves that slot null.
	/// </summary>
	private void CreatePetObjects(BattlePet[] playerBattlePets, BattlePet[] enemyBattlePets)
	{
		// Unsubscribes first, so later OnPetsCreated events do not rebuild the objects.
		SlingGameManager.instance.OnPetsCreated -= CreatePetObjects;

		// Create player pets	
		this.playerBattlePets = new BattlePet[playerBattlePets.Length];
		playerBattlePetObjs = new GameObject[playerBattlePets.Length];
		for (int i = 0; i < playerBattlePets.Length; ++i)
		{
            string petFullPath = playerBattlePets[i].PetInfo.prefab;
            // find out the first "/"
            var petSlashPosition = petFullPath.IndexOf('/');
            // cut the string and get the second part (actual prefab name)
            var playerPetFilename = petFullPath.Substring(petSlashPosition + 1, petFullPath.Length - petSlashPosition - 1);

            // The prefab returns directly here rather than through a callback; null means the load
            // failed.
            var prefab = BundleManager.Instance.LoadResourceFromBundle<GameObject>(playerPetFilename, playerPetFilename);

            if (prefab != null)
			{
				GameObject pet = (GameObject)Instantiate(prefab, battleAnimation.playerPetLocation.transform.position, battleAnimation.playerPetLocation.transform.rotation);
				playerBattlePetObjs[i] = pet;
				// The full path, not the cut filename, becomes the object name, and SortPets
				// compares against that full path.
				playerBattlePetObjs[i].name = playerBattlePets[i].PetInfo.prefab;
				// With a petScale of 2 and a uiScale of 1.5, a prefab at scale 1 comes out at
				// scale 3.
				playerBattlePetObjs[i].transform.localScale = playerBattlePetObjs[i].transform.localScale * petScale * uiScale;
				playerBattlePetObjs[i].transform.parent = battleAnimation.playerPetLocation.transform;
				ChangeLayersRecursively(playerBattlePetObjs[i], battleAnimation.playerPetLocation.layer);
				SlingGameManager.instance.resetShader(pet);
				
				playerBattlePetObjs[i].SetActive(false);
			}
			else
			{
				DLog.Log("Fail to load pet bundle: " + playerPetFilename, DLogColor.LIME);
				failDownload = true;
			}
		}
		
		// Create enemy pets
		this.enemyBattlePets = new BattlePet[enemyBattlePets.Length];
		enemyBattlePetObjs = new GameObject[enemyBattlePets.Length];
		for (int i = 0; i < enemyBattlePets.Length; ++i)
		{
            string enemyPetFullPath = enemyBattlePets[i].PetInfo.prefab;
            // find out the first "/"
            var enemyPetSlashPosition = enemyPetFullPath.IndexOf('/');
            // cut the string and get the second part (actual prefab name)
            var enemyPetFilename = enemyPetFullPath.Substring(enemyPetSlashPosition + 1, enemyPetFullPath.Length - enemyPetSlashPosition - 1);

            var prefab = BundleManager.Instance.LoadResourceFromBundle<GameObject>(enemyPetFilename, enemyPetFilename);

			if (prefab != null)
			{
				GameObject pet = (GameObject)Instantiate(prefab, battleAnimation.enemyPetLocation.transform.position, battleAnimation.enemyPetLocation.transform.rotation);
				enemyBattlePetObjs[i] = pet;
				enemyBattlePetObjs[i].name = enemyBattlePets[i].PetInfo.prefab;
				enemyBattlePetObjs[i].transform.localScale = enemyBattlePetObjs[i].transform.localScale * petScale * uiScale;
				enemyBattlePetObjs[i].transform.parent = battleAnimation.enemyPetLocation.transform;
				ChangeLayersRecursively(enemyBattlePetObjs[i], battleAnimation.enemyPetLocation.layer);
				
				//Use imposter material for enemy
				if (!LevelInfoContainerScript.Instance.isPVP)
				{
					// In non-PVP fights, an enemy whose PetObjectInfo has an evilMat gets that
					// material, and the shader is reset after the swap.
					PetObjectInfo petObjInfo = pet.GetComponent<PetObjectInfo>();
					if (petObjInfo.evilMat != null)
					{
						petObjInfo.SetMat(petObjInfo.evilMat);
						SlingGameManager.instance.resetShader(pet);
					}
				}
				
				enemyBattlePetObjs[i].SetActive(false);
			}
			else
			{
				DLog.Log("Fail to load pet bundle: " + enemyPetFilename, DLogColor.LIME);
				failDownload = true;
			}
		}
	}

	/// <summary>
	/// Sets the layer on the object and then depth-first on every descendant, so every renderer
	/// under a pet or effect shares one layer.
	/// </summary>
	private void ChangeLayersRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            ChangeLayersRecursively(child.gameObject, layer);
        }
	}
	
	/// <summary>
	/// Raises one error alert for each failed load while the game has not ended. The flag is
	/// cleared before the alert, so later frames do not repeat it. The alert targets the
	/// SlingGameManager object with the AutoLosePVP callback name.
	/// </summary>
	void FixedUpdate()
	{
		//Handle Download failed to fix end battle bugs
		if (failDownload && SlingGameManager.instance.state != SlingGameState.ENDED)
		{
			failDownload = false;
			AlertService.Instance.ShowAlertBox(Language.Get("LOC_ALERT_ERROR_TITLE"), Language.Get("LOC_ALERT_ERROR_DATA_MISSING_DETAIL"), 
				SlingGameManager.instance.gameObject, "AutoLosePVP", AlertSizeType.MID);
		}
	}
	
	/// <summary>
	/// Cancels pending Invokes by name so nothing fires on a destroyed manager, then drops the
	/// inspector and component references.
	/// </summary>
	void OnDestroy()
	{
		CancelInvoke("RoundDone");
		CancelInvoke("UpdateEnemyHealth");
		CancelInvoke("ShowRoundDone");
		
		playerIcons = null;
		enemyIcons = null;
		playerIconBlockers = null;
		enemyIconBlockers = null;
		battleAnimation = null;
		playerName = null;
		enemyName = null;
		playerHealthBar = null;
		enemyHealthBar = null;
		playerDefBar = null;
		enemyDefBar = null;
        resultsPrefab = null;
		gameoverPrefab = null;
	}
}
