using System.Collections.Generic;
using FENREREN.Core;
using System.Text;
using FENREREN.Core.Utils;

namespace FENREREN.Collections
{
    /// <summary>
    /// A single possible result of a formula. Weight is its relative share when the outcome is
    /// picked.
    /// </summary>
    public class ConversionOutcome : FENRERENSerializableData
    {
		internal ConversionOutcome(Dictionary<string, object> resource)
		{
			this.Name = (string)resource ["name"];
			// The weight must arrive boxed as a long; an int or a double throws
			// InvalidCastException.
			this.Weight = (long)resource ["weight"];

			// Every list starts empty so that callers never see null, even when the keys are
			// absent.
			Added = new List<AddedEntitlement> ();
			Consumed = new List<string> ();
			Updated = new List<UpdatedEntitlement> ();

			if(resource.ContainsKey("entitlements")) {
				var entitlements = (Dictionary<string, object>)resource["entitlements"];
				if (entitlements.ContainsKey("added") && entitlements["added"] != null) {
					var addedEntitlements = entitlements["added"] as List<object>;
					foreach (var addedEntitlement in addedEntitlements)
					{
						var newEntitlement = new AddedEntitlement((Dictionary<string, object>)addedEntitlement);
						Added.Add(newEntitlement);
					}
				}
				if (entitlements.ContainsKey("consumed")) {
					// A present but null "consumed" value throws here, unlike "added" and
					// "updated", which check for null.
					this.Consumed = (entitlements["consumed"] as List<object>).ConvertAll (x => x.ToString());
				}
				if (entitlements.ContainsKey("updated") && entitlements["updated"] != null) {
					var updatedEntitlements = entitlements["updated"] as List<object>;
					foreach (object updatedEntitlement in updatedEntitlements) 
					{
						var newEntitlement = (Dictionary<string, object>)updatedEntitlement;
						UpdatedEntitlement updated = new UpdatedEntitlement(newEntitlement);
						Updated.Add(updated);
					}
				}
			}

			Currencies = new List<ConversionCurrency> ();
			if (resource.ContainsKey ("currencies")) {
				var currencies = resource ["currencies"] as List<object>;
				foreach (var newCurrency in currencies) {
					Currencies.Add (ConversionCurrency.Create ((Dictionary<string, object>)newCurrency));
				}
			}
		}

		/// <summary>
		/// Gets the name of this outcome.
		/// </summary>
		/// <value>The name.</value>
        public string Name { get; private set; }

		/// <summary>
		/// Gets the weight of this outcome.
		/// </summary>
		/// <value>The weight.</value>
		public long Weight { get; private set; }

		/// <summary>
		/// Gets the entitlements that were added as part of this outcome.
		/// </summary>
		/// <value>The added entitlements.</value>
		public List<AddedEntitlement> Added { get; private set; }

		/// <summary>
		/// Gets the entitlements that were consumed as part of this outcome.
		/// </summary>
		/// <value>The consumed entitlements.</value>
		public List<string> Consumed { get; private set; }

		/// <summary>
		/// Gets the entitlements that were updated as part of this outcome.
		/// </summary>
		/// <value>The updated entitlements.</value>
		public List<UpdatedEntitlement> Updated { get; private set; }

		/// <summary>
		/// Gets the currencies that were updated as part of this outcome.
		/// </summary>
		/// <value>The currencies.</value>
		public List<ConversionCurrency> Currencies { get; private set; }

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("CONVERSION OUTCOME:");
			builder.AppendFormat("Name={0},\n", this.Name);
			builder.AppendFormat("Weight={0},\n", this.Weight);
			builder.AppendFormat("Added={0},\n", Util.Print(this.Added));
			builder.AppendFormat("Consumed={0},\n", Util.Print(this.Consumed));
			builder.AppendFormat("Updated={0},\n", Util.Print(this.Updated));
			builder.AppendFormat("Currencies={0}", Util.Print(this.Currencies));
			return builder.ToString();
		}

		/// <summary>
		/// Describes an asset to be granted. Missing keys leave AssetName and Custom null and Count
		/// 0.
		/// </summary>
		public class AddedEntitlement : FENRERENSerializableData
		{
			internal AddedEntitlement(Dictionary<string, object> resource)
			{
				if (resource != null) {
					if (resource.ContainsKey ("assetName")) {
						this.AssetName = (string)resource ["assetName"];
					}

					if (resource.ContainsKey ("count")) {
						this.Count = (long)resource ["count"];
					}

					if (resource.ContainsKey ("custom")) {
						this.Custom = (Dictionary<string, object>)resource ["custom"];
					}
				}
			}

			/// <summary>
			/// Gets the name of the asset being added to this profile's entitlements.
			/// </summary>
			/// <value>The name of the asset.</value>
			public string AssetName { get; private set; }

			/// <summary>
			/// Gets the count of the asset being added to this profile's entitlements.
			/// </summary>
			/// <value>The count.</value>
			public long Count { get; private set; }

			/// <summary>
			/// Gets the metadata of the entitlement being added to this profile's entitlements.
			/// </summary>
			/// <value>The custom data.</value>
			public Dictionary<string, object> Custom { get; private set; }

		    public override string ToString()
			{
				return string.Format("[PendingNewEntitlement: AssetName={0}, Count={1}, Custom={2}]", AssetName, Count, Util.Print(Custom));
			}
		}

		/// <summary>
		/// Identifies an existing ingredient by Id, together with the custom data to write onto it.
		/// Missing keys leave both null.
		/// </summary>
		public class UpdatedEntitlement : FENRERENSerializableData
		{
			internal UpdatedEntitlement(Dictionary<string, object> resource)
			{
				if (resource != null) {
					if (resource.ContainsKey("ingredientId")) {
						this.IngredientId = (string)resource["ingredientId"];
					}

					if (resource.ContainsKey("custom")) {
						this.Custom = (Dictionary<string, object>)resource["custom"];
					}
				}
			}

			/// <summary>
			/// Gets the identifier of the ingredient being exchanged.
			/// </summary>
			/// <value>The ingredient identifier.</value>
			public string IngredientId { get; private set; }

			/// <summary>
			/// Gets the metadata of the entitlement being added to this profile's entitlements.
			/// </summary>
			/// <value>The custom data.</value>
			public Dictionary<string, object> Custom { get; private set; }

			public override string ToString()
			{
				return string.Format("[PendingUpdatedEntitlement: IngredientId={0}, Custom={1}]", IngredientId, Util.Print(Custom));
			}
		}
    }
}
