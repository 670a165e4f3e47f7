/*
 * Fills a waypoint's label with the sub-level name and lights one star object for each point of
 * that level's saved rating.
 */
using UnityEngine;
using LORVINOR.Base;

public class LevelInfoInWayPointScript : MonoBehaviour {
	public UILabel levelName;
	public GameObject[] stars;
	
	/// <summary>
	/// The sub-level is found by matching requirement values, while the rating key is the resource
	/// name from GetSubLevel. A rating of 2 activates stars[0] and stars[1] and leaves the other
	/// stars as they were. No match leaves the label unchanged.
	/// </summary>
	public void SetLevelInfo(int _mainLevel, int _subLevel)
	{
		SubLevel subLevel = null;
		foreach(MainLevel main_level in LevelDataManager.Instance.mainLevels)
		{
			if(main_level.requirement == _mainLevel)
			{
				foreach(SubLevel sub_level in main_level.subLevels)
				{
					if(sub_level.requirement == _subLevel)
					{
						subLevel = sub_level;
						break;
					}
				}
			}
			if (subLevel != null)
			{
				break;
			}
		}
		if (subLevel != null)
		{
			UIPositionHelpUtil.ReplaceFont (levelName);
			levelName.text = subLevel.name;
			string leveResourceName = LevelDataManager.Instance.GetSubLevel(_mainLevel,_subLevel).resource;
			if (UserCustomData.Instance.ratingsDictionary.ContainsKey(leveResourceName))
			{
				int numStar = int.Parse(UserCustomData.Instance.ratingsDictionary[leveResourceName].ToString());
				for(int i = 0;i < numStar ;i++)
				{
					stars[i].SetActive(true);
				}
			}
		}
	}
}
