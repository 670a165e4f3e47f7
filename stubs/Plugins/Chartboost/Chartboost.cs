// Stand-in for the Chartboost Unity plug-in (behind the game's ChartBoostService): ads can't be had
// here, so the start is logged and no ad is shown.
using UnityEngine;

public static class Chartboost
{
	public static void Init(string appId, string appSignature)
	{
		Debug.Log("Chartboost (stand-in): start " + appId);
	}
}
