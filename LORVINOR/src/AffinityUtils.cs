/*
 * Compares two affinities by how far apart their enum values are, as positions on a cycle. Equal
 * values give Same, and values one step apart give Weak or Strong.
 */
using UnityEngine;

public class AffinityUtils{

	public static AffinityResult Compare(Affinity a1, Affinity a2)
	{
		int diff = (int)a1 - (int)a2;
		if (diff == 0)
		{
			return AffinityResult.Same;
		}
		else if (diff == 1 || diff == -(System.Enum.GetNames(typeof(Affinity)).Length - 1))
		{
			// The second test wraps the cycle: with N names, the first value against the last
			// gives a diff of -(N-1).
			return AffinityResult.WeakAgainst;
		}
		else if (diff == -1 || diff == System.Enum.GetNames(typeof(Affinity)).Length - 1 )
		{
			return AffinityResult.StrongAgainst;
		}
		else
		{
			return AffinityResult.Neutral;
		}
	}

}
