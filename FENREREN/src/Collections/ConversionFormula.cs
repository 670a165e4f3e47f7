using System;
using System.Collections.Generic;
using System.Text;
using FENREREN.Core;
using FENREREN.Core.Configuration;
using FENREREN.Core.Utils;

namespace FENREREN.Collections
{
	/// <summary>
	/// A published conversion recipe that turns asset and currency ingredients into weighted
	/// outcomes. The client keeps it in a store shared through CollectionManager.
	/// </summary>
	public class ConversionFormula : FENRERENModel
	{
		internal ConversionFormula(Dictionary<string, object> dictionary) : base (dictionary)
		{
		}

		/// <summary>
		/// Gets the name of this object.
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the tags of this object.
		/// </summary>
		/// <value>The tags.</value>
		public List<string> Tags { get; private set; }

		/// <summary>
		/// Gets the asset based ingredients for this formula.
		/// </summary>
		/// <value>The asset ingredients.</value>
		public List<ConversionAsset> AssetIngredients { get; private set; }

		/// <summary>
		/// Gets the currency based ingredients for this formula.
		/// </summary>
		/// <value>The currency ingredients.</value>
		public List<ConversionCurrency> CurrencyIngredients { get; private set; }

		/// <summary>
		/// Gets the potential outcomes of this formula.
		/// </summary>
		/// <value>The outcomes.</value>
		public List<ConversionOutcome> Outcomes { get; private set; }
				
		/// <summary>
		/// Gets a value indicating whether this formula is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public bool Enabled { get; private set; }

		/// <summary>
		/// Gets the timestamp of the last Formulas object modification - either update or creation. 
		/// Allows developers to check to see if they need to re-pull formulas when the app is foregrounded after being in the background.
		/// </summary>
		/// <param name="callback">
		/// date - An instance of <see cref="System.Nullable"><see cref="System.DateTime"/></see>, without exceptions. Null if there is an error.
		/// error - An instance of <see cref="FENREREN.Core.FENRERENError"/>, if an error occurred, null otherwise.
		/// </param> 
		public static void GetLastUpdatedTime (Action<DateTime?, FENRERENError> callback)
		{
			FENREREN.Core.Configuration.Version.GetLastUpdatedTime("formulas", callback);
		} 

		/// <summary>
		/// Gets all of the published conversion formulas. 
		/// </summary>
		/// <param name="callback">
		/// formulas - An instance of <see cref="System.Collections.Generic.List"><see cref="ConversionFormula"/></see>.
		/// error - An instance of <see cref="FENREREN.Core.FENRERENError"/>, if an error occurred, null otherwise.
		/// </param>
		public static void GetAll(Action<List<ConversionFormula>,FENRERENError> callback) 
		{
			// All formulas are refetched when any of the following holds: the store is empty, no
			// fetch time is recorded, the version check failed, or the server time is newer than
			// the recorded one. Otherwise the cached store is returned without a request.
			GetLastUpdatedTime(delegate (DateTime? lastRefreshTime, FENRERENError refreshError) 
			{
				DateTime? lastUpdatedTime = CollectionManager.Instance.FormualsLastUpdatedTime;
				if (lastUpdatedTime == null || CollectionManager.Instance.FormualsStoreById.Count == 0 || refreshError != null || lastRefreshTime == null || DateTime.Compare (lastRefreshTime.Value, lastUpdatedTime.Value) > 0) {
					PageIterator<ConversionFormula> iterator = GetPageIterator(500);
					List<ConversionFormula> formulas = new List<ConversionFormula> ();
					GetAllHelper(iterator, formulas, delegate(List<ConversionFormula> getAllFormulas, FENRERENError getAllError) 
					{
						if (getAllError == null) {
							// The new version time is recorded only after a full successful walk,
							// so a partial fetch will be retried next time.
							CollectionManager.Instance.UpdateFormualsLastUpdatedTime (lastRefreshTime);
						}

						// The callback reads the shared store, not the freshly paged list. This
						// relies on the paging updating that store.
						List<ConversionFormula> list = new List<ConversionFormula>(GetAllCachedById().Values);
						if (callback != null) {
							callback(list, getAllError);
						}
					});
				}
				else if (callback != null) {
					// This path also passes refreshError through. It is always null here, since a
					// failed version check takes the refetch branch.
					callback(new List<ConversionFormula>(GetAllCachedById().Values), refreshError);
				}
			});
		}

		private static void GetAllHelper(PageIterator<ConversionFormula> iterator, List<ConversionFormula> formulas, Action<List<ConversionFormula>, FENRERENError> callback)
		{
			iterator.MoveNext (delegate(List<ConversionFormula> formulaData, FENRERENError error) 
			{
				if (error == null) {
					foreach (ConversionFormula formula in formulaData) {
						formulas.Add (formula);
					}
					GetAllHelper(iterator, formulas, callback);
				}
				else
				{
					// As with entitlements, MAX_NUMBER_OF_ITEMS_REACHED marks the end of the pages
					// and counts as success.
					if (error.Messages != null && error.Messages.Count > 0 && error.Messages[0].Equals(FENRERENError.MAX_NUMBER_OF_ITEMS_REACHED)) {
						error = null;
					}
					if (callback != null) {
						callback(formulas, error);
					}
				}
			});
		}

		/// <summary>
		/// Gets a specific conversion formula.
		/// </summary>
		/// <param name="id">Conversion formula Id. Cannot be null.</param>
		/// <param name="callback">
		/// formulas - An instance of <see cref="ConversionFormula"/>.
		/// error - An instance of <see cref="FENREREN.Core.FENRERENError"/>, if an error occurred, null otherwise.
		/// </param>
		public static void GetById(string id, Action<ConversionFormula,FENRERENError> callback) 
		{
			if (id == null) {
				throw new ArgumentNullException ("id");
			}

			// Lookup by Id goes through GetAll, so it may refetch every formula. The result is
			// null when the Id is unknown or on error.
			GetAll (delegate (List<ConversionFormula> allEvents, FENRERENError error) {
				if (callback != null) {
					callback (error != null ? null : GetCachedById(id), error);
				}
			});
		}

		/// <summary>
		/// Retrieve a conversion formula that was previously retrieved.
		/// </summary>
		/// <param name="formulaId">Formula identifier.</param>
		/// <returns>
		/// result - locally saved conversion formula/null if a formula with formulaId is not found.
		/// </returns>
		public static ConversionFormula GetCachedById(string formulaId)
		{
			if (formulaId == null) {
				throw new ArgumentNullException ("formulaId");
			}

			if (CollectionManager.Instance.FormualsStoreById.ContainsKey(formulaId)) {
				return CollectionManager.Instance.FormualsStoreById [formulaId];
			}
			return null;
		}

		/// <summary>
		/// Retrieve all conversion formulas that were already retrieved.
		/// </summary>
		/// <returns>
		/// result - Dictionary containing all locally saved conversion formulas/error message if operation failed.
		/// </returns>
		public static Dictionary<string, ConversionFormula> GetAllCachedById()
		{
			Dictionary<string, ConversionFormula> copy = new Dictionary<string, ConversionFormula> (CollectionManager.Instance.FormualsStoreById);
			return copy;
		}

		/// <summary>
		/// Gets a dateless paginator for the conversion formulas you own.
		/// </summary>
		/// <param name="itemsPerPage">Items per page.</param>
		/// <returns>Paginated list</returns>
		public static PageIterator<ConversionFormula> GetPageIterator(int itemsPerPage) 
		{
			return new PageIterator<ConversionFormula> (itemsPerPage, new FormulasPaginator());
		}

		/// <summary>
		/// The "name", "tags", "ingredients", "outcomes" and "enabled" keys are required, and a
		/// missing one throws. Within ingredients, "entitlements" and "currencies" may be absent,
		/// which leaves the lists empty.
		/// </summary>
		internal override void Initialize(Dictionary<string, object> resource)
		{
			base.Initialize (resource);
			Name = (string)resource ["name"];
			Tags = (resource ["tags"] as List<object>).ConvertAll(x => x.ToString());

			var ingredients = resource ["ingredients"] as Dictionary<string, object>;
			this.AssetIngredients = new List<ConversionAsset> ();
			if (ingredients.ContainsKey ("entitlements")) {
				var entitlementIngredients = ingredients["entitlements"] as List<object>;
				foreach(var entitlementIngredient in entitlementIngredients) {
					var entitlement = ConversionAsset.Create((Dictionary<string, object>)entitlementIngredient);
					AssetIngredients.Add (entitlement);
				}
			}
			this.CurrencyIngredients = new List<ConversionCurrency> ();
			if (ingredients.ContainsKey ("currencies")) {
				var currencyIngredients = ingredients["currencies"] as List<object>;
				foreach(var currencyIngredient in currencyIngredients) {
					var currency = ConversionCurrency.Create((Dictionary<string, object>)currencyIngredient);
					CurrencyIngredients.Add (currency);
				}
			}

			this.Outcomes = new List<ConversionOutcome> ();
			var outcomes = resource ["outcomes"] as List<object>;
			foreach (var outcome in outcomes) {
				ConversionOutcome conversionOutcome = new ConversionOutcome((Dictionary<string, object>)outcome);
				Outcomes.Add (conversionOutcome);
			}

			Enabled = (bool)resource ["enabled"];
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("CONVERSION FORMULA:");
			builder.AppendLine(base.ToString() + ",");
			builder.AppendFormat("Name={0},\n", this.Name);
			builder.AppendFormat("Tags={0},\n", Util.Print(this.Tags));
			builder.AppendFormat("AssetIngredients={0},\n", Util.Print(this.AssetIngredients));
			builder.AppendFormat("CurrencyIngredients={0},\n", Util.Print(this.CurrencyIngredients));
			builder.AppendFormat("Outcomes={0},\n", Util.Print(this.Outcomes));
			builder.AppendFormat("Enabled={0}", this.Enabled);
			return builder.ToString();
		}
	}

}
