using FENREREN.Collections;
using FENREREN.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;

namespace FENREREN.Currency
{
    /// <summary>
    /// Fenreren currency.
    /// </summary>
    /// Currencies are cached; GetAll refreshes the cache when the server reports
    /// a newer last updated time than the cached one.
    public class Currency : BaseCurrency
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FENREREN.Currency.Currency"/> class.
        /// </summary>
        /// <param name="currency">Currency data.</param>
        internal Currency(Dictionary<string, object> currency) : base(currency)
        {
        }

        /// <summary>
        /// Gets the Last updated time for Currencies.
        /// </summary>
        /// <param name="callback">The action callback with Last Updated time if success, FENRERENError object otherwise.</param>

        public static void GetLastUpdatedTime(Action<DateTime?, FENRERENError> callback)
        {
            FENREREN.Core.Configuration.Version.GetLastUpdatedTime("currencies", callback);
        }

        /// <summary>
        /// Gets all the Currencies by id, with FENRERENError if the refresh failed.
        /// </summary>
        /// <Remark> 
        /// 	The last updated time is queried first; the currencies are reloaded only if the cache is empty,
        /// 	the time is unknown or the server has a newer update. Otherwise the cache is returned.
        /// </Remark>

        public static void GetAll(Action<Dictionary<string, Currency>, FENRERENError> callback)
        {
			GetLastUpdatedTime((DateTime? date, FENRERENError error) => {
				DateTime? cachedTime = CurrencyManager.Instance.LastUpdatedTime;

				// The same refresh rule as Asset.GetAll: reload when nothing was cached, the cache
				// is empty, the time query failed, the server gave no time, or the server time is
				// newer.
				if (!cachedTime.HasValue || CurrencyManager.Instance.CurrenciesById.Count == 0 || error != null || !date.HasValue || DateTime.Compare(date.Value, cachedTime.Value) > 0)
				{
					CurrencyManager.Instance.GetAll((Dictionary<string, Currency> currencyDict, FENRERENError getAllError) => {
						if (getAllError == null)
						{
							// The time is stored only after a successful load, so a failed refresh
							// is tried again next time.
							CurrencyManager.Instance.UpdateLastUpdatedTime(date);
						}
						var returnDict = GetAllCachedById();
						if (callback != null)
                        {
							// Unlike Asset.GetAll, the load error is passed on even when cached
							// currencies are returned.
							callback(returnDict, getAllError);
						}
					});
				}
				else
                {
					if (callback != null)
					{
						// A failed time query with a warm cache still passes its error along with
						// the cached currencies.
						callback(GetAllCachedById(), error);
					}
				}
			});
        }

        /// <summary>
        /// Gets the Currency with matching id if exists, NULL and FENRERENError otherwise.
        /// </summary>
        /// <param name="currencyId">Currency Id used for lookup.</param>
        /// <param name="callback">The action callback if success, FENRERENError object otherwise.</param>
        /// <Remark>
        /// 	Use GetCachedBy* functions to query the cached data.
        /// 	Find more details in GetAll comment.
        /// </Remark>

        public static void GetById(string currencyId, Action<Currency, FENRERENError> callback)
        {
            if (currencyId == null)
            {
                throw new ArgumentNullException("currencyId");
            }

            GetAll((Dictionary<string, Currency> allCurrencies, FENRERENError error) => {
                if (callback != null)
                {
                    // On error the callback gets null, even when the currency is in the cache.
                    callback(error != null ? null : Currency.GetCachedById(currencyId), error);
                }
            });
        }

        /// <summary>
        /// Gets the Currency of matching name if exists, NULL and FENRERENError otherwise.
        /// </summary>
        /// <param name="name">Identifier used for key matching.</param>
        /// <param name="callback">The action Callback if success, FENRERENError object otherwise.</param>
        /// <Remark>
        /// 	Use GetCachedBy* functions to query the cached data.
        /// 	Find more details in GetAll comment.
        /// </Remark>

        public static void GetByName(string name, Action<Currency, FENRERENError> callback)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            GetAll((Dictionary<string, Currency> allCurrencies, FENRERENError error) => {
                if (callback != null)
                {
                    callback(error != null ? null : Currency.GetCachedByName(name), error);
                }
            });
        }

  
        // check if the purchase package has currency only without other elements such as durations.
        internal static bool IsCurrencyOnly(Dictionary<string, object> package)
        {
            // A package is currency only when it has no recharge duration; any other keys do not
            // count.
            return !package.ContainsKey("rechargeDurationS");
        }

        internal static bool IsCurrentPlatform(Dictionary<string, object> package)
        {
            // Throws if "platform" is missing or not a list of strings; a present but empty list
            // means every platform.
            var platforms = (package["platform"] as List<object>).ConvertAll(x => (string)x);

            if (platforms.Count == 0)
            {
                return true;
            }

            // The match is exact and case-sensitive against Util.GetPlatform.
            string platform = Util.GetPlatform();
            foreach (string p in platforms)
            {
                if (p.Equals(platform))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets all cached Currency keyed by Currency Name
        /// </summary>
        /// Get cached Currency that is cached from previous GetAll by name
        public static Dictionary<string, Currency> GetAllCachedByName()
        {
            // A copy is returned, so callers cannot change the cache through it.
            var returnDict = new Dictionary<string, Currency>(CurrencyManager.Instance.CurrenciesByName);
            return returnDict;
        }

        /// <summary>
        /// Gets all cached Currency keyed by Currency Id
        /// </summary>
        /// Get cached Currency that is cached from previous GetAll by id
        public static Dictionary<string, Currency> GetAllCachedById()
        {
            var returnDict = new Dictionary<string, Currency>(CurrencyManager.Instance.CurrenciesById);
            return returnDict;
        }

        /// <summary>
        /// Gets the cached Currency
        /// </summary>
        /// <param name="name">Name.</param>
        public static Currency GetCachedByName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            Dictionary<string, Currency> currenciesByNameDictinoary = CurrencyManager.Instance.CurrenciesByName;
            // Returns null instead of throwing when the name is not cached.
            if (currenciesByNameDictinoary.ContainsKey(name))
            {
                return currenciesByNameDictinoary[name];          
            }
            return null;
        }

        /// <summary>
        /// Gets the cached Currency
        /// </summary>
        /// <param name="currencyId">Currency Id.</param>
        public static Currency GetCachedById(string currencyId)
        {
            if (currencyId == null)
            {
                throw new ArgumentNullException("currencyId");
            }
            Dictionary<string, Currency> currencyByIdDictinoary = CurrencyManager.Instance.CurrenciesById;
            // Returns null instead of throwing when the id is not cached.
            if (currencyByIdDictinoary.ContainsKey(currencyId))
            {
                return currencyByIdDictinoary[currencyId];          
            }
            return null;
        }
    }

    /// <summary>
    /// Bank receipt for inquiring Currency Balance.
    /// </summary>
    public class BankReceipt : InquiryReceipt
    {
        /// <summary>
        /// Initializes a new instance of the fenreren <see cref="FENREREN.Currency.BankReceipt"/> class.
        /// </summary>
        /// <Remark>
        /// This is Fenreren SDK internal method, API developers do not need to invoke this method.
        /// </Remark>
        /// <param name="package">Data with package.</param>
        internal BankReceipt(Dictionary<string, object> package) : base(package)
        {
        }

        internal BankReceipt(string currencyId, string profileId, int balance, string updatedAt) :
            base(currencyId, profileId, balance, updatedAt)
        {
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="FENREREN.Currency.BankReceipt"/>.
        /// </summary>
        /// This function is for debugging purpose. Developers should not put this functionality for release.
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="FENREREN.Currency.BankReceipt"/>.</returns>
        public override string ToString()
        {
            return string.Format("[BankReceipt: \n\t\tCurrencyId={0}, \n\t\tBalance={1}, \n\t\tUpdatedAt={2}]", 
                CurrencyId, Balance, UpdatedAt != null ? UpdatedAt.ToString() : string.Empty);
        }
    }
}
