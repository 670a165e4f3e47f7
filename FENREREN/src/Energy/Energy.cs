/*
 * Represents an energy-type currency: a BaseCurrency whose resource also carries a list of
 * recharge durations. Lookups go through GetAll, which fetches the server's last-updated time for
 * the "currencies" data and compares it with the time EnergyManager stored. It reloads the energy
 * rules only when the cache may be stale and otherwise answers from EnergyManager's maps.
 * GetByName and GetById wrap GetAll and then read one entry from those maps. The GetCached methods
 * read the maps directly without any network call.
 */
namespace FENREREN.Energy
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using FENREREN.Core;
    using FENREREN.Core.Configuration;
    using FENREREN.Core.Utils;

    [Serializable]
    public class Energy : BaseCurrency
    {
        internal Energy(Dictionary<string, object> energy)
            : base(energy)
        {

            // Each duration is converted with Convert.ToInt32, so a boxed long 300 becomes 300. A
            // missing rechargeDurationS key throws KeyNotFoundException.
            RechargeDurations = (energy["rechargeDurationS"]as List<object>).ConvertAll<int>(x => Convert.ToInt32(x));
            Util.PrintList<int>(null);
        }

        internal Energy(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public List<int> RechargeDurations { get; private set; }

        public static void GetLastUpdatedTime(Action<DateTime?, FENRERENError> callback)
        {
            // Asks for the last-updated time of the whole "currencies" group, not of energy alone.
            FENREREN.Core.Configuration.Version.GetLastUpdatedTime("currencies", callback);
        }

        public static void GetAll(Action<Dictionary<string, Energy>, FENRERENError> callback)
        {
            GetLastUpdatedTime((DateTime? date, FENRERENError error) =>
            {
                DateTime? lastUpdated = EnergyManager.Instance.LastUpdatedTime;
                // Reloads when there is no cached time, the cache is empty, the time lookup
                // failed, the server gave no date, or the server date is newer. For example, a
                // cached 10:00 against a server 10:05 compares greater than zero and reloads,
                // while an equal 10:00 uses the cache.
                if (!lastUpdated.HasValue || EnergyManager.Instance.EnergyMap.Count == 0 || error != null || !date.HasValue || DateTime.Compare(date.Value, lastUpdated.Value) > 0)
                {
                    EnergyManager.Instance.GetEnergyRules((Dictionary<string, Energy> energyDict, FENRERENError getAllError) =>
                    {
                        if (getAllError == null)
                        {
                            // The stored time moves forward only after a successful reload, so a
                            // failed load is retried on the next call.
                            EnergyManager.Instance.UpdateLastUpdatedTime(date);
                        }

                        // The caller gets a copy of EnergyManager's map rather than energyDict
                        // itself.
                        Dictionary<string, Energy> cachedEnergies = GetAllCachedByName();
                        if (callback != null)
                        {
                            callback(cachedEnergies, getAllError);
                        }
                    });
                }
                else if (callback != null)
                {
                    // Cache hit: the time-check error passed here is always null, because a
                    // non-null error forces a reload above.
                    callback(GetAllCachedByName(), error);
                }
            });
        }

        public static void GetByName(string name, Action<Energy, FENRERENError> callback)
        {
            // Checked before any request, so a null name throws at once instead of reaching the
            // callback.
            if (name == null)
            {
                throw new ArgumentNullException();
            }

            GetAll((Dictionary<string, Energy> energies, FENRERENError error) =>
            {
                if (callback != null)
                {
                    // On error the callback gets a null energy even if the cache holds a match.
                    callback(error == null ? GetCachedByName(name) : null, error);
                }
            });
        }

        public static void GetById(string energyId, Action<Energy, FENRERENError> callback)
        {
            if (energyId == null)
            {
                throw new ArgumentNullException();
            }

            GetAll((Dictionary<string, Energy> energies, FENRERENError error) =>
            {
                if (callback != null)
                {
                    callback(error == null ? GetCachedById(energyId) : null, error);
                }
            });
        }

        internal static bool IsEnergy(Dictionary<string, object> package)
        {
            // An energy package is recognised only by the presence of the rechargeDurationS key,
            // whatever its value.
            return package.ContainsKey("rechargeDurationS") ? true : false;
        }

        internal static bool IsCurrentPlatform(Dictionary<string, object> package)
        {
            // The package must contain a platform entry; the indexer throws KeyNotFoundException
            // otherwise.
            List<string> platforms = (package["platform"] as List<object>).ConvertAll<string>(x => (string)x);

            // ArrayList may contain no values, which means the item is available on all platforms.
            if (platforms.Count == 0)
            {
                return true;
            }
            // Otherwise if one of the platforms is the same as the platform that is requesting this information.
            else
            {
                string platform = Util.GetPlatform();
                foreach (string p in platforms)
                {
                    // Exact, case-sensitive comparison with the name returned by Util.GetPlatform.
                    if (p.Equals(platform))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static Dictionary<string, Energy> GetAllCachedByName()
        {
            // Returns a new dictionary, so adding or removing entries does not change the cache,
            // but the Energy objects in it are shared.
            var cachedDictByName = new Dictionary<string, Energy>(EnergyManager.Instance.EnergyMap);
            return cachedDictByName;
        }

        public static Energy GetCachedByName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Returns null for an unknown name instead of throwing.
            if (EnergyManager.Instance.EnergyMap.ContainsKey(name))
            {
                return EnergyManager.Instance.EnergyMap[name];
            }
            else
            {
                return null;
            }
        }

        public static Dictionary<string, Energy> GetAllCachedById()
        {
            // Same copying as GetAllCachedByName, built from the map keyed by id.
            var cachedDictById = new Dictionary<string, Energy>(EnergyManager.Instance.EnergyMapById);
            return cachedDictById;
        }

        public static Energy GetCachedById(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            // Returns null for an unknown id instead of throwing.
            if (EnergyManager.Instance.EnergyMapById.ContainsKey(id))
            {
                return EnergyManager.Instance.EnergyMapById[id];
            }
            else
            {
                return null;
            }
        }

        override public string ToString()
        {
            return string.Format("ENERGY:\n{0},\nRechargeDuration={1}", base.ToString(), Util.Print(RechargeDurations));
        }

        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
