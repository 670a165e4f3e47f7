/*
 * Models gachas and their weighted buckets from server resource dictionaries and gives static
 * lookups over the GachasManager caches. GetAll asks for the server's last-updated time for gachas
 * and refetches the full list only when the cache is empty or stale, or when the time check
 * failed. GetById and GetByName run GetAll first and then read the cache. The cached getters never
 * touch the network and return null on a miss.
 */
using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Utils;
using FENREREN.Core.Configuration;

namespace FENREREN.Gachas
{
    /// <summary>
    /// One weighted entry of a gacha, built from one dictionary item in the gacha's buckets list.
    /// </summary>
    public class Bucket : FENRERENModel
    {
        internal Bucket(Dictionary<string, object> value)
            : base(value)
        {
        }

        public string Criteria { get; private set; }

        public int Weight { get; private set; }

        public string Name { get; private set; }

        internal override void Initialize(Dictionary<string, object> resource)
        {
            base.Initialize(resource);
            if (resource != null)
            {
                // criteria and weight are required and throw if absent. Weight goes through
                // Convert.ToInt32, so a long or double from the parser becomes an int. A missing
                // name leaves Name null.
                this.Criteria = (string)resource["criteria"];
                this.Weight = Convert.ToInt32(resource["weight"]);
                this.Name = resource.ContainsKey("name") ? (string)resource["name"] : null;
            }
        }

        internal static Bucket CreateBucket(Dictionary<string, object> value)
        {
            Bucket instance = new Bucket(value);

            return instance;
        }

        internal static List<Bucket> CreateBuckets(List<object> list)
        {
            List<Bucket> bucketsList = new List<Bucket>();

            // Each item is cast with as, so an item that is not a dictionary is passed to the
            // constructor as null. A null list throws here.
            for(int i = 0; i < list.Count; i++)
            {
                bucketsList.Add(new Bucket(list[i] as Dictionary<string,object>));
            }

            return bucketsList;
        }

        public override string ToString()
        {
            return string.Format("[Bucket: \n\t\t\t\t\tId={0}, \n\t\t\t\t\tName={1}, \n\t\t\t\t\tCriteria={2}, \n\t\t\t\t\tWeight={3}]", Id, Name, Criteria, Weight);
        }
    }

    public class Gacha : FENRERENModel
    {
        internal Gacha(Dictionary<string, object> resultInfo)
            : base(resultInfo)
        {
        }

        public string Name { get; private set; }

        public bool Enable { get; private set; }

        public List<Bucket> Buckets { get; private set; }

        public List<string> GachaInputIds { get; private set; }

        internal override void Initialize(Dictionary<string, object> resource)
        {
            base.Initialize(resource);

            // Unlike Bucket there is no null check, so a null resource or a missing name or enable
            // key throws. Buckets and GachaInputIds stay null when their keys are absent, and
            // GachaInputIds is filled from the productIds key.
            this.Name = (string)resource["name"];
            this.Enable = Convert.ToBoolean(resource["enable"]);

            if (resource.ContainsKey("buckets"))
            {
                this.Buckets = Bucket.CreateBuckets(resource["buckets"] as List<object>);
            }

            if (resource.ContainsKey("productIds"))
            {
                this.GachaInputIds = (resource["productIds"] as List<Object>).ConvertAll(x => (string)x);
            }
        }

        public static void GetLastUpdatedTime(Action<DateTime?, FENRERENError> callback)
        {
            FENREREN.Core.Configuration.Version.GetLastUpdatedTime("gachas", callback);
        }

        public static Dictionary<string, Gacha> GetAllCachedByName()
        {
            // Returns a copy of the cache, so callers may change the dictionary without affecting
            // the store; the Gacha objects inside are shared.
            Dictionary<string , Gacha> allCachedGachaStore = new Dictionary<string , Gacha > (GachasManager.Instance.GachaStoreByName);
            return allCachedGachaStore;
        }

        public static Dictionary<string, Gacha> GetAllCachedById()
        {
            Dictionary<string , Gacha > allCachedGachaStore = new Dictionary<string , Gacha > ( GachasManager.Instance.GachaStoreById );
            return allCachedGachaStore;
        }

        public static Gacha GetCachedById(string id)
        {
            if (id == null) throw new ArgumentNullException("id");

            if(GachasManager.Instance.GachaStoreById.ContainsKey(id))
            {
                return GachasManager.Instance.GachaStoreById[id];
            }else
            {
                return null;
            }
        }

        public static Gacha GetCachedByName(string name)
        {
            if (name == null) throw new ArgumentNullException("name");

            if(GachasManager.Instance.GachaStoreByName.ContainsKey(name))
            {
                return GachasManager.Instance.GachaStoreByName[name];
            }else
            {
                return null;
            }
        }

        public static void GetById(string gachaId, Action<Gacha, FENRERENError> callback)
        {
            // Validation happens before any request. A null callback still triggers the refresh,
            // which still updates the cache.
            if (gachaId == null) throw new ArgumentNullException();

            Gacha.GetAll(delegate(List<Gacha> allGachas, FENRERENError error){
                if(callback != null)
                {
                    // On error the result is null even if an older cached entry exists. After a
                    // successful refresh, a miss also yields null.
                    callback(error != null ? null : Gacha.GetCachedById(gachaId), error);
                }
            });
        }

        public static void GetByName(string name, Action<Gacha, FENRERENError> callback)
        {
            if (name == null) throw new ArgumentNullException();

            Gacha.GetAll( delegate(List<Gacha> allGachas, FENRERENError error){
                if(callback != null)
                {
                    callback(error != null ? null : Gacha.GetCachedByName(name), error);
                }
            });
        }

        public static void GetAll(Action<List<Gacha>, FENRERENError> callback)
        {
            Gacha.GetLastUpdatedTime(delegate(DateTime? date, FENRERENError error){
                var lut = GachasManager.Instance.GachaLastUpdatedTime;
                // Refetch when there is no stored time, the cache is empty, the time request
                // failed or returned no date, or the server date is newer. Example: stored 10:00
                // and server 10:05 gives Compare > 0 and a refetch; equal times use the cache.
                if (lut == null || GachasManager.Instance.GachaStoreById.Count == 0 || error != null || date == null || DateTime.Compare(date.Value, lut.Value) > 0)
                {
                    GachasManager.Instance.GetAllGachas(delegate(List<Gacha> allGachas, FENRERENError getAllError){
                        if(allGachas != null)
                        {
                            // The stored time advances only after a successful fetch, so a failed
                            // fetch is tried again on the next call. When date was null this
                            // stores null, which forces a refetch next time.
                            GachasManager.Instance.UpdateGachaLastUpdatedTime(date);
                        }

                        // The callback receives the whole cache, not only the fetched list, so
                        // gachas cached earlier but no longer on the server are still included.
                        var likes = new List<Gacha>(Gacha.GetAllCachedById().Values);

                        if(callback != null)
                        {
                            // An error is reported only when the fetch returned no list; the time
                            // lookup's error is not passed on in this branch.
                            callback(likes, allGachas == null ? getAllError : null);
                        }
                    });
                    return;
                }
                if(callback != null)
                {
                    // The cache is fresh here, and error is always null because any error took the
                    // refetch branch above.
                    callback(new List<Gacha>(Gacha.GetAllCachedById().Values), error);
                }
            });
        }

        internal static Gacha CreateGacha(Dictionary<string, object> resultInfo)
        {
            Gacha gacha = new Gacha(resultInfo);

            return gacha;
        }

        internal static List<Gacha> CreateMultiple(List<Dictionary<string, object>> resources)
        {
            List<Gacha> GachaList = new List<Gacha>();

            // A null resource list gives an empty list, not null.
            if(resources != null)
            {
                foreach (var gachaResources in resources)
                {
                    GachaList.Add(CreateGacha(gachaResources));
                }
            }

            return GachaList;
        }

        public override string ToString()
        {
            return string.Format("[GACHA:\nId={0},\nName={1},\nEnable={2},\nBuckets={3},\nGachaInputIds={4}]", Id, Name, Enable , Util.Print(Buckets), Util.Print(GachaInputIds));
        }
    }
}
