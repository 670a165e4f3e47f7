using System;
using System.Text;
using System.Collections.Generic;
using FENREREN.Core.Network;
using FENREREN.Core;

namespace FENREREN.Collections
{
    /// <summary>
    /// GameCollection Asset.
    /// </summary>
    /// Asset is read only. Assets are cached; GetAll refreshes the cache when the server reports
    /// a newer last updated time than the cached one.
    /// 
    /// <para>Use this code to print asset informations.</para>
    /// <code>
    ///     // Get an asset A
    ///     Asset.GetByName("A", (Asset a, FENRERENError error) => {
    ///         if (a != null)
    ///             Debug.Log(a.ToString());
    ///     });
    /// </code>
    public class Asset : FENRERENModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FENREREN.Collections.Asset"/> class.
        /// </summary>
        /// <param name="resultInfo">Result info.</param>
        internal Asset(Dictionary<string, object> resultInfo) : base(resultInfo)
        {
        }

        /// <summary>
        /// Gets the asset name.
        /// </summary>
        /// <value>The asset name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the asset Description.
        /// </summary>
        /// <value>The asset Description.</value>
        public string Description { get; private set; } // "description"

        /// <summary>
        /// Gets the asset type.
        /// </summary>
        /// <value>The asset type.</value>
        public string AssetType { get; private set; } // "assetType"

		//		Returns single Asset based on response JSON
		internal static Asset CreateSingle (ResponseData responseData)
		{
			Asset asset = null;
			// Only the first resource is turned into an Asset; extra resources in the response are
			// ignored.
			if (!responseData.IsResourcesEmpty()) {
				Dictionary<string, object> resource = responseData.resources[0];
				asset = new Asset (resource);
			}
			return asset;
		}

		//		Returns multiple Assets based on response JSON
		internal static List<Asset> CreateMultiple (ResponseData responseData)
		{
			List<Asset> assets = new List<Asset> ();
			if(!responseData.IsResourcesEmpty()) {
				foreach (Dictionary<string, object> resource in responseData.resources) {
					assets.Add (new Asset (resource));
				}
			}
			return assets;
		}

		//   Initializes the Asset 
        internal override void Initialize(Dictionary<string, object> resource)
        {
            base.Initialize(resource);
			// These casts throw if a key is missing, and a non-string value throws an invalid
			// cast, so every resource must carry name, description and assetType.
			Name = (string)resource["name"];
			Description = (string)resource ["description"];
			AssetType = (string)resource ["assetType"];
        }

        /// <summary>
        /// Gets the last updated time.
        /// <param name="callback">Callback.</param>
        /// This method gets the last updated asset time. This method does not update cache.
        /// </summary>
        public static void GetLastUpdatedTime(Action<DateTime?, FENRERENError> callback)
        {
            FENREREN.Core.Configuration.Version.GetLastUpdatedTime("assets", callback);   
        }

        /// <summary>
        /// This method returns the asset with the provided name.
        /// <param name="name">Asset name.</param>
        /// <param name="callback">Callback.</param>
        /// </summary>
        public static void GetByName(string name, Action<Asset, FENRERENError> callback)
        {             
            if (name == null)
            {
                // Both arguments are checked up front because the lookup runs later inside GetAll,
                // where a null would fail far from the caller.
                throw new ArgumentNullException("name");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            GetAll((List<Asset> assets, FENRERENError error) => {
                if (callback != null)
                {
                    // On error the callback gets null even if the cache holds the asset, so
                    // callers cannot tell a stale hit from a miss.
                    callback(error != null ? null : Asset.GetCachedByName(name), error);
                }
            });
        }

        public static void GetByType(string type, Action<List<Asset>, FENRERENError> callback)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            GetAll((List<Asset> assets, FENRERENError error) => {
                if (callback != null)
                {
                    callback(error != null ? null : Asset.GetCachedByType(type), error);
                }
            });
        }

        // Get All the cached Assets of a type
        private static List<Asset> GetCachedByType(string type)
        {
            List<Asset> assetsForType = new List<Asset>();
            Dictionary<string, Asset> dict = GetAllCachedByName();
            foreach (Asset asset in dict.Values)
            {
                // AssetType is compared with Equals on the cached asset, so an asset with a null
                // type throws here.
                if (asset.AssetType.Equals(type))
                {
                    assetsForType.Add(asset);
                }
            }

            return assetsForType;
        }

        /// <summary>
        /// Retrieves the all Assets
        /// </summary>
        /// <callback>Callback.</callback>
        /// GetLastUpdatedTime() is called first; the cache is reloaded only if it is empty,
        /// the time is unknown or the server has a newer update.
        public static void GetAll(Action<List<Asset>, FENRERENError> callback)
        {
            // call getLastUpdatedTime first to update cache if there's anything new
            GetLastUpdatedTime((DateTime? date, FENRERENError error) => {

                DateTime? cachedTime = CollectionManager.Instance.AssetsLastUpdatedTime;
                // The cache is reloaded when it was never filled, is empty, the time query failed,
                // the server gave no time, or the server time is newer than the cached one.
                if (!cachedTime.HasValue || CollectionManager.Instance.AssetsByName.Count == 0 || error != null || !date.HasValue || DateTime.Compare(date.Value, cachedTime.Value) > 0)
                {
                    // Assets are fetched 500 per page until the iterator reports the end.
                    PageIterator<Asset> iterator = GetPageIterator(500);
                    List<Asset> assets = new List<Asset>();
                    GetAllHelper(iterator, assets, (List<Asset> assetsResult, FENRERENError getAllError) => {
                        if (getAllError == null)
                        {
                            // The time is saved only after a full load with no error, so a partial
                            // load is retried on the next call.
                            CollectionManager.Instance.UpdateAssetsLastUpdatedTime(date);
                        }
                        List<Asset> allCachedAssets = new List<Asset>(GetAllCachedByName().Values);
                        if (callback != null)
                        {
                            // A load error is reported only when nothing is cached; with any
                            // cached assets the callback gets them and no error.
                            callback(allCachedAssets, (allCachedAssets.Count == 0) ? getAllError : null);
                        }
                    });
                }
                else
                {
                    if (callback != null)
                    {
                        // Here the time query may have failed with a warm cache; that error is
                        // still passed along with the cached assets.
                        callback(new List<Asset>(GetAllCachedByName().Values), error);
                    }
                } 
            });         
        }

        public static void GetAllTypes(Action<List<string>, FENRERENError> callback)
        {
            // return cached Asset Types using CollectionManager
            CollectionManager.Instance.GetAllTypes(callback);
        }

        // Recursive call to retrieve all assets
        private static void GetAllHelper(PageIterator<Asset> iterator, List<Asset> assets, Action<List<Asset>, FENRERENError> callback)
        {
            iterator.MoveNext((List<Asset> assetsData, FENRERENError error) => {
                if (error == null) {
                    foreach (var assetData in assetsData)
                    {
                        assets.Add(assetData);
                    }
                    // Recurses once per page until MoveNext fails, so the end of the list arrives
                    // as an error and not as an empty page.
                    GetAllHelper(iterator, assets, callback);
                }
                else
                {
                    // The end-of-list message marks normal completion, so it is cleared; any other
                    // error is passed on with the assets gathered so far.
                    if (error.Messages != null && error.Messages.Count > 0 && error.Messages[0].Equals(FENRERENError.MAX_NUMBER_OF_ITEMS_REACHED))
                    {
                        error = null;
                    }
                    if (callback != null)
                    {
                        callback(assets, error);
                    }
                }
            });
        }

        /// <summary>
        /// Gets the cached Asset
        /// </summary>
        /// <param name="name">Name.</param>
        public static Asset GetCachedByName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            Dictionary<string, Asset> assetsByNameDictinoary = CollectionManager.Instance.AssetsByName;
            // Returns null instead of throwing when the name is not cached.
            if (assetsByNameDictinoary.ContainsKey(name))
            {
                return assetsByNameDictinoary[name];          
            }
            return null;
        }

        /// <summary>
        /// Gets all cached Asset.
        /// </summary>
        /// Get cached Asset that is cached from previous GetAll by name
        public static Dictionary<string, Asset> GetAllCachedByName()
        {
            // A copy is returned, so callers can change the dictionary without touching the cache.
            var returnDict = new Dictionary<string, Asset>(CollectionManager.Instance.AssetsByName);
            return returnDict;
        }

        /// Returns a page iterator over the assets
        public static PageIterator<Asset> GetPageIterator(int itemsPerPage)
        {
            return new PageIterator<Asset>(itemsPerPage, new AssetsPaginator());
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this <see cref="FENREREN.Collections.Asset"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this <see cref="FENREREN.Collections.Asset"/>.</returns>
        /// This is for debugging; prints all components of the Asset.
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ASSET:\n");
            sb.AppendLine(base.ToString() + ",");
            sb.AppendFormat("Name={0},\n", Name);
            sb.AppendFormat("Asset Type={0},\n", AssetType);
            sb.AppendFormat("Description={0},\n", Description);
            return sb.ToString();
        }
    } // Asset class
} // FENREREN.Collections
