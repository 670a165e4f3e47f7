/*
 * Describes a rule for exchanging a number of units into units of a target currency, read from a
 * parsed dictionary; Equal compares two rules field by field.
 */
using System;
using System.Collections.Generic;

namespace FENREREN.Core
{
	/// <summary>
	/// Represents a Currency Exchange rule.
	/// </summary>
  	[Serializable]
	public class ExchangeRules
  	{
		internal ExchangeRules (Dictionary<string, object> rules)
		{
			// A value that is not a string makes this cast throw InvalidCastException.
			ToCurrencyId = (string)rules["toCurrencyId"];
			FromUnits = Convert.ToInt32(rules["fromUnits"]);
			ToUnits = Convert.ToInt32(rules["toUnits"]);
		}

		public string ToCurrencyId { get; internal set; }

		public int FromUnits { get; internal set; }

		public int ToUnits { get; internal set; }

		internal bool Equal (ExchangeRules rule)
		{
			// ToCurrencyId on this instance must be non-null, and so must rule, or this comparison
			// throws.
			if (this.ToCurrencyId.Equals (rule.ToCurrencyId) && 
				this.FromUnits == rule.FromUnits && 
				this.ToUnits == rule.ToUnits) {
				return true;
			}
			return false;
		}

		public override string ToString ()
		{
			return string.Format ("[ExchangeRules: \n\t\t\t\tToCurrencyId={0}, \n\t\t\t\tFromUnits={1}, \n\t\t\t\tToUnits={2}]", ToCurrencyId, FromUnits, ToUnits);
		}

	}

}
