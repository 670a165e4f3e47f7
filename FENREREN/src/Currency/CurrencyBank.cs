using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using FENREREN.Core;

namespace FENREREN.Currency
{
    /// <summary>
    /// CurrencyBank represents an entity that holds balances and provides methods to deposit and withdraw currencies.
    /// It also provides methods to gather details about balances and perform currency conversions. Below is an example
    /// of how to create a bank instance for a certain user and make credit and debit transactions.
    /// <code>
    /// User user = User.GetCurrent();
    /// CurrencyBank playerBank = new CurrencyBank(user.ProfileId);
    /// 
    /// // Add 100 soft currency
    /// playerBank.Credit("Soft", 100, delegate(BankReceipt receipt, FENRERENError error)
    /// {
    ///     if (error == null) 
    ///     {
    ///         // success
    ///         Logger.I("Receipt: ", receipt);
    ///     } 
    ///     else 
    ///     {
    ///         Logger.E(error.Messages.ToArray());
    ///     }
    /// });
    ///  
    /// // Subtract 20 energy
    /// playerBank.Debit("Energy", 20, delegate(BankReceipt receipt, FENRERENError error)
    /// {
    ///     if (error == null) 
    ///     {
    ///         // success
    ///         Logger.I("Receipt: ", receipt);
    ///     } 
    ///     else 
    ///     {
    ///         Logger.E(error.Messages.ToArray());
    ///     }
    /// });
    /// </code>
    /// </summary>
    [Serializable]
    public class CurrencyBank : FENRERENSerializableData
    {
        private string profileId = string.Empty;

        /// <summary>
        /// This constructor will create a bank object for the provided profile Id.
        /// </summary>
        /// <param name="profileId"> profile Id of the user for which this bank belongs. </param>
        internal CurrencyBank(string profileId)
        {
            this.profileId = profileId;
        }

        /// <summary>
        ///  Constructor used only for deserialization.
        /// </summary>
        /// <param name="info">info Serialization info.</param>
        /// <param name="context">context Streaming context.</param>
        internal CurrencyBank(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Removes the given amount of specified currency from the bank.
        /// </summary>
        /// <param name="name"> name of the currency to debit <see cref="Currency.Name"/>. </param>
        /// <param name="amount"> 
        /// amount of the currency to take from the bank. If the amount is such that 
        /// it would cause the overall balance to fall below the lower limit, the call 
        /// will gracefully fail with an <see cref="FENRERENError"/>.
        /// </param>
        /// <param name="callback"> operation result </param>
        /// <exception cref="ArgumentNullException"> if name is null </exception>
        public void Debit(string name, int amount, System.Action<BankReceipt, FENRERENError> callback)
        {
            // first find out if we have that currency in our cache
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The name lookup hits the local currency cache first; only on a miss is the full
            // currency list fetched, which refreshes that cache before the second lookup.
            Currency currency = Currency.GetCachedByName(name);
            if (currency == null)
            {
                Currency.GetAll(delegate (Dictionary<string, Currency> currenyDict, FENRERENError error)
                {
                    if (error == null)
                    {
                        // A name still missing after a successful refresh means the server has no
                        // such currency, so the callback gets an error rather than a receipt.
                        Currency nameCurrency = Currency.GetCachedByName(name);
                        if (nameCurrency == null)
                        {
                            if (callback != null)
                            {
                                callback(null, new FENRERENError("Currency with provided name does not exist"));
                            }
                            return;
                        }
                        // Public calls always use bound index 0, so the first bound set of the
                        // currency decides the limits.
                        Debit(nameCurrency.Id, amount, 0, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null, error);
                        }
                    }
                });
             } else
             {
                 Debit(currency.Id, amount, 0, callback);
             }
        }

        private void DebitById(string currencyId, int amount, System.Action<BankReceipt, FENRERENError> callback)
        {
            Debit(currencyId, amount, 0, callback);
        }

        /// <summary>
        /// Consume is handed the resolved Currency object, so a cache miss by id triggers a fetch
        /// before the manager is called; a fetch error goes straight to the callback and nothing is
        /// consumed.
        /// </summary>
        private void Debit(string currencyId, int amount, int boundIndex, System.Action<BankReceipt, FENRERENError> callback)
        {
            Currency currency = Currency.GetCachedById(currencyId);
            if (currency == null)
            {
                // gets cached or bring down from server
                Currency.GetById(currencyId, delegate(Currency myCurrency, FENRERENError error)
                {
                    if (error == null)
                    {
                        CurrencyManager.Instance.Consume(profileId, amount, 
                                                        boundIndex, myCurrency, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null, error);
                        }
                    }
                });
            }
            else
            {
                CurrencyManager.Instance.Consume(profileId, amount, boundIndex, currency, callback);
            }
        }

        /// <summary>
        /// Adds the exact amount of specified currency to the bank.
        /// </summary>
        /// <param name="name"> name of the currency to credit on the bank <see cref="Currency.Name"/>. </param>
        /// <param name="amount">
        /// amount of currency to give to the bank. If the amount is such that 
        /// it would cause the overall balance to fall above the upper limit, the call 
        /// will gracefully fail with an <see cref="FENRERENError"/>.
        /// </param>
        /// <param name="callback"> operation result </param>
        /// <exception cref="ArgumentNullException"> if name is null </exception>
        public void Credit(string name, int amount, System.Action<BankReceipt, FENRERENError> callback)
        {
            // The null check throws synchronously, before any cache lookup or network call, unlike
            // every later failure, which arrives through the callback.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // first find out if we have that currency in our cache
            Currency currency = Currency.GetCachedByName(name);
            if (currency == null)
            {
                Currency.GetAll(delegate (Dictionary<string, Currency> currenyDict, FENRERENError error)
                {
                    if (error == null)
                    {
                        Currency nameCurrency = Currency.GetCachedByName(name);
                        if (nameCurrency == null)
                        {
                            if (callback != null)
                            {
                                callback(null, new FENRERENError("Currency with provided name does not exist"));
                            }
                            return;
                        }
                        // Crediting resolves the name exactly as Debit does; whether the upper
                        // limit is exceeded is left to the manager's Deposit.
                        Credit(nameCurrency.Id, amount, 0, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null, error);
                        }
                    }
                });
            }
            else
            {
                Credit(currency.Id, amount, 0, callback);
            }
        }

        private void CreditById(string currencyId, int amount, System.Action<BankReceipt, FENRERENError> callback)
        {
            Credit(currencyId, amount, 0, callback);
        }


        /// <summary>
        /// Same cache-or-fetch order as the private Debit, but ends in Deposit instead of Consume.
        /// </summary>
        private void Credit(string currencyId, int amount, int boundIndex, System.Action<BankReceipt, FENRERENError> callback)
        {
            Currency currency = Currency.GetCachedById(currencyId);
            if (currency == null)
            {
                // gets cached or bring down from server
                Currency.GetById(currencyId, delegate(Currency myCurrency, FENRERENError error)
                {
                    if (error == null)
                    {
                        CurrencyManager.Instance.Deposit(profileId, amount,
                                                        boundIndex, myCurrency, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null, error);
                        }
                    }
                });
            }
            else
            {
                CurrencyManager.Instance.Deposit(profileId, amount, boundIndex, currency, callback);
            }
        }

        /// <summary>
        /// View the amount of specified currency on the bank.
        /// </summary>
        /// <param name="name"> 
        /// this is the same name specified in Currency.Name, it is not the id of the currency.
        /// </param>
        /// <param name="callback"> 
        /// if successful the callback has the bank balance for current 
        /// currency and a null <see cref="FENRERENError"/>. On failure the argument <see cref="BankReceipt"/> will be null and 
        /// the argument <see cref="FENRERENError"/> will be filled in for further diagnosis.
        /// </param>
        /// <exception cref="ArgumentNullException"> if name is null </exception>
        /// <seealso cref="FENREREN.Currency.CurrencyBank.GetAllBalances"/>
        public void GetBalance(string name, System.Action<BankReceipt, FENRERENError> callback)
        {
            // first find out if we have that currency in our cache
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Currency currency = Currency.GetCachedByName(name);
            if (currency == null)
            {
                Currency.GetAll(delegate (Dictionary<string, Currency> currenyDict, FENRERENError error)
                {
                    if (error == null)
                    {
                        Currency nameCurrency = Currency.GetCachedByName(name);
                        if (nameCurrency == null)
                        {
                            if (callback != null)
                            {
                                callback(null, new FENRERENError("Currency with provided name does not exist"));
                            }
                            return;
                        }
                        GetBalance(nameCurrency.Id, 0, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null, error);
                        }
                    }
                });
            }
            else
            {
                GetBalance(currency.Id, 0, callback);
            }
        }

        private void GetBalanceById(string currencyId, System.Action<BankReceipt, FENRERENError> callback)
        {
            GetBalance(currencyId, 0, callback);
        }

        /// <summary>
        /// Callers must pass a bound index that exists on the currency, since the no-balance path
        /// indexes Bounds directly with it.
        /// </summary>
        private void GetBalance(string currencyId, int boundIndex, System.Action<BankReceipt, FENRERENError> callback)
        {
            CurrencyManager.Instance.ViewBalance(profileId, boundIndex, currencyId, delegate (BankReceipt receipt, FENRERENError error)
            {
                // A null receipt with a null error means the server holds no balance row for this
                // currency; the balance is then reported as the lower limit of the chosen bound.
                // For example, a bound with Lower 0 yields a receipt showing 0.
                if (receipt == null && error == null)
                {
                    // we got nothing from server - balance is lower limit. We can return it.
                    Currency currency = Currency.GetCachedById(currencyId);
                    if (currency != null)
                    {
                        BankReceipt pseudoReceipt = new BankReceipt(currencyId, profileId,
                                                               currency.Bounds[boundIndex].Lower, DateTime.Now.ToString());
                        if (callback != null)
                        {
                            callback(pseudoReceipt, error);
                        }
                    }
                    else
                    {
                        // gets cached or bring down from server
                        Currency.GetById(currencyId, delegate (Currency myCurrency, FENRERENError getError)
                        {
                            if (callback != null)
                            {
                                if (getError == null)
                                {
                                    BankReceipt pseudoReceipt = new BankReceipt(currencyId, profileId,
                                                               myCurrency.Bounds[boundIndex].Lower, DateTime.Now.ToString());
                                    // The original null error is passed on, so a synthesized
                                    // receipt looks like a normal success to the caller.
                                    callback(pseudoReceipt, error);
                                }
                                else
                                {
                                    callback(null, getError);
                                }

                            }
                        });
                    }
                }
                else if (callback != null)
                {
                    callback(receipt, error);
                }
            });
        }
        

        /// <summary>
        /// View this bank's balance for all currencies.
        /// </summary>
        /// <param name="callback"> 
        /// a list containing the balance for each currency of this bank.
        /// </param>
        public void GetAllBalances(System.Action<Dictionary<string, BankReceipt>, FENRERENError> callback)
        {
            GetAllBalances(0, callback);
        }

        /// <summary>
        /// The server list holds only currencies with a stored balance; it is then filled out and
        /// trimmed against the local currency cache.
        /// </summary>
        private void GetAllBalances(int boundIndex, System.Action<Dictionary<string, BankReceipt>, FENRERENError> callback)
        {
            CurrencyManager.Instance.ViewAllBalances(profileId, boundIndex, delegate (Dictionary<string, BankReceipt> receiptList, FENRERENError error)
            {
                if (error == null)
                {
                    // we get the currencies so that we will only return those that are in our cache
                    Currency.GetAll(delegate (Dictionary<string, Currency> currencies, FENRERENError getAllError)
                    {
                        if (getAllError == null) 
                        {
                            // previous currency list retrieval call will have ensured that cache is up to date.
                            FENRERENError officialError = null;
                            Dictionary<string, Currency> allCurrencies = Currency.GetAllCachedById();
                            foreach (Currency cur in allCurrencies.Values)
                            {
                                if (!receiptList.ContainsKey(cur.Id))
                                {
                                    int localBoundIndex = boundIndex;
                                    // A currency with fewer bounds than the requested index gets
                                    // no receipt. One message is collected per such currency, but
                                    // officialError is not passed to the callback.
                                    if (boundIndex >= allCurrencies[cur.Id].Bounds.Count) 
                                    {
                                        string errorMsg = "BoundIndex out of bound for currency with Id: " + cur.Id;
                                        if (officialError == null)
                                        {
                                            officialError = new FENRERENError(errorMsg);
                                        } else {
                                            officialError.Messages.Add(errorMsg);
                                        }
                                        continue;
                                    } 
                                    // we didn't get this currency from the server since we have no balance for it.
                                    BankReceipt receipt = new BankReceipt(cur.Id, profileId,
                                                                allCurrencies[cur.Id].Bounds[localBoundIndex].Lower, DateTime.Now.ToString());
                                    receiptList.Add(cur.Id, receipt);
                                }
                            }

                            // removes old receipts from client that are not known by the client now
                            Dictionary<string, BankReceipt> copyList = new Dictionary<string, BankReceipt>(receiptList);
                            foreach (BankReceipt receipt in copyList.Values)
                            {
                                // Receipts for currencies no longer in the cache are dropped, so
                                // the result only ever names currencies the client currently
                                // knows.
                                if (Currency.GetCachedById(receipt.CurrencyId) == null) {
                                    receiptList.Remove(receipt.CurrencyId);
                                }
                            }
                            
                            if (callback != null) 
                            {
                                callback(receiptList, getAllError);
                            }
                        } else 
                        {
                            if (callback != null)
                            {
                                callback(null, getAllError);
                            }   
                        }
                    });
                }
                else if (callback != null)
                {
                    // On server failure receiptList is forwarded as received and no cache refresh
                    // happens.
                    callback(receiptList, error);
                }
            });
        }
        
        /// <summary>
        /// Converts currency within this bank. The specified currency is converted using the specified rule. 
        /// </summary>
        /// <param name="name"> name of the currency to convert. </param>
        /// <param name="multiplier"> 
        /// amount of currency to convert. The exchange is always in packs equivalent to the amounts specified 
        /// in the <see cref="CurrencyConversionRule"/>.
        /// </param>
        /// <param name="exchangeRule"> 
        /// the currency conversion rule used in the exchange currency is specified 
        /// on <see cref="CurrencyConversionRule"/>.
        /// </param>
        /// <param name="callback"> the list of balances after the transaction. </param>
        public void Convert(string name, int multiplier, ExchangeRules exchangeRule,
                                            System.Action<Dictionary<string, BankReceipt>, FENRERENError> callback)
        {
            // Both argument checks throw synchronously; a rule that is not null but matches none
            // of the currency's rules fails later through the callback.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            else if (exchangeRule == null)
            {
                throw new ArgumentNullException("exchangeRule");
            }

            // first find out if we have that currency in cache
            Currency currency = Currency.GetCachedByName(name);
            if (currency == null)
            {
                Currency.GetAll(delegate (Dictionary<string, Currency> currenyDict, FENRERENError error)
                {
                    if (error == null)
                    {
                        Currency nameCurrency = Currency.GetCachedByName(name);
                        if (nameCurrency == null)
                        {
                            if (callback != null)
                            {
                                callback(null, new FENRERENError("Currency with provided name does not exist"));
                            }
                            return;
                        }
                        ConvertHelper(multiplier, exchangeRule, nameCurrency, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null, error);
                        }
                    }
                });
            }
            else
            {
                ConvertHelper(multiplier, exchangeRule, currency, callback);
            }
        }

        private void ConvertById(string currencyId, int amount, ExchangeRules exchangeRule,
                                            System.Action<Dictionary<string, BankReceipt>, FENRERENError> callback)
        {
            Currency cachedCurrency = Currency.GetCachedById(currencyId);
            if (cachedCurrency == null)
            {
                Currency.GetById(currencyId, delegate(Currency currency, FENRERENError error)
                {
                    if (error == null)
                    {
                        ConvertHelper(amount, exchangeRule, currency, callback);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback(null, error);
                        }
                    }
                });
            }
            else
            {
                ConvertHelper(amount, exchangeRule, cachedCurrency, callback);
            }
        }

        /// <summary>
        /// The server expects the position of the rule within the currency's own ExchangeRules, not
        /// the rule object, so the caller's rule is matched by Equal and its index is sent. The
        /// first match wins.
        /// </summary>
        private void ConvertHelper(int amount, ExchangeRules exchangeRule,
                                        Currency cachedCurrency, 
                                        System.Action<Dictionary<string, BankReceipt>, FENRERENError> callback)
        {
            // we should look for the index that matches the provided exchange rule.
            // we do so by making a comparison with all other currency conversion rules.
            
            int ruleIndex = -1;
            for (int i = 0; i < cachedCurrency.ExchangeRules.Count; i++)
            {
                if (exchangeRule.Equal(cachedCurrency.ExchangeRules[i]))
                {
                    ruleIndex = i;
                    break;
                }
            }

            // if no rule format matches the one provided to us, then we should throw an error
            if (ruleIndex == -1)
            {
                if (callback != null)
                {
                    callback(null, new FENRERENError("Exchange rule provided is invalid"));
                }
                return;
            }

            CurrencyManager.Instance.Convert(profileId, amount, ruleIndex, cachedCurrency, delegate(
                                                                        Dictionary<string, BankReceipt> receipts, 
                                                                        FENRERENError convertError)
            {
                // A non-null receipt dictionary counts as success even if convertError is also
                // set. The "from" and "to" keys must both be present, or the indexer throws.
                if (receipts != null)
                {
                    // converstion are always made from one to another, so we should only return those two currencies
                    Dictionary<string, BankReceipt> converted = new Dictionary<string, BankReceipt> ();

                    // we take out from and to
                    converted.Add(receipts["from"].CurrencyId, receipts["from"]);
                    converted.Add(receipts["to"].CurrencyId, receipts["to"]);
                    // Listeners are told before the caller's callback runs, and they always get
                    // the "to" receipt.
                    OnUpdateResources (receipts, convertError);
                    if (callback != null)
                    {
                        callback(converted, convertError);
                    }
                }
                else
                {
                    if (callback != null)
                    {
                        // Only OTHER_ERROR_CODE errors are checked for an exact "Insufficient
                        // funds" message; any other code is forwarded as it stands.
                        if (convertError.ErrorCode == FENRERENError.Code.OTHER_ERROR_CODE)
                        {
                            // check if it is insufficient funds
                            bool isInsufficientFunds = false;
                            foreach (string message in convertError.Messages)
                            {
                                if (message.Equals("Insufficient funds"))
                                {
                                    isInsufficientFunds = true;
                                    break;
                                }
                            }
                            if (isInsufficientFunds) {
                                // append which currency will be converted to what
                              Currency toCurrency = Currency.GetCachedById(exchangeRule.ToCurrencyId);
                                System.Text.StringBuilder theStringBuilder = new System.Text.StringBuilder ();
                                // Amounts are rule units times the multiplier. For example,
                                // FromUnits 10, ToUnits 1 and multiplier 3 give "Trying to convert
                                // 30 of ... to 3 of ...". The target currency's id is used when
                                // its name is not cached.
                                theStringBuilder.AppendFormat ("Trying to convert {0} of {1} to {2} of {3}", 
                                     exchangeRule.FromUnits * amount,
                                     cachedCurrency.Name,
                                     exchangeRule.ToUnits * amount,
                                     toCurrency == null? exchangeRule.ToCurrencyId : toCurrency.Name);
                                convertError.Messages.Add (theStringBuilder.ToString ());
                            }
                        }
                        // Failure may come with null receipts, so callers must check the error
                        // before reading the dictionary.
                        callback(receipts, convertError);
                    }
                }
            });
        }

        /// <summary>
        /// Handle Resources update on other components
        /// </summary>
        /// <param name="resources">Resource list</param>
        /// <param name="error">Error</param>
        private void OnUpdateResources(Dictionary<string, BankReceipt> resources, FENRERENError error)
        {
            // The message type is fixed, so every successful conversion is reported under this one
            // name whatever currencies were involved.
            FENREREN.Core.GroupMonitorService.GMSMessage msg = new FENREREN.Core.GroupMonitorService.GMSMessage("CONVERT_CURRENCY_TO_ENERGY", this.GetType().Name);
            msg.Info = new Dictionary<String, System.Object>();
            // This key expects the "to" receipt; a dictionary without it throws here, before the
            // caller's callback runs.
            msg.Info.Add("energybank", resources["to"]);
            FENREREN.Core.GroupMonitorService.GroupMonitorServiceHandler.Instance.Post(msg);
        }

        #region Inherited Members

        protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
