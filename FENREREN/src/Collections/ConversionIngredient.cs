/*
 * Read-only records parsed from a resource dictionary: ConversionAsset holds an ingredient id, a
 * count and criteria, and ConversionCurrency holds a currency type id and an amount. Their
 * constructors are private, so only the internal Create factories can build them.
 */
using System.Collections.Generic;

namespace FENREREN.Collections {
	public class ConversionAsset {
		private ConversionAsset() {}
		public string Id {get; private set;}
		public long Count {get; private set;}
		public string Criteria {get; private set;}
		
		// store all incoming values by default
		internal static ConversionAsset Create(Dictionary<string, object> resource) {
			ConversionAsset ingredient = new ConversionAsset();

			// Direct casts: a missing key throws KeyNotFoundException, and a value of another
			// type, such as an int instead of a long, throws InvalidCastException.
			ingredient.Id = (string)resource["ingredientId"];
			ingredient.Count = (long)resource["count"];
			ingredient.Criteria = (string)resource["criteria"];

			return ingredient;
		}
		
		public override string ToString()
		{
			return string.Format("[ConversionAssetIngredient: Id={0}, Count={1}, Criteria={2}]"
				, Id, Count, Criteria);
		}
	}
	
	public class ConversionCurrency {
		private ConversionCurrency() {}
		public string CurrencyTypeId {get; private set;}
		public long Amount {get; private set;}
		
		internal static ConversionCurrency Create(Dictionary<string, object> resource) {
			ConversionCurrency currency = new ConversionCurrency();
			
			currency.CurrencyTypeId = (string)resource["currencyTypeId"];
			// Amount is read from the "count" key, the same key name the asset ingredient uses.
			currency.Amount = (long)resource["count"];

			return currency;
		}
		
		public override string ToString()
		{
			return string.Format("[ConversionCurrencyIngredient: CurrencyTypeId={0}, Count={1}]"
				, CurrencyTypeId, Amount);
		}
	}



}
