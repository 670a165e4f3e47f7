/*
 * Serves asset, entitlement and conversion-formula requests through one lazily created shared
 * instance. Each method builds a coroutine on a CollectionController and runs it with
 * FENRERENMain.StartCoroutine, so results arrive later through callbacks. Asset and formula
 * callbacks first write non-null results into in-memory dictionaries keyed by asset Name or
 * formula Id, then call the caller's callback. Entitlement, type and conversion requests skip
 * caching.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Storage;
using FENREREN.Core.Utils;

namespace FENREREN.Collections {
	internal class CollectionManager {
		/// <summary>
		/// Created on the first read of Instance and never reset by this class.
		/// </summary>
		private static CollectionManager sInstance;
		/// <summary>
		/// Builds the coroutines that every request method here hands to
		/// FENRERENMain.StartCoroutine.
		/// </summary>
		private CollectionController mController;
		/// <summary>
		/// Private, so instances come only through Instance; both caches start empty here.
		/// </summary>
		private CollectionManager(){
			Logger.I ("Collection is on");
			mController = new CollectionController ();

			AssetsByName = new Dictionary<string, Asset> ();
			FormualsStoreById = new Dictionary<string, ConversionFormula> ();
		}

		public static CollectionManager Instance { 
			get {
				if (sInstance == null) {
					sInstance = new CollectionManager();
				}
				return sInstance;
			}
		}

		#region AssetManager
		/// <summary>
		/// Gets or sets the assets cached by name.
		/// </summary>
		/// <value>The assets by name.</value>
		internal Dictionary<string, Asset> AssetsByName{ get; set;}
		/// <summary>
		/// Null until UpdateAssetsLastUpdatedTime stores a time, which may itself be null again.
		/// </summary>
		internal DateTime? AssetsLastUpdatedTime { get; private set;}

        /// <summary>
        /// Passes the given collections version on to the controller.
        /// </summary>
        /// <param name="version">Version of the collections.</param>
		internal void UpdateVersions (string version) {
			// Only forwards; this class keeps no version of its own.
			mController.UpdateVersions (version);			
		}

		internal void UpdateAssetsLastUpdatedTime (DateTime? time) {
			AssetsLastUpdatedTime = time;
		}

		/// <summary>
		/// Caches under the returned asset's own Name, not the requested name. A null asset leaves
		/// the cache untouched, so an error never evicts an existing entry.
		/// </summary>
		internal void GetAssetByName (string name, Action<Asset, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(
				mController.GetAssetByName (name, 
					(Asset asset, FENRERENError error) => {
						if (asset != null) {
							AssetsByName [asset.Name] = asset;
						}
						if (callback != null)
							callback (asset, error);
					}));
		}
		
		/// <summary>
		/// Each asset overwrites any cached entry with the same Name, so when the list repeats a
		/// name the later item wins.
		/// </summary>
		internal void GetAssetByType (string type, Action<List<Asset>, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(
				mController.GetAssetByType (type, 
				(List<Asset> assets, FENRERENError error) => {
						if (assets != null) {
							foreach (Asset asset in assets) {
								AssetsByName [asset.Name] = asset;
							}
						}
						if (callback != null)
							callback (assets, error);
				}));
		}

		/// <summary>
		/// Same caching as GetAssetByType; the controller's page token is forwarded as lastPage so
		/// a paginator can ask for the next page.
		/// </summary>
		internal void GetAllAssets (int count, string last, Action<List<Asset>, string, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(
				mController.GetAllAssets (count, last,
					(List<Asset> assets, string lastPage, FENRERENError error) => {
						if (assets != null) {
							foreach (Asset asset in assets) {
								AssetsByName [asset.Name] = asset;
							}
						}
						if (callback != null)
							callback (assets, lastPage, error);
					}));
		}

		/// <summary>
		/// Type names are not cached, and the callback goes to the controller as given, without the
		/// null check the asset methods add.
		/// </summary>
		internal void GetAllTypes (Action<List<string>, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.GetAllTypes (callback));
		}
		#endregion

		#region entitlements
		/// <summary>
		/// Entitlement calls are not cached; each callback is passed to the controller as given,
		/// with no null check here.
		/// </summary>
		internal void GetAllEntitlements (string profileId, bool includeCustom, int count, string last, Action<List<Entitlement>, string, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.GetAllEntitlements (profileId, includeCustom, count, last, callback));
		}

		internal void GetEntitlement (string profileId, string entitlementId, bool includeCustom, Action<Entitlement, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.GetEntitlement (profileId, entitlementId, includeCustom, callback));
		}

		internal void AddEntitlement (string profileId, string assetName, Dictionary<string, object> custom, Action<Entitlement, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.AddEntitlement (profileId, assetName, custom, callback));
		}

		internal void RemoveEntitlement (Entitlement entitlement, Action<Entitlement, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.RemoveEntitlement (entitlement, callback));
		}

		internal void UpdateEntitlement (Entitlement entitlement, Action<Entitlement, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(mController.UpdateEntitlement (entitlement, callback));
		}
		#endregion

		#region ConversionFormulaManager
		/// <summary>
		/// Formuals store by identifier.
		/// </summary>
		/// <value>The formuals store by identifier.</value>
		internal Dictionary<string, ConversionFormula> FormualsStoreById{ get; set;}

		/// <summary>
		/// Gets the formual last updated time.
		/// </summary>
		/// <value>The formual last updated time.</value>
		internal DateTime? FormualsLastUpdatedTime { get; private set;}

		/// <summary>
		/// Only stores the time; the formula cache is left as it is.
		/// </summary>
		internal void UpdateFormualsLastUpdatedTime (DateTime? time) {
			FormualsLastUpdatedTime = time;
		}

		/// <summary>
		/// Each formula is stored under its Id, replacing any earlier one with that Id; the page
		/// token passes through as lastPage.
		/// </summary>
		internal void GetAllConversionFormulas (int count, string last, Action<List<ConversionFormula>, string, FENRERENError> callback) {
			FENRERENMain.StartCoroutine(
				mController.GetAllConversionFormulas (count, last, 
						(List<ConversionFormula> formulas, string lastPage, FENRERENError error) => {
							if(formulas != null){
								foreach(ConversionFormula formula in formulas){
									FormualsStoreById[formula.Id] = formula;
								}
							}
							if (callback != null)
								callback (formulas, lastPage, error);
						}
				));			
		}

		/// <summary>
		/// The formula is stored under the returned Id, so a response whose Id differs from the
		/// requested id is cached under the response's Id.
		/// </summary>
		public void GetConversionFormulaById(string id, Action<ConversionFormula, FENRERENError> callback){
			FENRERENMain.StartCoroutine(
				mController.GetConversionFormulaById(id,
					(ConversionFormula formula, FENRERENError error)=>{
						if(formula != null){
							FormualsStoreById[formula.Id] = formula;
						}
						if (callback != null)
							callback (formula, error);
					}
				));
		}

		/// <summary>
		/// Nothing is cached; the conversion, options and callback go straight to the controller.
		/// </summary>
		public void ApplyConversion(ConversionResult conversion, ConversionOptions options, Action<ConversionResult, FENRERENError> callback){
			FENRERENMain.StartCoroutine(mController.ApplyConversion(conversion, options, callback));
		}
		#endregion
	}
}
