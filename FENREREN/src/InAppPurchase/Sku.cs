/*
 * Parses a SKU package into lists of asset and currency products, where each list entry is a
 * dictionary holding a name and a count.
 */
using System;
using System.Collections.Generic;

namespace FENREREN.InAppPurchase
{
	public class Sku 
	{
		public List<Product> Assets;
		public List<Product> Currencies;
		public string Id;

		public Sku(string sku, Dictionary<string, object> package)
		{
			this.Id = sku;
			// A missing "assets" key leaves Assets null rather than empty, and ToString treats a
			// null list as empty.
			if (package.ContainsKey("assets")) 
			{
				this.Assets = new List<Product>();
				List<object> assets = package["assets"] as List<object>;
				for (int i = 0; i < assets.Count; i++) {
					Dictionary<string, object> asset = assets [i] as Dictionary<string, object>;
					// A name that is not a string becomes null; a missing "count" key throws, and
					// Convert.ToInt32 parses boxed numbers or numeric strings.
					this.Assets.Add (new Product(asset["name"] as string, Convert.ToInt32(asset["count"])));
				}
			}

			if (package.ContainsKey("currencies")) 
			{
				this.Currencies = new List<Product>();
				List<object> currencies = package["currencies"] as List<object>;
				for (int i = 0; i < currencies.Count; i++) {
					Dictionary<string, object> currency = currencies [i] as Dictionary<string, object>;
					this.Currencies.Add (new Product(currency["name"] as string, Convert.ToInt32(currency["count"])));
				}
			}
		}

		public override string ToString()
		{
			string assets = string.Empty;
			if (this.Assets != null) {
				for (int i = 0; i < this.Assets.Count; i++) {
					assets += this.Assets [i].ToString () + "\n";
				}
			}
			string currencies = string.Empty;
			if (this.Currencies != null) {
				for (int i = 0; i < this.Currencies.Count; i++) {
					currencies += this.Currencies [i].ToString () + "\n";
				}
			}
			// Each product's text ends with a newline, so two assets give two lines inside Assets.
			return string.Format("[Sku: \n\t\t\tId={0}, \n\t\t\tAssets={1}, \n\t\t\tCurrencies={2}]", Id, assets, currencies);		
		}

	}
}
