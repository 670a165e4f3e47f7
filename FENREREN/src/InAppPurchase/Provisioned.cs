/*
 * Copies the "entitlements" and "currencies" lists from a package dictionary into lists of
 * dictionaries, keeping entry order. A list stays null when its key is absent, so an absent key
 * can be told apart from an empty list.
 */
using System.Collections.Generic;

namespace FENREREN.InAppPurchase 
{
	public class Provisioned
	{
		public List<Dictionary<string, object>> Entitlements;

		public List<Dictionary<string, object>> Currencies;

		public Provisioned(Dictionary<string, object> package) 
		{
			if (package.ContainsKey ("entitlements")) 
			{
				Entitlements = new List<Dictionary<string, object>> ();

				List<object> entitlements = package ["entitlements"] as List<object>;
				for (var i = 0; i < entitlements.Count; i++) 
				{	
					// An entry that is not a dictionary is added as null, not skipped.
					Entitlements.Add (entitlements [i] as Dictionary<string, object>);
				}
			}

			if (package.ContainsKey ("currencies")) 
			{
				Currencies = new List<Dictionary<string, object>> ();
				List<object> currencies = package ["currencies"] as List<object>;
				for (var i = 0; i < currencies.Count; i++) 
				{	
					Currencies.Add (currencies [i] as Dictionary<string, object>);
				}
			}
		}
	}
}
