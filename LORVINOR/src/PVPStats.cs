/*
 * Holds a player's PVP rank, Elo rating and results. The values are read from a dictionary, and
 * UpdatePVPRating changes the rating after a match.
 */
using System.Collections.Generic;
using UnityEngine;

using LORVINOR.Base;

public class PVPStats
{
	public static int DEFAULT_RANK = 1;
	public static int DEFAULT_RATING = 1000;

	public int rank;

	public int rating;

	public int wins;
	
	public int losses;
	
	public int ties;

	public int winStreak;

	public PVPStats()
	{
		rank = DEFAULT_RANK;
		rating = DEFAULT_RATING;
		
		winStreak = 0;
		wins = 0;
		losses = 0;
		ties = 0;

        DLog.Log("PVP STATS NEW: " + rating + " " + wins + " " + losses + " " + ties, DLogColor.GREEN);
	}

	public PVPStats(Dictionary<string, object> obj)
	{
		rank = DEFAULT_RANK;
		rating = DEFAULT_RATING;

		winStreak = 0;
		wins = 0;
		losses = 0;
		ties = 0;

		// Missing keys keep their defaults; present values go through ToString and int.Parse, so a
		// non-integer value throws.
		if (obj.ContainsKey("pvp_rank"))
		{
			rank = int.Parse(obj["pvp_rank"].ToString());
		}

		if (obj.ContainsKey("pvp_rating"))
		{
			rating = int.Parse(obj["pvp_rating"].ToString());
		}

		if (obj.ContainsKey("pvp_wins"))
		{
			wins = int.Parse(obj["pvp_wins"].ToString());
		}

		if (obj.ContainsKey("pvp_losses"))
		{
			losses = int.Parse(obj["pvp_losses"].ToString());
		}

		if (obj.ContainsKey("pvp_ties"))
		{
			ties = int.Parse(obj["pvp_ties"].ToString());
		}
		
		if (obj.ContainsKey("pvp_streak"))
		{
			winStreak = int.Parse(obj["pvp_streak"].ToString());
		}

        DLog.Log("PVP STATS: " + rating + " " + wins + " " + losses + " " + ties + " " + winStreak, DLogColor.GREEN);
    }

	///////////////////////////////////////////////////////////////////////////
	// Updates the Elo Rating of Player 1
	//
	// playerScore:  0 = loss, 1 = win, 0.5 = tie
	///////////////////////////////////////////////////////////////////////////
	public void UpdatePVPRating(float playerScore, int opponentRating)
	{
		float exponent = (float)rating / 400.0f;
		float exponent2 = (float)opponentRating / 400.0f;

		// Expected score for this player: equal ratings of 1000 give 10^2.5/(10^2.5+10^2.5) = 0.5.
		float ratio = Mathf.Pow(10.0f, exponent) / (Mathf.Pow(10.0f, exponent) + Mathf.Pow(10.0f, exponent2));

		float k = float.Parse(LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_elo_constant").ToString());

		if (playerScore == 1)
		{
			float win_base = float.Parse(LORVINOR.Base.Singleton<ConfigDataManager>.Instance.GetConfigValue("pvp_elo_base_win").ToString());
			// A win adds the configured base bonus on top. With k of 32 and a ratio of 0.5, a win
			// adds win_base + 16 and a loss subtracts 16, with the cast truncating toward zero.
			rating += (int)(win_base + (k * (playerScore - ratio)));
		}
		else
		{
			rating += (int)(k * (playerScore - ratio));
		}

		// The rating never drops below 500.
		if (rating < 500)
		{
			rating = 500;
		}
	}

}
