using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Utils;
using FENREREN.Core.Configuration;
using FENREREN.Core.Storage;

namespace FENREREN.Gachas
{
	/// <summary>
	/// Model for one purchasable gacha input, filled from a server resource dictionary; absent keys
	/// leave the property at its default.
	/// </summary>
	public class GachaInput : FENRERENModel
	{
		public string Sku {get;private set;}
		public string Description {get;private set;}
		public int Unit {get;private set;}
		public Boolean Enable {get;private set;}
		public GachaInputPrice Price {get;private set;}
		
		internal GachaInput(Dictionary<string,object> resultInfo) : base(resultInfo){}
		
		internal override void Initialize (Dictionary<string, object> resource)
		{
			base.Initialize (resource);
			// Each key is optional. A missing "unit" leaves Unit at 0 and a missing "enable"
			// leaves Enable false.
			if(resource.ContainsKey("sku")){
				Sku = (string)resource["sku"];
			}
			if(resource.ContainsKey("description")){
				Description = (string)resource["description"];
			}
			if(resource.ContainsKey("unit")){
				// Convert is used rather than a cast because decoded numbers may arrive as long or
				// double, not int.
				Unit = Convert.ToInt32(resource["unit"]);
			}
			if(resource.ContainsKey("enable")){
				Enable = Convert.ToBoolean(resource["enable"]);
			}
			if(resource.ContainsKey("price")){
				// A "price" value that is not a dictionary is passed on as null.
				Price = new GachaInputPrice(resource["price"] as Dictionary<string,object>);
			}
		}

		/// <summary>
		/// Gets the last time the products were updated.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetLastUpdatedTime(Action<DateTime?, FENRERENError> callback){
			// The "products" timestamp is the one GetAll compares against the local
			// GachaInputLastUpdatedTime.
			FENREREN.Core.Configuration.Version.GetLastUpdatedTime("products", callback);
		}

		/// <summary>
		/// The gacha input store, a dictionary with the 'id' as a key, and the gacha input as the value
		/// </summary>
		/// <returns>The input store.</returns>
		internal static Dictionary<string,GachaInput> GachaInputStore
		{
			get
			{
				// Reads and writes go to the shared manager singleton, so every caller sees the
				// same cache.
				return GachasManager.Instance.GachaInputStoreBySku;
			}
			private set
			{
				GachasManager.Instance.GachaInputStoreBySku = value;
			}
		}

		/// <summary>
		/// Create a gacha input
		/// </summary>
		/// <returns>The product.</returns>
		/// <param name="resultInfo">The resource dictionary</param>
		internal static GachaInput CreateProduct(Dictionary<string,object> resultInfo){
			GachaInput ret = new GachaInput(resultInfo);
			return ret;
		}

		/// <summary>
		/// Create multiple gacha inputs.
		/// </summary>
		/// <returns>The resources.</returns>
		/// <param name="resources">Resource dictionary.</param>
		internal static List<GachaInput> CreateMultiple(List<Dictionary<string, object>> resources)
		{
			var ret = new List<GachaInput>();
			if(resources != null){
				foreach(var resource in resources){
					ret.Add(CreateProduct(resource));
				}
			}
			return ret;
		}

		/// <summary>
		/// Gets all cached gacha inputs by sku. Gets only the ones that happen to be on the cache, it does not attempt to communicate with the server.
		/// </summary>
		/// <returns>The all cached by sku.</returns>
		public static Dictionary<string,GachaInput> GetAllCachedBySku(){
			// Returns a copy, so callers can change the result without altering the cache.
			Dictionary<string,GachaInput> gachaInputsBySku = new Dictionary<string, GachaInput> (GachasManager.Instance.GachaInputStoreBySku);
			return gachaInputsBySku;
		}

		/// <summary>
		/// Gets all cached gacha inputs by id. Gets only the ones that happen to be on the cache, it does not attempt to communicate with the server.
		/// </summary>
		/// <returns>The all cached gacha inputs by id.</returns>
		public static Dictionary<string,GachaInput> GetAllCachedById(){
			Dictionary<string,GachaInput> gachaInputsBySku = new Dictionary<string, GachaInput> (GachasManager.Instance.GachaInputStoreById);
			return gachaInputsBySku;
		}

		/// <summary>
		/// Gets the gacha input on the cache with the specified sku. Gets only the ones that happen to be on the cache, it does not attempt to communicate with the server.
		/// </summary>
		/// <returns>The cached by sku.</returns>
		/// <param name="sku">Sku.</param>
		public static GachaInput GetCachedBySku(string sku){
			if(sku == null){
				throw new ArgumentNullException("sku");
			}
			// A sku that is not cached gives null, not an exception.
			if(GachasManager.Instance.GachaInputStoreBySku.ContainsKey(sku)){
				return GachasManager.Instance.GachaInputStoreBySku[sku];
			}
			return null;
		}

		/// <summary>
		/// Gets the gacha input on the cache with the specified id. Gets only the ones that happen to be on the cache, it does not attempt to communicate with the server.
		/// </summary>
		/// <returns>The cached by id.</returns>
		/// <param name="id">Identifier.</param>
		public static GachaInput GetCachedById(string id){
			if(id == null){
				throw new ArgumentNullException("id");
			}
			// A missing id gives null. A null id throws before the lookup.
			if(GachasManager.Instance.GachaInputStoreById.ContainsKey(id)){
				return GachasManager.Instance.GachaInputStoreById[id];
			}
			return null;
		}


		/// <summary>
		/// Gets the gacha input with the specified 'gachaInputId'
		/// <para>Extracts the gacha input from the server if:</para>
		/// <para>
		/// - The products information is not present on the cache
		/// - There is an available product information on the server that is more recent that the product information in the cache
		/// </para>
		/// <para>If none of these conditions is verified, Extracts it from the cache</para>
		/// </summary>
		/// <param name="gachaInputId">The gacha input Id.</param>
		/// <param name="callback">Callback.</param>
		public static void GetById(string gachaInputId, Action<GachaInput,FENRERENError> callback){
			if(gachaInputId == null){
				throw new ArgumentNullException();
			}
			// Goes through GetAll so that a stale or empty cache is refreshed first. The item is
			// then read from the cache.
			GetAll((allGachaInputs, error) =>{
				if(callback != null){
					// On error the result is null even if a cached copy exists.
					callback(error != null ? null : GetCachedById(gachaInputId), error);
				}
			});
		}

		/// <summary>
		/// Gets the gachaInput with the specified sku
		/// <para>Extracts the gachaInput from the server if:</para>
		/// <para>
		/// - The gachaInput information is not present on the cache
		/// - There is an available gachaInput information on the server that is more recent that the gachaInput information in the cache
		/// </para>
		/// <para>If none of these conditions is verified, Extracts it from the cache</para>
		/// </summary>
		/// <param name="sku">The gachaInput sku.</param>
		/// <param name="callback">Callback.</param>
		public static void GetBySku(string sku, Action<GachaInput,FENRERENError> callback){
			if(sku == null){
				throw new ArgumentNullException();
			}
			GetAll((allGachaInputs, error) =>{
				if(callback != null){
					// Same as GetById: null on error, otherwise a cache lookup that may still be
					// null.
					callback(error != null ? null : GetCachedBySku(sku), error);
				}
			});
		}

		/// <summary>
		/// Gets all gacha inputs.
		/// <para>Extracts the gacha input from the server if:</para>
		/// <para>
		/// - Any of the gacha inputs information is not present on the cache
		/// - There is at least one available gacha input information on the server that is more recent that the gacha input information in the cache
		/// </para>
		/// <para>If none of these conditions is verified, Extracts it from the cache</para>
		/// </summary>
		/// <param name="callback">Callback.</param>
		public static void GetAll(Action<List<GachaInput>,FENRERENError> callback){
			//Check whether the products are more up to date on the server
			GetLastUpdatedTime((date, error) =>{
				DateTime? updatedDate = GachasManager.Instance.GachaInputLastUpdatedTime;
				// Fetches from the server when any of these holds: there is no local timestamp,
				// the cache is empty, the timestamp request failed or returned null, or the server
				// timestamp is strictly newer. Equal timestamps use the cache.
				if(updatedDate == null || GachasManager.Instance.GachaInputStoreById.Count == 0 || error != null || date == null || DateTime.Compare((DateTime)date,(DateTime)updatedDate) > 0){
					GachasManager.Instance.GetAllGachasProducts((allGachaInputs, getAllError) =>{
						// Stamped only when the fetch succeeded, as Gacha.GetAll does, so the next
						// call can use the cache.
						if(allGachaInputs != null){
							GachasManager.Instance.UpdateGachaInputLastUpdatedTime(date);
						}
						// The result is always built from the cache after the fetch, not from the
						// fetched list itself.
						var gachaInputlist = new List<GachaInput>(GetAllCachedById().Values);
						if(callback != null){
							callback(gachaInputlist, allGachaInputs == null ? getAllError : null);
						}
					});
				}else{
					//Extract from the cache
					if(callback != null){
						// This branch runs only when error is null, so the cached list goes back
						// with no error.
						callback(new List<GachaInput>(GetAllCachedById().Values), error);
					}
				}
			});
		}
		
		public override string ToString () {
			return string.Format ("[GachaInput: \n\t\tId={0}, \n\t\tSku={1}, \n\t\tDescription={2}, \n\t\tUnit={3}, \n\t\tEnable={4}, \n\t\tPrice=\n\t\t\t{5}]", Id, Sku, Description, Unit, Enable, Price);
		}
	}

}
