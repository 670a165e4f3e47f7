/*
 * A lazily created single instance owns the controller and the in-memory caches: gachas by id and
 * by name, and gacha products by id and by sku. Each fetch method starts the controller's request
 * as a coroutine through FENRERENMain. It writes successful results into both matching caches,
 * then forwards the raw result and error to the caller. Purchases pass straight through without
 * caching. Last-updated times are kept here and change only through the two Update methods.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;

namespace FENREREN.Gachas
{
    /// <summary>
    /// Gacha Provider.
    /// </summary>
    class GachasManager
    {
        private static GachasManager sInstance;
        private GachasController mController;

        private GachasManager()
        {
            this.mController = new GachasController();

            // The two gacha maps hold the same objects keyed two ways and are filled together, so
            // a gacha found by id is also found by its name when names are unique.
            this.GachaStoreById = new Dictionary<string, Gacha>();
            this.GachaStoreByName = new Dictionary<string, Gacha>();
            this.GachaInputStoreById = new Dictionary<string, GachaInput>();
            this.GachaInputStoreBySku = new Dictionary<string, GachaInput>();
        }

        public static GachasManager Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new GachasManager();
                }

                return sInstance;
            }
        }

        internal Dictionary<string, Gacha> GachaStoreById { get; set; }

        internal Dictionary<string, Gacha> GachaStoreByName { get; set; }

        /// <summary>
        /// Null until set through UpdateGachaLastUpdatedTime. Gacha.GetAll compares it with the
        /// server time to decide whether to refetch.
        /// </summary>
        internal DateTime? GachaLastUpdatedTime { get; private set; }

        internal void UpdateGachaLastUpdatedTime(DateTime? time)
        {
            this.GachaLastUpdatedTime = time;
        }

        internal Dictionary<string, GachaInput> GachaInputStoreById { get; set; }
        internal Dictionary<string, GachaInput> GachaInputStoreBySku { get; set; }

        /// <summary>
        /// Kept the same way for products, and changed only by UpdateGachaInputLastUpdatedTime.
        /// </summary>
        internal DateTime? GachaInputLastUpdatedTime { get; private set; }

        internal void UpdateGachaInputLastUpdatedTime(DateTime? time)
        {
            this.GachaInputLastUpdatedTime = time;
        }

        internal void GetGachaById(string gachaId, Action<Gacha, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(this.mController.GetGachaById(gachaId, new Action<Gacha, FENRERENError>(delegate (Gacha gachaData, FENRERENError error)
            {
                if (error == null && gachaData != null)
                {
                    // Indexer writes let a refetched gacha replace its old entry. A null Name or
                    // Id throws here. If two gachas share a name, the later one wins in the name
                    // map.
                    this.GachaStoreByName[gachaData.Name] = gachaData;
                    this.GachaStoreById[gachaData.Id] = gachaData;
                }

                if (callback != null)
                {
                    callback(gachaData, error);
                }
            })));
        }

        internal void GetAllGachas(Action<List<Gacha>, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(this.mController.GetAllGachas(new Action<List<Gacha>, FENRERENError>(delegate (List<Gacha> gachaData, FENRERENError error)
            {
                if (error == null && gachaData != null)
                {
                    // Entries are only added or replaced, never cleared, so gachas missing from
                    // the new list stay cached.
                    foreach(Gacha gacha in gachaData)
                    {
                        this.GachaStoreByName[gacha.Name] = gacha;
                        this.GachaStoreById[gacha.Id] = gacha;
                    }
                }

                if (callback != null)
                {
                    // The callback still runs on error, with the controller's null list.
                    callback(gachaData, error);
                }
            })));
        }

        internal void PurchaseGacha(string profileId, string gachaId, string productId , Action<List<Dictionary<string, object>>, FENRERENError> callback)
        {
            // No caching: the purchase result is raw dictionaries handed straight to the caller.
            FENRERENMain.StartCoroutine(this.mController.PurchaseGacha(profileId, gachaId, productId , callback));
        }

        internal void GetGachasProductById(string productId, Action<GachaInput, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(this.mController.GetGachasProductById(productId, new Action<GachaInput, FENRERENError>(delegate (GachaInput gachaInput, FENRERENError error)
            {
                if (error == null && gachaInput != null)
                {
                    // Products are cached by id and by sku. As with gachas, a later product with
                    // the same sku replaces the earlier one in the sku map.
                    this.GachaInputStoreById[gachaInput.Id] = gachaInput;
                    this.GachaInputStoreBySku[gachaInput.Sku] = gachaInput;
                }

                if (callback != null)
                {
                    callback(gachaInput, error);
                }
            })));
        }

        internal void GetAllGachasProducts(Action<List<GachaInput>, FENRERENError> callback)
        {
            FENRERENMain.StartCoroutine(this.mController.GetAllGachasProducts(new Action<List<GachaInput>, FENRERENError>(delegate (List<GachaInput> gachaInput, FENRERENError error)
            {
                if (error == null && gachaInput != null)
                {
                    foreach (GachaInput input in gachaInput)
                    {
                        this.GachaInputStoreById[input.Id] = input;
                        this.GachaInputStoreBySku[input.Sku] = input;
                    }
                }

                if (callback != null)
                {
                    callback(gachaInput, error);
                }
            })));
        }
    }
}
