/*
 * Abstract base for currency definitions built from a string-keyed dictionary. Every key except
 * "exchangeRules" is read with the indexer, so a missing one throws KeyNotFoundException. The
 * "bounds" list and the optional "exchangeRules" list become Bounds and ExchangeRules objects, one
 * per entry. ToString prints the id, name, active flag and both lists in indented form through the
 * two Print helpers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FENREREN.Core
{
	[Serializable()]
	public abstract class BaseCurrency : FENRERENSerializableData
	{
		private BaseCurrency()
		{
		}

		internal BaseCurrency(Dictionary<string, object> currency)
		{
			// "_id" holds a nested dictionary, and the id string sits under its "$oid" key.
			var idDictionary = currency["_id"] as Dictionary<string, object>;
			Id = (string)idDictionary["$oid"];
			Name = (string)currency["name"];
			AppId = (string)currency["appId"];
			DeveloperId = (string)currency["developerId"];
			// Convert.ToBoolean accepts either a bool or a string such as "true", so these flags
			// may arrive in either form.
			Active = Convert.ToBoolean(currency["active"]);
			Platform = (currency["platform"] as List<object>).ConvertAll(x => { return (string)x; });
			CanServerEdit = Convert.ToBoolean(currency["canServerEdit"]);
			CanClientEdit = Convert.ToBoolean(currency["canClientEdit"]);
			this.Bounds = (currency["bounds"] as List<object>).ConvertAll(x =>
			{ 
				return new Bounds(x as Dictionary<string, object>); 
			});


			// Without this key, ExchangeRules stays null, and PrintExchangeRules allows for that.
			if (currency.ContainsKey("exchangeRules"))
			{
				this.ExchangeRules = (currency["exchangeRules"] as List<object>).ConvertAll(x =>
				{ 
					return new ExchangeRules(x as Dictionary<string, object>); 
				});
			}
		}

		internal BaseCurrency(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			
		}


		public String Id { get; set; }

		public String Name { get; set; }

		internal String AppId { get; set; }

		internal String DeveloperId { get; set; }

		public Boolean Active { get; set; }

		internal List<String> Platform { get; set; }

		internal Boolean CanServerEdit { get; set; }

		internal Boolean CanClientEdit { get; set; }

		public List<Bounds> Bounds{ get; set; }

		public List<ExchangeRules> ExchangeRules { get; set; }

		public override String ToString()
		{
			return String.Format("[\n\t\t\tId={0}, \n\t\t\tName={1}, \n\t\t\tActive={2}, \n\t\t\tBounds={3}, \n\t\t\tExchangeRules={4}]", 
				Id, Name, Active, PrintBounds(), PrintExchangeRules());
		}

		private string PrintBounds()
		{
			var printString = string.Empty;
			foreach (var bound in this.Bounds)
			{
				printString += "\n\t\t\t\t{" + bound.ToString() + "\n\t\t\t\t}";
			}
			return printString;
		}

		private string PrintExchangeRules()
		{
			var printString = string.Empty;
			// Returns empty text here so that ToString still succeeds when the source had no
			// rules.
			if (this.ExchangeRules == null)
				return printString;
			foreach (var rule in this.ExchangeRules)
			{
				printString += "\n\t\t\t\t{" + rule.ToString() + "\n\t\t\t\t}";
			}
			return printString;
		}

		protected void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
