/*
 * Holds a currency's lower and upper integer bounds, read from a parsed dictionary and printed by
 * ToString.
 */
using System;
using System.Collections.Generic;

namespace FENREREN.Core
{
	/// <summary>
	/// Define the bound of a currency
	/// </summary>
  	[Serializable]
	public class Bounds
  	{
		internal Bounds (Dictionary<string, object> currencyBound)
		{
			// Convert.ToInt32 accepts any boxed numeric type or numeric string, and a missing
			// "lower" or "upper" key throws KeyNotFoundException.
			Lower = Convert.ToInt32(currencyBound["lower"]);
			Upper = Convert.ToInt32(currencyBound["upper"]);
		}

		public int Lower { get; internal set; }

		public int Upper { get; internal set; }

		public override string ToString ()
		{
			return string.Format ("[Bounds: \n\t\t\t\tLower={0}, \n\t\t\t\tUpper={1}]", Lower, Upper);
		}

	}
}
