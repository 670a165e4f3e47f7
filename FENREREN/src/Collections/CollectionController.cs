/*
 * Builds the REST requests for assets, asset types, per-profile entitlements, conversion formulas
 * and conversion reactions, and turns each response into model objects for the caller's callback.
 * Each method fills a query or body dictionary, gets a V1 URL from FENRERENMain.RestClient.GetUrl,
 * and returns the IEnumerator produced by the matching getMethod, postMethod, putMethod or
 * deleteMethod call. The list methods are paged: the caller passes a count and a "last" cursor,
 * and gets back responseData.nextPage to use as the next cursor. The only state shared between
 * calls is the static asset type endpoint, which UpdateVersions rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Network;
using UnityEngine;

namespace FENREREN.Collections
{
    /// <summary>
    /// Rest API for Game Asset, Entitlement and Conversion.
    /// Namespace specified for internal usage within Game Collections only.
    /// </summary>
    internal class CollectionController
    {
        // Asset
        private const string ASSET = "config/assets";

        // ProfileId
        private const string PROFILE = "profiles";

        // Entitlement
        private const string ENTITLEMENT = "entitlements";

        // Conversion
        private const string FORMULA = "formula";
        /// <summary>
        /// These constants are passed to GetUrl as path segments in array order. For example,
        /// ApplyConversion sends profiles, the profile id, entitlements and reactions.
        /// </summary>
        private const string REACTION = "reactions";

        // Asset Type endpoint (not profile specific)
        private static string ASSETTYPE_ENDPOINT = 
		                            "/v1/app/" + FENRERENMain.Settings.AppId + "/version/" + FENRERENMain.Settings.AppVersion + "/config/assets/types";
        /// <summary>
        /// Asynchronous operation to get the Asset by name (for Config API)
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator GetAssetByName(string value, Action<Asset, FENRERENError> callback)
        {
            // The name filter is sent in the query string, not in the path, so every asset lookup
            // uses the same config/assets URL.
            var query = new Dictionary<string, object>();
            query.Add("name", value);

            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { ASSET });
            // The response error is passed to the callback together with whatever could be parsed,
            // so a caller must check the error and not rely on a null asset alone.
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, query, responseData => {
                if(callback != null)
                {
                    // CreateSingle keeps only resources[0] and yields null when the resource list
                    // is empty, so any other matching assets are dropped.
                    callback(Asset.CreateSingle(responseData), responseData.Error);
                }
            });
        }

        /// <summary>
        /// Asynchronous operation to get the Assets by type (for Config API)
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator GetAssetByType(string value, Action<List<Asset>, FENRERENError> callback)
        {
            var query = new Dictionary<string, object>();
            // This key is "assetType", the same field name that Asset.Initialize reads from each
            // resource.
            query.Add("assetType", value);

            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { ASSET });
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, query, responseData => {
                if(callback != null)
                {
                    // CreateMultiple returns an empty list rather than null when there are no
                    // resources, so the callback always receives a list.
                    callback(Asset.CreateMultiple(responseData), responseData.Error);
                }
            });         
        }

        /// <summary>
        /// Asynchronous operation to return all assets
        /// </summary>
        internal IEnumerator GetAllAssets(int count, string last, Action<List<Asset>, string, FENRERENError> callback)
        {
            var query = new Dictionary<string, object>();
            // The count is always sent. The cursor below is added only when it is set, so a null
            // or empty "last" asks for the first page.
            query.Add("count", count);

            if (!string.IsNullOrEmpty(last))
            {
                // For example, a first call with last = null sends only {count: 500}. The next
                // call passes back the nextPage value that the first callback received.
                query.Add("last", last);
            }

            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { ASSET });
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, query, responseData => {
                if(callback != null)
                {
                    // nextPage is handed back unchanged as the cursor for the following request.
                    // Asset.GetAllHelper keeps paging until MoveNext reports an error.
                    callback(Asset.CreateMultiple(responseData), responseData.nextPage, responseData.Error);
                }
            });
        }

        /// <summary>
        /// Asynchronous operation to return all resource types
        /// </summary>
        /// <returns>The types.</returns>
        internal IEnumerator GetAllTypes(Action<List<string>, FENRERENError> callback)
        {
            // This uses the prebuilt absolute endpoint instead of GetUrl, so the version segment
            // in the path comes from the static field and not from the current settings. No query
            // is sent.
            return FENRERENMain.RestClient.getMethod(ASSETTYPE_ENDPOINT, ContentType.APPLICATION_JSON, null, null, responseData => {
                if(callback != null)
                {
                    // The types arrive as plain strings in resourceStrings, not as resource
                    // dictionaries, so no model object is built.
                    callback(responseData.resourceStrings, responseData.Error);
                }
            });
        }

        /// <summary>
        /// Updates the version used in the Asset Type request path
        /// </summary>
        /// <param name="version">Version.</param>
        internal void UpdateVersions(string version)
        {
            // The field is static, so the new version applies to every later GetAllTypes call on
            // any instance. The AppId is read again from Settings at this point.
            ASSETTYPE_ENDPOINT = "/v1/app/" + FENRERENMain.Settings.AppId + "/version/" + version + "/config/assets/types";
        }

        /// <summary>
        /// Get All Entitlement tied to profileId
        /// </summary>
        /// <param name="profileId">Profile identifier.</param>
        /// <param name="includeCustom">If set to <c>true</c> include custom.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator GetAllEntitlements(string profileId, bool includeCustom, int count, string last, Action<List<Entitlement>, string, FENRERENError> callback)
        {
            var query = new Dictionary<string, object>();
            if (includeCustom)
            {
                // When includeCustom is set, the query carries fields=custom. Without it, the
                // request has no fields parameter at all.
                query.Add("fields", "custom");
            }   
            query.Add("count", count);
            if (!string.IsNullOrEmpty(last))
            {
                query.Add("last", last);
            }

            // Entitlements are addressed under their owning profile, as
            // profiles/{profileId}/entitlements.
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, profileId, ENTITLEMENT });           
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, query, responseData => {
                if(callback != null)
                {
                    // profileId is passed into CreateMultiple so that each parsed entitlement
                    // carries its owner's id. RemoveEntitlement and UpdateEntitlement later build
                    // their URLs from that id.
                    callback(Entitlement.CreateMultiple(profileId, responseData), responseData.nextPage, responseData.Error);
                }           
            });
        }

        /// <summary>
        /// Get Entitlement tied to profileId and entitlementId
        /// </summary>
        /// <returns>The entitlement.</returns>
        /// <param name="profileId">Profile identifier.</param>
        /// <param name="entitlementId">Entitlement identifier.</param>
        /// <param name="includeCustom">If set to <c>true</c> include custom.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator GetEntitlement(string profileId, string entitlementId, bool includeCustom, Action<Entitlement, FENRERENError> callback)
        {
            var query = new Dictionary<string, object>();
            if (includeCustom)
            {
                query.Add("fields", "custom");
            }

            // This is a single lookup, so there are no count or last parameters. The entitlement
            // id is the final path segment.
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, profileId, ENTITLEMENT, entitlementId });
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, query, responseData => {
                if(callback != null)
                {
                    callback(Entitlement.CreateSingle(profileId, responseData), responseData.Error);
                }
            });
        }

        /// <summary>
        /// Adds the entitlement to profileId
        /// </summary>
        /// <param name="profileId">Profile identifier.</param>
        /// <param name="assetName">Asset name.</param>
        /// <param name="custom">Custom.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator AddEntitlement(string profileId, string assetName, Dictionary<string, object> custom, Action<Entitlement, FENRERENError> callback)
        {
            // add asset
            var body = new Dictionary<string, object>();
            body.Add("assetName", assetName);
            // "custom" is added even when the argument is null, so the body always holds both
            // keys.
            body.Add("custom", custom);

            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, profileId, ENTITLEMENT });
            // The new entitlement is POSTed to the profile's collection URL, and the created
            // resource is parsed from the response.
            return FENRERENMain.RestClient.postMethod(url, ContentType.APPLICATION_JSON, null, body, responseData => {
                if(callback != null)
                {
                    callback(Entitlement.CreateSingle(profileId, responseData), responseData.Error);
                }
            });
        }

        /// <summary>
        /// Removes the entitlement
        /// </summary>
        /// <returns>The entitlement.</returns>
        /// <param name="entitlement">Entitlement.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator RemoveEntitlement(Entitlement entitlement, Action<Entitlement, FENRERENError> callback)
        {
            // The URL comes entirely from the entitlement's own ProfileId and Id, so the argument
            // must be non-null and carry both values.
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, entitlement.ProfileId, ENTITLEMENT, entitlement.Id });
            return FENRERENMain.RestClient.deleteMethod(url, ContentType.APPLICATION_JSON, null, null, responseData => {
                // The callback receives a new object built from the response, not the entitlement
                // that was passed in. That object is null when the response has no resources.
                Entitlement removedEntitlement = Entitlement.CreateSingle(entitlement.ProfileId, responseData);
                if(callback != null)
                {
                    callback(removedEntitlement, responseData.Error);
                }               
            });
        }

        /// <summary>
        /// Updates the entitlement
        /// </summary>
        /// <returns>The entitlement.</returns>
        /// <param name="entitlement">Entitlement.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator UpdateEntitlement(Entitlement entitlement, Action<Entitlement, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, entitlement.ProfileId, ENTITLEMENT, entitlement.Id });          
            // The entitlement's whole ResourceData dictionary is sent as the PUT body, so any
            // change made to that dictionary is what gets saved.
            return FENRERENMain.RestClient.putMethod(url, ContentType.APPLICATION_JSON, null, entitlement.ResourceData, responseData => {
                Entitlement updatedEntitlement = Entitlement.CreateSingle(entitlement.ProfileId, responseData);
                if(callback != null)
                {
                    callback(updatedEntitlement, responseData.Error);
                }
            });        
        }

        /// <summary>
        /// Gets all conversion formulas.
        /// </summary>
        /// <returns>The all conversion formulas.</returns>
        /// <param name="count">Count.</param>
        /// <param name="last">Last.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator GetAllConversionFormulas(int count, string last, Action<List<ConversionFormula>, string, FENRERENError> callback) 
        {
            var query = new Dictionary<string, object>();
            query.Add("count", count);
            if (!string.IsNullOrEmpty(last))
            {
                query.Add("last", last);
            }

            // ASSET already contains a slash, so this produces config/assets/formula under the V1
            // prefix.
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { ASSET, FORMULA });
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, query, responseData => {
				// Formulas are parsed inline, one ConversionFormula per resource. An empty
				// response gives an empty list, not null.
				List<ConversionFormula> convFormulaList = new List<ConversionFormula>();
				if(!responseData.IsResourcesEmpty())
				{
					for (int i = 0; i < responseData.resources.Count; i++)
					{
                        ConversionFormula convFormula = new ConversionFormula(responseData.resources[i]);
                        convFormulaList.Add(convFormula);
					}
				}

				if(callback != null)
                {                   
                    callback(convFormulaList, responseData.nextPage, responseData.Error);
                }
            });
        }

        /// <summary>
        /// Gets the conversion formula by identifier.
        /// </summary>
        /// <returns>The conversion formula by identifier.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator GetConversionFormulaById(string id, Action<ConversionFormula, FENRERENError> callback)
        {
            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { ASSET, FORMULA, id });
            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, responseData => {
                // This stays null when the response has no resources, and responseData.Error is
                // passed alongside it.
                ConversionFormula convFormula = null;
                if (!responseData.IsResourcesEmpty())
                {
                    convFormula = new ConversionFormula(responseData.resources[0]);
                }
                if(callback != null)
                {                   
                    callback(convFormula, responseData.Error);
                }
            });
        }

        /// <summary>
        /// Applies the conversion with ingredients specified in either ConversionResult or ConversionOptions.
        /// </summary>
        /// <returns>The conversion.</returns>
        /// <param name="conversion">Conversion.</param>
        /// <param name="options">Conversion Options.</param>
        /// <param name="callback">Callback.</param>
        internal IEnumerator ApplyConversion(ConversionResult conversion, ConversionOptions options, Action<ConversionResult, FENRERENError> callback)
        {
            // add ingredients from the options if options is not null
            if (options != null)
            {               
                // This writes into the caller's conversion.ResourceData, replacing any existing
                // "ingredients" entry. The change stays on that object after the call.
                conversion.ResourceData["ingredients"] = options.Ingredients;
            }

            string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, conversion.ProfileId, ENTITLEMENT, REACTION });
            // The whole ResourceData, including the ingredients set above, is posted as the
            // reaction body.
            return FENRERENMain.RestClient.postMethod(url, ContentType.APPLICATION_JSON, null, conversion.ResourceData, responseData => {
                if (!responseData.IsResourcesEmpty())
                {
                    // The same ConversionResult is re-initialized in place from the first
                    // resource. When the response is empty, it keeps its earlier data, including
                    // the ingredients written above.
                    conversion.Initialize(responseData.resources[0]);                   
                }

                if(callback != null)
                {                   
                    // The callback always receives the original conversion object, updated or not,
                    // together with the response error.
                    callback(conversion, responseData.Error);
                }
            });
        }

    } // CollectionController
}
