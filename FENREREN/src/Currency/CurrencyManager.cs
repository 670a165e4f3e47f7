/*
 * Keeps one lazily created manager that caches currency definitions twice, by name and by id. It
 * forwards each request to a controller coroutine started through FENRERENMain. The two fetch
 * methods refresh the caches inside the completion callback, before the caller's callback runs.
 * Balance operations pass results straight through without touching the caches, and Consume and
 * Deposit differ only in the sign of the amount sent.
 */
using System;
using System.Collections.Generic;

using FENREREN.Core;
using FENREREN.Core.Utils;
using FENREREN.Core.Network;
using FENREREN.Core.Storage;

namespace FENREREN.Currency {
	internal class CurrencyManager {
		private CurrencyManager () {
			Logger.I ("Currency is on");
			mController = new CurrencyController ();
			CurrenciesByName = new Dictionary<string, Currency> ();
			CurrenciesById = new Dictionary<string, Currency> ();
		}

		private static CurrencyManager sInstance;
		private CurrencyController mController;

		/// <summary>
		/// The first access builds the instance, which logs, creates the controller and starts with
		/// empty caches.
		/// </summary>
		public static CurrencyManager Instance {
			get {
				if (sInstance == null) {
					sInstance = new CurrencyManager ();
				}
				return sInstance;
			}
		}
		
		internal Dictionary<string, Currency> CurrenciesByName {
			get;
			set;
		}
		internal Dictionary<string, Currency> CurrenciesById {
			get;
			set;
		}
		internal DateTime? LastUpdatedTime {
			get;
			private set;
		}
		/// <summary>
		/// Only stores the value; nothing in this class reads LastUpdatedTime.
		/// </summary>
		internal void UpdateLastUpdatedTime(DateTime? time) {
			LastUpdatedTime = time;
		}
		
		internal void GetAll(Action<Dictionary<string, Currency>, FENRERENError> callback){
			FENRERENMain.StartCoroutine(mController.GetAllCurrencies((currencies, error) => {
				// A null or empty result keeps the previous caches, so a failed fetch does not
				// wipe known currencies.
				if (currencies != null && currencies.Count > 0) {
					this.CurrenciesByName = currencies;
					// The by-id map is rebuilt from the by-name values. Add throws if two
					// currencies share an Id, and that happens inside the callback before the
					// caller is notified.
					this.CurrenciesById = new Dictionary<string, Currency>();
					foreach (Currency c in this.CurrenciesByName.Values) {
						this.CurrenciesById.Add(c.Id, c);
					}
				}
				if (callback != null) {
					callback(currencies, error);
				}
			}));
		}

		internal void GetById(string currencyId, Action<Currency, FENRERENError> callback){
			FENRERENMain.StartCoroutine(mController.GetCurrencyTypeById(currencyId, (currency, error) => {
				if (currency != null) {
					// Indexer assignment inserts or replaces the entry, so refetching a known
					// currency never throws on a duplicate key.
					this.CurrenciesByName[currency.Name] = currency;
					this.CurrenciesById[currency.Id] = currency;
				}
				if (callback != null) {
					callback(currency, error);
				}
			}));
		}

		internal void Consume(string profileId, int amount, int ruleIndex, Currency currency, Action<BankReceipt, FENRERENError> callback){
			// The check throws synchronously, before any coroutine starts, so the callback is
			// never called for a zero or negative amount.
			if (amount <= 0) {
				throw new ArgumentException("Amount must be larger than zero");
			}
			// The amount is negated for the controller; for example, Consume(…, 5, …) sends -5.
			FENRERENMain.StartCoroutine(mController.UpdateCurrency (-amount, ruleIndex, profileId, currency, callback));
		}

		internal void Deposit(string profileId, int amount, int ruleIndex, Currency currency, Action<BankReceipt, FENRERENError> callback){
			if (amount <= 0) {
				throw new ArgumentException("Amount must be larger than zero");
			}
			FENRERENMain.StartCoroutine(mController.UpdateCurrency (amount, ruleIndex, profileId, currency, callback));
		}

		internal void ViewBalance(string profileId, int ruleIndex, string currencyId, Action<BankReceipt, FENRERENError> callback){
			FENRERENMain.StartCoroutine(mController.ViewBalance (profileId, ruleIndex, currencyId, callback));
		}
		
		internal void ViewAllBalances(string profileId, int ruleIndex, Action<Dictionary<string, BankReceipt>, FENRERENError> callback){
			FENRERENMain.StartCoroutine(mController.ViewAllBalances (profileId, ruleIndex, callback));
		}

		internal void Convert(string profileId, int amount, int ruleIndex, Currency currency, Action<Dictionary<string, BankReceipt>, FENRERENError> callback){
			// Unlike Consume and Deposit, the amount is passed on without a range check.
			FENRERENMain.StartCoroutine(mController.Convert (amount, ruleIndex, profileId, currency, callback));
		}
	}
}
