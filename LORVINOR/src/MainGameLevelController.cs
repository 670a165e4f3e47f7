/*
 * Tracks which main level is being played. On waking, it advances saved progression when the level
 * info asks to proceed to the next level. Selecting a main-level button sets currentLevel and
 * remembers the button's position; the sub-level map then opens with a move-and-scale tween
 * followed by a punch. Closing shrinks the map back toward that button and destroys it. Each tween
 * step starts the next through iTween oncomplete, which calls methods on this object by name.
 */
using UnityEngine;
using LORVINOR.Base;

public class MainGameLevelController : MonoBehaviour
{
	#region Public Variables
	
	public GameObject subGameLevelPrefab;
	public int currentLevel;
	public string gameLevelMapPrefix = "SubGameMap_";
	
	#endregion
	
	#region Private variables
	
	GameObject aSubGameLevel;
	Vector3 mainLevelButtonPosition = Vector3.zero;
	
	#endregion
	
	#region Initialization
	
	void Awake()
	{
		GameObject levelInfoObject = GameObject.Find("LevelInfoContainerScript");
		if (levelInfoObject != null)
		{
			// Starts from the stored main level; progression changes only when
			// shouldProceedNextLevel is set.
			currentLevel = Singleton<LevelInfoContainerScript>.Instance.mainLevel;
			if (Singleton<LevelInfoContainerScript>.Instance.shouldProceedNextLevel)
			{
				MainLevel aMainLevel = null;
				SubLevel aSubLevel = null;
				
				aMainLevel = Singleton<LevelDataManager>.Instance.GetMainLevel(currentLevel);
				DLog.Log("aMainLevel -> " + aMainLevel);
				int levelCounter = Singleton<LevelInfoContainerScript>.Instance.subLevel;
				if (aMainLevel != null)
				{				
					DLog.Log("sub level counter -> " + aMainLevel.subLevels.Count);
					// Going past the last sub level moves to the next main level at sub level 1
					// and clears the flag. For example, with 5 sub levels and stored sub level 5,
					// the test 5 < 6 gives main level +1 and sub level 1; with stored sub level 3,
					// it gives sub level 4.
					if (aMainLevel.subLevels.Count < (levelCounter + 1))
					{
						currentLevel++;
						levelCounter = 1;
						Singleton<LevelInfoContainerScript>.Instance.shouldProceedNextLevel = false;
						DLog.Log("to next mainlevel" + currentLevel);
					}
					else
					{
						levelCounter++;
						DLog.Log("to next sublevel" + levelCounter);
					}
				}
				// Saves only when the new position is beyond the saved one, so replaying an
				// earlier level leaves saved progress unchanged.
				if ((currentLevel > Singleton<UserCustomData>.Instance.GetMainProgressLevel()) || 
					(currentLevel == Singleton<UserCustomData>.Instance.GetMainProgressLevel() && levelCounter > Singleton<UserCustomData>.Instance.GetSubProgressLevel()))
				{
					Debug.LogError("level info " + currentLevel + " : " + levelCounter);
					Singleton<UserCustomData>.Instance.SetProgressionLevelDictionary(currentLevel, levelCounter, true);
				}
			}
		}
	}
	
	#endregion
	
	#region Public Methods
	
	void OnLevelSelected(ButtonFunctionCallOption buttonFunctionCallOption)
	{
		// param[0] holds the main level number as text, and param[1] the name of the pressed
		// button, whose position the close animation returns to.
		currentLevel = System.Convert.ToInt32(buttonFunctionCallOption.param[0]);
		string mainLevelButtonName = buttonFunctionCallOption.param[1];
		GameObject mainLevelButton = GameObject.Find(mainLevelButtonName);
		if (mainLevelButton != null)
		{
			mainLevelButtonPosition = mainLevelButton.transform.position;
		}
		LoadSubLevelMap(false);
		DoOpenAnimation();
	}
	
	#endregion
	
	#region Functions
	
	void LoadSubLevelMap(bool isComingFromOtherScene)
	{
		
	}
	
	#endregion
	
	#region Callback
	
	void OnCloseSubLevel()
	{
		DoCloseAnimationPosScale();
	}
	
	#endregion;
	
	#region FX
	
	void DoOpenAnimation()
	{
		iTween.MoveTo(aSubGameLevel, iTween.Hash(
			"position", new Vector3(0,0,-1), 
			"easetype", iTween.EaseType.easeInSine,
			"time", 0.2f
		));
		// Scales the map to 0.5/320 on each axis, then calls DoOpenAnimationPunch on this object
		// when done.
		iTween.ScaleTo(aSubGameLevel, iTween.Hash(
			"scale", new Vector3(0.5f/320,0.5f/320,0.5f/320),
			"easetype", iTween.EaseType.easeInSine,
			"time", 0.2f,
			"oncompletetarget", gameObject,
			"oncomplete", "DoOpenAnimationPunch"
		));
	}
	
	void DoOpenAnimationPunch()
	{
		iTween.PunchScale(aSubGameLevel, iTween.Hash(
			"amount", new Vector3(0.6f/1000,0.6f/1000,0),
			"easetype", iTween.EaseType.easeInSine,
			"oncompletetarget", gameObject,
			"time", 1f
		));
	}
	
	void DoCloseAnimation()
	{
		iTween.PunchScale(aSubGameLevel, iTween.Hash(
			"amount", new Vector3(0.6f/1000,0.6f/1000,0),
			"easetype", iTween.EaseType.easeInSine,
			"time", 0.8f,
			"oncompletetarget", gameObject,
			"oncomplete", "DoCloseAnimationPosScale"
		));
	}
		
	/// <summary>
	/// Reached directly from OnCloseSubLevel. It moves the map toward the saved button position at
	/// z -1 while scaling it to zero, then calls DestroySubLevelMap.
	/// </summary>
	void DoCloseAnimationPosScale()
	{
		iTween.MoveTo(aSubGameLevel, iTween.Hash(
			"position", new Vector3(mainLevelButtonPosition.x, mainLevelButtonPosition.y,-1), 
			"easetype", iTween.EaseType.easeInSine,
			"time", 0.2f
		));
		iTween.ScaleTo(aSubGameLevel, iTween.Hash(
			"scale", Vector3.zero,
			"easetype", iTween.EaseType.easeInSine,
			"time", 0.2f,
			"oncompletetarget", gameObject,
			"oncomplete", "DestroySubLevelMap"
		));
	}
	
	/// <summary>
	/// Destroys the map, then runs a garbage collection and unloads unused assets.
	/// </summary>
	void DestroySubLevelMap()
	{
		Destroy(aSubGameLevel);
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}
	
	#endregion
	
	#region Cleanup
	
	void OnDestroy()
	{
		subGameLevelPrefab = null;
	}
	
	#endregion
}
