using System;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Currency;
using LORVINOR.Base;
using UnityEngine;

/// <summary>
/// Currency module: wraps the current profile's CurrencyBank and keeps the balances by currency
/// name ("Coin", "Gem", "Heart", "PVP_Token"). Each credit or debit reports through
/// OnRefreshOneBalance on success or its own failure event.
/// </summary>
[Prefab("CurrencyCore")]
[RequireComponent(typeof(ModuleStatus))]
public sealed class CurrencyCore : Singleton<CurrencyCore>, IModule
{
    private ModuleStatus moduleStatus;

    // Currency name : balance
    public Dictionary<string, int> balanceDict = new Dictionary<string, int>();
    // Currency id : Currency
    public Dictionary<string, Currency> currencyInfoDict = new Dictionary<string, Currency>();

    public event Action<Dictionary<string, int>> OnRefreshAllBalances;
    public event Action<string, int> OnRefreshOneBalance;
    public event Action<FENRERENError> OnCreditedFailed;
    public event Action<FENRERENError> OnDebitedFailed;
    public event Action<FENRERENError> OnConvertError;

    void Awake()
    {
        moduleStatus = GetComponent<ModuleStatus>();
    }

    public void StartModule()
    {
        // Ready once the currency list is known, even if that load failed.
        Currency.GetAll((Dictionary<string, Currency> currencies, FENRERENError error) =>
        {
            if (error != null)
            {
                DLog.LogError(error);
            }
            if (currencies != null)
            {
                currencyInfoDict = currencies;
            }
            SetReady();
        });
    }

    public void SetReady()
    {
        moduleStatus.SetStatusReady();
    }

    public void SetStop()
    {
        moduleStatus.SetStatusStop();
    }

    private CurrencyBank Bank
    {
        get { return UserCore.Instance.mUser.Profiles.Current.CurrencyBank; }
    }

    public void CreditCurrency(string name, int amount)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            Bank.Credit(name, amount, (BankReceipt receipt, FENRERENError error) => OnBalanceChanged(name, receipt, error, OnCreditedFailed));
        }
    }

    public void DebitCurrency(string name, int amount)
    {
        if (ModuleHelpers.IsThisModuleActive(gameObject))
        {
            Bank.Debit(name, amount, (BankReceipt receipt, FENRERENError error) => OnBalanceChanged(name, receipt, error, OnDebitedFailed));
        }
    }

    private void OnBalanceChanged(string name, BankReceipt receipt, FENRERENError error, Action<FENRERENError> onFailed)
    {
        if (error == null)
        {
            balanceDict[name] = receipt.Balance;
            if (OnRefreshOneBalance != null)
            {
                OnRefreshOneBalance(name, receipt.Balance);
            }
        }
        else
        {
            DLog.LogError(error);
            if (onFailed != null)
            {
                onFailed(error);
            }
        }
    }

    /// <summary>
    /// Fetches every balance; a failed fetch is asked again once (retry counts the tries).
    /// </summary>
    public void RefreshAllBalances(int retry = 0)
    {
        // Before sign-in (the map's HUD starts first) there is no bank: the refresh after sign-in brings the balances.
        if (!ModuleHelpers.IsThisModuleActive(gameObject) || UserCore.Instance.mUser == null)
        {
            return;
        }
        Bank.GetAllBalances((Dictionary<string, BankReceipt> receipts, FENRERENError error) =>
        {
            if (error != null || receipts == null)
            {
                DLog.LogError(error);
                if (retry < 1)
                {
                    RefreshAllBalances(retry + 1);
                }
                return;
            }
            RaiseBalances(receipts);
        });
    }

    /// <summary>
    /// Converts multiplier packs of the named currency by the rule. On success OnRefreshAllBalances
    /// carries only the two converted currencies.
    /// </summary>
    public void ConvertCurrency(string name, int multiplier, ExchangeRules rule)
    {
        if (!ModuleHelpers.IsThisModuleActive(gameObject))
        {
            return;
        }
        Bank.Convert(name, multiplier, rule, (Dictionary<string, BankReceipt> receipts, FENRERENError error) =>
        {
            if (receipts != null)
            {
                RaiseBalances(receipts);
            }
            else
            {
                DLog.LogError(error);
                if (OnConvertError != null)
                {
                    OnConvertError(error);
                }
            }
        });
    }

    /// <summary>
    /// Hands the exchange rules of the named currency to callback (an empty list if it is unknown).
    /// </summary>
    public void GetExchangeRules(string name, Action<List<ExchangeRules>> callback)
    {
        Currency.GetAll((Dictionary<string, Currency> currencies, FENRERENError error) =>
        {
            if (currencies != null)
            {
                currencyInfoDict = currencies;
            }
            Currency currency = Currency.GetCachedByName(name);
            if (callback != null)
            {
                callback(currency != null && currency.ExchangeRules != null ? currency.ExchangeRules : new List<ExchangeRules>());
            }
        });
    }

    // Receipts are keyed by currency id; the balances are stored and raised by currency name.
    private void RaiseBalances(Dictionary<string, BankReceipt> receipts)
    {
        Dictionary<string, int> balances = new Dictionary<string, int>();
        foreach (BankReceipt receipt in receipts.Values)
        {
            Currency currency = Currency.GetCachedById(receipt.CurrencyId);
            if (currency != null)
            {
                balances[currency.Name] = receipt.Balance;
                balanceDict[currency.Name] = receipt.Balance;
            }
        }
        if (OnRefreshAllBalances != null)
        {
            OnRefreshAllBalances(balances);
        }
    }
}
