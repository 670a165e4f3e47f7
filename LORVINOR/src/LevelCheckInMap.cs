/*
 * Decides at start-up whether a map waypoint is shown, clickable and covered by cloud, by
 * comparing its main or sub level number with the player's saved progress. Sub-level waypoints
 * also get an info label prefab and a done or current sprite. Flags in the shared
 * LevelInfoContainerScript decide whether they play an entry animation or open the game preview.
 * The isLoadingWayPoint flag links DoWayPointAnimation, OnEnable and the preview check in Start,
 * so that an interrupted animation restarts.
 */
using UnityEngine;
using System.Collections;
using LORVINOR.Base;

public class LevelCheckInMap : MonoBehaviour {
	public LEVEL_TYPE aLevelType;
	public int main_level = 1;
	public int level = 1;
	public GameObject cloudParticle;
	public BoxCollider aCollider;
	public UISprite stageWayPoint;
	private LevelInfoInWayPointScript levelInfoScript;
	private bool isLoadingWayPoint = false;
	public UILabel regionNameLabel;
	// Use this for initialization
	void Start () {
		// Every waypoint starts hidden, clouded and unclickable, and the checks below only undo
		// this when the level is unlocked.
		gameObject.SetActive (false);
			if (cloudParticle != null) {
			cloudParticle.SetActive (true);
		}
		if (aCollider != null) {
			aCollider.enabled = false;
		}
		if (aLevelType == LEVEL_TYPE.LEVEL_MAIN) {
			// A main-level waypoint unlocks when progress is above zero, its level is non-zero and
			// no higher than main progress, and level data exists; for example, progress 3 unlocks
			// levels 1 to 3.
			if (level <= LORVINOR.Base.Singleton<UserCustomData>.Instance.GetMainProgressLevel () && LORVINOR.Base.Singleton<LevelDataManager>.Instance.GetMainLevel(level) != null && level != 0 && LORVINOR.Base.Singleton<UserCustomData>.Instance.GetMainProgressLevel() > 0) {
				gameObject.SetActive (true);
				if (cloudParticle != null) {
					cloudParticle.SetActive (false);
				}
				if (aCollider != null) {
					aCollider.enabled = true;
				}
			}
		}
		if (aLevelType == LEVEL_TYPE.LEVEL_SUB) {
			GameObject aLevelInfoObj = (GameObject)GameObject.Instantiate (Resources.Load ("LevelInfo_in_waypoint", typeof(GameObject)));
			aLevelInfoObj.transform.parent = this.transform;
			// Places the info label 5 units above the waypoint sprite, inside this waypoint's
			// hierarchy.
			aLevelInfoObj.transform.localPosition = new Vector3(stageWayPoint.transform.localPosition.x, stageWayPoint.transform.localPosition.y + 5, stageWayPoint.transform.localPosition.z);
			levelInfoScript = aLevelInfoObj.GetComponent<LevelInfoInWayPointScript>();
			if (levelInfoScript != null) {
				levelInfoScript.SetLevelInfo(main_level, level);
			}
		}
		
		// Runs for both level types, so a PVELevelController object must exist in the scene.
		MainGameLevelController aLevelCon = GameObject.Find("PVELevelController").GetComponent("MainGameLevelController") as MainGameLevelController;
		if (aLevelType == LEVEL_TYPE.LEVEL_SUB && LORVINOR.Base.Singleton<LevelDataManager>.Instance.GetSubLevel(aLevelCon.currentLevel, level) != null)
		{
			// A main level earlier than the current progress is finished, so each of its sub-level
			// waypoints that has data shows with the done sprite.
			if (aLevelCon.currentLevel < LORVINOR.Base.Singleton<UserCustomData>.Instance.GetMainProgressLevel())
			{
				if(cloudParticle != null)
				{
					cloudParticle.SetActive(false);
				}
				if(aCollider != null)
				{
					aCollider.enabled = true;
				}
				
				if (levelInfoScript != null)
				{
					levelInfoScript.levelName.gameObject.SetActive(true);
				}
				gameObject.SetActive(true);
				stageWayPoint.spriteName = "UI_mapwaypointdone";
			}else if(aLevelCon.currentLevel == LORVINOR.Base.Singleton<UserCustomData>.Instance.GetMainProgressLevel() && level <= LORVINOR.Base.Singleton<UserCustomData>.Instance.GetSubProgressLevel())
			{
				if(cloudParticle != null)
				{
					cloudParticle.SetActive(false);
				}
				if(aCollider != null)
				{
					aCollider.enabled = true;
				}
				// Within the main level being played, only sub-levels up to sub progress reach
				// here. With sub progress 2, level 2 gets the current sprite and level 1 the done
				// sprite, while level 3 stays hidden.
				if (level == LORVINOR.Base.Singleton<UserCustomData>.Instance.GetSubProgressLevel()) {
					stageWayPoint.spriteName = "UI_mapwaypointcurrent";
					if (LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.isGoingToNewLevel) {
						// With an Animation component, the object stays hidden until
						// DoWayPointAnimation runs half a second later. Without one, it is shown
						// now and the preview starts unless the same level is being replayed; the
						// object is activated first because a coroutine cannot start on an
						// inactive GameObject.
						if (base.gameObject.animation != null) {
							Invoke ("DoWayPointAnimation", 0.5f);
						} else {
							if (levelInfoScript != null) {
								levelInfoScript.levelName.gameObject.SetActive (true);
							}
							gameObject.SetActive (true);
							if (!LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.shouldLoadSameLevel) {
								Debug.LogError (base.gameObject.name + "Load game preview ");
								StartCoroutine (LoadGamePreview ());
							}
						}
					} else {
						if (levelInfoScript != null) {
							levelInfoScript.levelName.gameObject.SetActive (true);
						}
						gameObject.SetActive (true);
					}
				} else {
					
					if (levelInfoScript != null) {
						levelInfoScript.levelName.gameObject.SetActive (true);
					}
					gameObject.SetActive (true);
					stageWayPoint.spriteName = "UI_mapwaypointdone";	
				}	
			}
			// The sprite is switched on for every sub waypoint with data, including locked ones
			// whose object stays inactive.
			stageWayPoint.gameObject.SetActive(true);
			stageWayPoint.enabled = true;
			// When shouldProceedNextLevel is set, the waypoint one past the played subLevel opens
			// the preview; for example, subLevel 2 triggers level 3. When replaying, the waypoint
			// equal to subLevel opens it instead. The active check is needed for StartCoroutine,
			// and both returns skip the font replacement below.
			if (gameObject.GetActive() && aLevelType == LEVEL_TYPE.LEVEL_SUB && LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.shouldProceedNextLevel && !LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.shouldLoadSameLevel && ((LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.subLevel + 1) == level) && !isLoadingWayPoint)
			{
				Debug.LogError (gameObject.name + "Load game preview next behind");
				StartCoroutine(LoadGamePreview());
				return;
			}else if (gameObject.GetActive() && LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.shouldLoadSameLevel && level == LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.subLevel)
			{
				Debug.LogError (gameObject.name + "Load game preview same behind");
				StartCoroutine(LoadGamePreview());
				return;
			}
		}
		if (regionNameLabel != null)
		{
			UIPositionHelpUtil.ReplaceFont(regionNameLabel);
		}
	}
	
	/// <summary>
	/// Shows the waypoint and plays its dot animation once. isLoadingWayPoint stays true until the
	/// animation's callback clears it, and both OnEnable and the next-level check in Start read
	/// that flag.
	/// </summary>
	void DoWayPointAnimation()
	{
		gameObject.SetActive(true);
		if (base.gameObject.animation != null)
		{
			isLoadingWayPoint = true;
			StartCoroutine(TriggerAnimation("waypointdot_animation", delegate {
				isLoadingWayPoint = false;
			}));
		}
	}

	/// <summary>
	/// The shared shouldLoadGamePreview flag is cleared whether or not a LevelSelectionScript child
	/// exists. When one is found, the half-second wait comes before both the preview load and the
	/// clearing, so other waypoints checking in that window still see the flag set.
	/// </summary>
	IEnumerator LoadGamePreview()
	{
		if (levelInfoScript != null) {
			levelInfoScript.levelName.gameObject.SetActive (true);
		}
		Debug.LogError (gameObject.name + " Load game preview " + LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.shouldLoadGamePreview);
		if (LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.shouldLoadGamePreview) {
			LevelSelectionScript aLevelSelectionScript = this.GetComponentInChildren<LevelSelectionScript> ();
			Debug.LogError (gameObject.name + "Load game preview " + aLevelSelectionScript);
			if (aLevelSelectionScript != null) {
				yield return new WaitForSeconds(0.5f);
				aLevelSelectionScript.AutoLoadGamePreview ();
			}
			LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.shouldLoadGamePreview = false;
		}
	}
	
	/// <summary>
	/// WrapMode.Once stops the clip after one pass, which ends the end-of-frame polling loop and
	/// lets the callback run.
	/// </summary>
	IEnumerator TriggerAnimation(string animationName, Callback callback)
	{
		base.animation.wrapMode = WrapMode.Once;
		base.animation.Play(animationName);
		
		while(base.animation.IsPlaying(animationName))
		{
			yield return new WaitForEndOfFrame();
		}
		
		if (callback != null)
		{
			callback();
		}
	}
	
	/// <summary>
	/// Deactivating a GameObject stops its coroutines, so if the animation was cut off before its
	/// callback cleared the flag, the animation starts again when the object is re-enabled.
	/// </summary>
	void OnEnable()
	{
		if (isLoadingWayPoint)
		{
			DoWayPointAnimation();
		}
	}
	
	void OnDestroy() 
	{
		// Cancels the delayed DoWayPointAnimation so it cannot run on a destroyed waypoint.
		CancelInvoke ("DoWayPointAnimation");
		cloudParticle = null;
		aCollider = null;
		stageWayPoint = null;
	}
}
