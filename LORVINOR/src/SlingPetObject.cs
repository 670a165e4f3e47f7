using UnityEngine;

/// <summary>
/// Drives the launched pet. It sets up each shot, counts bounces down, detects when the pet has
/// stopped, caps its speed, and runs the optional skill.
/// </summary>
public class SlingPetObject : MonoBehaviour
{
	public GameObject triggerObject;
	public GameObject resetEffect;
	public GameObject skillOnEffect;
	public GameObject skillButton;
	public GameObject deathEffect;
	public SlingPetLaunchHandler launchHandler;
	public SlingPetSwapHandler swapHandler;
	public MeterBar bouncesMeter;
	/// <summary>
	/// The pet counts as stopped when it moves less than this distance between physics steps.
	/// </summary>
	public float stoppedThresold = 0.006f;
	public float stoppedTimeThreshold = 1.0f;
	public float bubblePopInDelay = 1f;
	public float maxSpeed = 50f;
	
	private BattlePet pet;
	private Vector3 startPos;
	private Quaternion startRotation;
	private float numBounces;
	private Vector3 lastPosition;
	private bool isStopped;
	private float currentStoppedTime;
	private TrailRenderer trailRenderer;
	public bool skillReady;
	public bool skillOn;
	private GameObject activeSkillObject;
	private GameObject skillReadyObject;

	private bool isFalling;

	void Awake ()
	{
		// Kinematic until LaunchPet, so the pet sits still in the bubble.
		numBounces = 0;
		startPos = transform.position;
		lastPosition = transform.position;
		startRotation = transform.rotation;
		rigidbody2D.isKinematic = true;
		isFalling = false;

		if (deathEffect != null)
		{
			deathEffect.SetActive(false);
		}
	}

	void Start ()
	{
		SlingGameManager.instance.OnFeedEaten += OnFeedEaten;
		SlingGameManager.instance.OnShootingStart += Reload;
		SlingGameManager.instance.OnFeedingEnd += EndRound;	

		trailRenderer = triggerObject.GetComponent<TrailRenderer>();	

		// Placeholder meter range. Reload sets the real maximum for each pet.
		bouncesMeter.SetUp(1f, 0f, MeterTextStyle.valueOverMax);
	}

	void OnDestroy()
	{
		SlingGameManager.instance.OnFeedEaten -= OnFeedEaten;
		SlingGameManager.instance.OnShootingStart -= Reload;
		SlingGameManager.instance.OnFeedingEnd -= EndRound;	
		CancelInvoke("PopInBubble");

		triggerObject = null;
		resetEffect = null;
		skillOnEffect = null;
		skillButton = null;
		launchHandler = null;
		swapHandler = null;
		bouncesMeter = null;
	}

	/// <summary>
	/// Also clears any skill left over from a previous placement.
	/// </summary>
	public void SetStartPos(Vector3 position)
	{
		startPos = position;
		lastPosition = startPos;

		// send the position to the launch and swap mode handlers
		swapHandler.SetPosition(position);
		launchHandler.SetPosition(position);

		skillReady = false;
		skillOn = false;
		if (activeSkillObject != null)
		{
			// this in the future should be better done with pooling
			Destroy(activeSkillObject);
		}

		if (skillReadyObject != null) 
		{
			Destroy(skillReadyObject);
			skillReadyObject = null;
		}

		if (skillButton != null) 
		{
			skillButton.SetActive(false);
		}
	}

	/// <summary>
	/// Runs on OnFeedingEnd. It cancels a pending PopInBubble so the bubble and handles do not
	/// reappear after the round has ended.
	/// </summary>
	void EndRound()
	{
		CancelInvoke("PopInBubble");
		skillReady = false;
		skillOn = false;
		isFalling = false;

		if (activeSkillObject != null)
		{
			// this in the future should be better done with pooling
			Destroy(activeSkillObject);
		}
		
		if (skillReadyObject != null) 
		{
			Destroy(skillReadyObject);
			skillReadyObject = null;
		}

		if (skillOnEffect != null)
		{
			skillOnEffect.SetActive(false);
		}
		
		if (trailRenderer != null)
		{
			trailRenderer.enabled = false;
		}

		ResetPosition();

		// hide the sling pet
		gameObject.SetActive(false);		
	}

	/// <summary>
	/// Falling exit. The body stays kinematic, so the fixed velocity and spin below carry it
	/// straight down without gravity. FixedUpdate hides it once it is 5 units below startPos.
	/// </summary>
	public void Fall()
	{
		gameObject.SetActive(true);
		bouncesMeter.UpdateValue(0f, 0.5f);

		isFalling = true;

		if (deathEffect != null)
		{
			deathEffect.SetActive(true);
		}

		SlingGameManager.instance.SetPetBool("creature_fly", false);		
		SlingGameManager.instance.SetPetBool("creature_falling", true);
		rigidbody2D.isKinematic = true;

		rigidbody2D.angularVelocity = 2000f;
		rigidbody2D.velocity = new Vector2(0f, -15f);
	}

	// just move the pet back to start position 
	// and make it visible
	public void ResetPosition()
	{
		// update bounce meter to 0 with filling animation going to max for effect
		bouncesMeter.UpdateValue(0f, 0.5f);

		// The object is moved while it is inactive, and velocity is zeroed after it is
		// reactivated, so no motion carries over from the last shot. Gravity 0 keeps it in place
		// until LaunchPet restores gravityScale.
		rigidbody2D.Sleep();
		gameObject.SetActive(false);
		gameObject.transform.position = startPos;
		gameObject.transform.rotation = startRotation;
		gameObject.SetActive(true);
		rigidbody2D.velocity = Vector2.zero;
		rigidbody2D.angularVelocity = 0f;
		rigidbody2D.gravityScale = 0f;
		rigidbody2D.WakeUp();

		if (deathEffect != null)
		{
			deathEffect.SetActive(false);
		}

		if (skillButton != null) 
		{
			skillButton.SetActive(false);
		}
	}

	// Mode 1 -- Pop up bubble for slinging	
	public void Reload(bool popIn = false)
	{
		pet = SlingGameManager.instance.GetActivePet();

		// update the bounce meter
		bouncesMeter.SetUp(pet.NumBounces * 1.3f, 0f, MeterTextStyle.valueOverMax);

		// stop the active skill
		DeactivateSkill();
		if (activeSkillObject != null)
		{
			ActivePetSkill activeSkill = activeSkillObject.GetComponent<ActivePetSkill>();
			if (activeSkill.activationEffect != null) 
			{
				activeSkill.activationEffect.SetActive(false);
			}
		}

		// The skill-ready effect is created only once per pet object and is then reused by
		// switching it on and off.
		if (skillReadyObject == null) 
		{
			GameObject skillReadyPrefab = Resources.Load(pet.PetInfo.skillReadyEffect) as GameObject;
			skillReadyObject = Instantiate(skillReadyPrefab, triggerObject.transform.position,Quaternion.identity) as GameObject;
			skillReadyObject.transform.parent = transform;
		}

		// pop the bubble in animation
		if (popIn)
		{
			Instantiate(resetEffect, triggerObject.transform.position, Quaternion.identity);
			SoundManager.StartSound(SoundManager.SFXType.sling_sound);
		}

		// make sure skill ready effect is off
		// but don't destroy it from memory, cause we need it again later
		skillReadyObject.SetActive(false);
	
		numBounces = pet.NumBounces;

		// sharedMaterial is changed here, so the new bounciness applies to every collider that
		// uses this physics material.
		collider2D.sharedMaterial.bounciness = pet.Bounciness;
		// Disable the pet collider first while it's falling down
		collider2D.enabled = false;
		isStopped = false;

		rigidbody2D.isKinematic = true;
		ResetPosition();

		if (trailRenderer != null)
		{
			trailRenderer.enabled = false;
		}

		// With popIn, the real pet object is hidden until PopInBubble runs bubblePopInDelay
		// seconds later. Otherwise the handles and the pet are shown immediately.
		if (popIn)
		{
			// Fake it so we don't display the real pet
			// as it's spawning from the bubble
			GameObject activePetObj = SlingGameManager.instance.GetActivePetObj();
			activePetObj.SetActive(false);
			// Pop in the bubble and drag after some delay
			Invoke("PopInBubble", bubblePopInDelay);
		} else {
			// Pop in the drag and swap buttons after shot ended
			launchHandler.gameObject.SetActive(true);
			launchHandler.ShowDrag();
			swapHandler.gameObject.SetActive(true);
			swapHandler.ShowBubble();

			// Exit the game out of faked state
			GameObject activePetObj = SlingGameManager.instance.GetActivePetObj();
			activePetObj.SetActive(true);
		}
	}
	
	void PopInBubble()
	{
		// The tutorial step is chosen from the spawn stage. At stage 2 the GET_SPECIAL step is
		// skipped when the skill is already ready.
		if (SlingGameManager.instance.isTutorialOn)
		{
			SlingGameManager.instance.currentField.StartSpawning(true);
			if (FeedingTutorialManager.instance.GetSpawnState() == 0)
				FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GET_RED;
			else if (FeedingTutorialManager.instance.GetSpawnState() == 1)
				FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GET_BLUE;
			else if (FeedingTutorialManager.instance.GetSpawnState() == 2 && !skillReady)
				FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GET_SPECIAL;
			else if (FeedingTutorialManager.instance.GetSpawnState() == 3)
				FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.GET_SWIPE;
		}

		// Pop in the drag and swap buttons after pet appears
		launchHandler.gameObject.SetActive(true);
		swapHandler.gameObject.SetActive(true);
		launchHandler.PopIn();
		swapHandler.PopIn();

		// Exit the game out of faked state
		GameObject activePetObj = SlingGameManager.instance.GetActivePetObj();
		activePetObj.SetActive(true);
	}

	// LaunchPet in Launch Mode
	public void LaunchPet(Vector2 direction)
	{
		// update the bounce meter
		bouncesMeter.UpdateValue(numBounces, 0.5f);

		collider2D.enabled = true;
		rigidbody2D.gravityScale = pet.Heavyness;
		rigidbody2D.isKinematic = false;
		
		rigidbody2D.velocity = direction;
		if (trailRenderer != null)
		{
			trailRenderer.enabled = true;
		}

		if (skillReady)
		{
			skillReadyObject.SetActive(true);
			
			if (skillOnEffect != null)
			{
				skillOnEffect.SetActive(true);
			}

			if (skillButton != null) 
			{
				skillButton.SetActive(true);
			}
		}

		if (SlingGameManager.instance.isTutorialOn)
		{
			FeedingTutorialManager.instance.EndState();
			if (FeedingTutorialManager.instance.GetSpawnState() == 2 && skillReady)
			{
				FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.TAP_SPECIAL;
			}
			else if (FeedingTutorialManager.instance.GetSpawnState() == 3)
			{
				FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.SWIPE;
			}
		}

		// hide the bubble and drag
		launchHandler.gameObject.SetActive(false);
		swapHandler.gameObject.SetActive(false);

		// play animation
		SlingGameManager.instance.SetPetBool("creature_falling", false);
		SlingGameManager.instance.SetPetBool("creature_fly", true);

		SoundManager.StartSound(SoundManager.SFXType.sling_sound);
		
		GameObject tutorialSlide = GameObject.FindWithTag("Tutorial");
		if (tutorialSlide != null)
			tutorialSlide.GetComponent<LoadedTutorialManager>().NextButtonPressed();
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (SlingGameManager.instance.state == SlingGameState.FEEDING && pet != null)
		{
			// Each collision during FEEDING uses up one bounce.
			UpdateBounces(-1f, 0.1f);
			SoundManager.StartSound(SoundManager.SFXType.bounce_sound);
		}
	}

	/// <summary>
	/// val is added to the bounce count, which is clamped at 0. Negative values spend bounces. When
	/// the count reaches 0 the shot ends through SlingDone.
	/// </summary>
	public void UpdateBounces(float val, float time)
	{
		if (SlingGameManager.instance.state == SlingGameState.FEEDING)
		{
			// clamp number of bounces >= 0
			numBounces = (numBounces + val < 0) ? 0 : numBounces + val;
	
			bouncesMeter.UpdateValue(numBounces, time);
	
			// Slinging should end when either the pet has stopped
			// or when it has no more bounce power
			// but don't report end if it's already end here
			// (as the pet could be trapped inside a
			// bouncable environment, thus it will bounce
			// countless times and you needs to wait until
			// the line renderer is gone to the next round)
			if (numBounces <= 0)
			{
				SlingGameManager.instance.SlingDone();
			}
		}
	}

	/// <summary>
	/// Collecting Skill feed makes the skill ready and shows its button and effects.
	/// </summary>
	void OnFeedEaten(FeedObject feed)
	{
		if (SlingGameManager.instance.state == SlingGameState.FEEDING && feed.type == FeedType.Skill)
		{
			skillReady = true;
			skillReadyObject.SetActive(true);

			if (skillOnEffect != null)
			{
				skillOnEffect.SetActive(true);
			}

			if (skillButton != null) 
			{
				skillButton.SetActive(true);
			}
		}	
	}

	/// <summary>
	/// The first use creates the skill object and turns the skill on. Later uses while it is on
	/// call ContinueSkill. If the pet has no skill prefab path, nothing happens.
	/// </summary>
	public void ActivateSkill()
	{
		if (SlingGameManager.instance.state == SlingGameState.FEEDING)
		{
			if (skillReady || skillOn)
			{
				// Don't have to instantiated the skill if it's already instantiated
				if (activeSkillObject == null) 
				{
					string prefabPath = pet.PetInfo.activeSkill;
					if (!string.IsNullOrEmpty(prefabPath))
					{
						GameObject activeSkillPrefab = Resources.Load(prefabPath) as GameObject;
						activeSkillObject = Instantiate(activeSkillPrefab, triggerObject.transform.position, triggerObject.transform.rotation) as GameObject;
						activeSkillObject.transform.parent = triggerObject.transform;
					} 
					else
					{
						return;
					}
				}

				// Check for toggle skill
				if (!skillOn)
				{
					skillReady = false;
	
					// toggle on
					skillOn = true;
					ActivePetSkill activeSkill = activeSkillObject.GetComponent<ActivePetSkill>();
					activeSkill.ActivateSkill(this);
					skillReadyObject.SetActive(false);

					if (skillOnEffect != null)
					{
						skillOnEffect.SetActive(false);
					}

					if (SlingGameManager.instance.isTutorialOn)
					{
						if (FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.TAP_SPECIAL) {
							FeedingTutorialManager.instance.EndState();
						}
						else if (FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.GOT_SPECIAL) {
							FeedingTutorialManager.instance.State = FIELD_TUTORIAL_STATE.TAPPED_SPECIAL;
						}
					}
				}
				else
				{
					ActivePetSkill activeSkill = activeSkillObject.GetComponent<ActivePetSkill>();
					activeSkill.ContinueSkill();
				}
			}
		}
	}

	/// <summary>
	/// Only acts while the skill is on. The skill object is kept so it can be reused.
	/// </summary>
	public void DeactivateSkill()
	{
		if (skillOn)
		{
			skillOn = false;
			if (activeSkillObject != null)
			{
				ActivePetSkill activeSkill = activeSkillObject.GetComponent<ActivePetSkill>();
				activeSkill.DeactivateSkill();
			}
			if (skillButton != null) 
			{
				skillButton.SetActive(false);
			}

			if (SlingGameManager.instance.isTutorialOn)
			{
				if (FeedingTutorialManager.instance.State == FIELD_TUTORIAL_STATE.TAPPED_SPECIAL) {
					FeedingTutorialManager.instance.EndState();
				}
			}
		}
	}

	/// <summary>
	/// Stop detection pauses while the skill is on. Inside FixedUpdate, Time.deltaTime returns the
	/// fixed step, so the countdown runs in seconds: about 50 steps at 0.02 s for a 1 s threshold.
	/// </summary>
	void FixedUpdate()
	{
		// check if the pet is moving
		if (SlingGameManager.instance.state == SlingGameState.FEEDING && !skillOn)
		{
			if (Vector3.Distance(transform.position, lastPosition) < stoppedThresold)
			{
				if (!isStopped)
				{
					isStopped = true;
					currentStoppedTime = stoppedTimeThreshold;
				}
				else
				{
					currentStoppedTime -= Time.deltaTime;
					// A pet that stays under the movement threshold for stoppedTimeThreshold ends
					// the shot, even if it has bounces left.
					if (currentStoppedTime <= 0.0f)
					{
						isStopped = false;
						SlingGameManager.instance.SlingDone();
					}
				}
			}
			else
			{
				isStopped = false;
			}

			lastPosition = transform.position;
		
			if (rigidbody2D.velocity.y > 0)
			{
				SlingGameManager.instance.SetPetBool("creature_falling", false);
				SlingGameManager.instance.SetPetBool("creature_fly", true);			
			}
			else
			{
				SlingGameManager.instance.SetPetBool("creature_fly", false);
				SlingGameManager.instance.SetPetBool("creature_falling", true);	
			}
		}

		if (isFalling)
		{
			triggerObject.transform.up = rigidbody2D.transform.up;

			if (transform.position.y < startPos.y - 5f)
			{
				isFalling = false;
				SlingGameManager.instance.HideSlingPet();
			}
		}
		else
		{
			if (rigidbody2D.velocity != Vector2.zero)
			{
				// slowly shifts the pet trigger's direction to where the pet velocity is heading
				triggerObject.transform.up = Vector2.Lerp(((Vector2)triggerObject.transform.up).normalized, rigidbody2D.velocity.normalized, 20 * Time.fixedDeltaTime);

				// Adjust the speed
				if (rigidbody2D.velocity.magnitude > maxSpeed)
				{
					// The cap is soft. Example: 60 speed against a 50 cap with dt 0.02 becomes
					// 59.8 on this step, then keeps easing down over later steps.
					float nextFlySpeed = Mathf.Lerp(rigidbody2D.velocity.magnitude, maxSpeed, Time.fixedDeltaTime);
					rigidbody2D.velocity = rigidbody2D.velocity.normalized * nextFlySpeed;
				}
			} 
			else 
			{
				// reset back to up last direction
				triggerObject.transform.up = Vector2.up;
			}
		}
	}
}
