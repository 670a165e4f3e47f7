using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Lib.MiniJSON;
using FENREREN.Core;
using FENREREN.Core.Analytics;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;

namespace FENREREN.Currency
{
	/// <summary>
	/// Currency controller communicate http client to synchronize from/to Bank.
	/// also return Currency object when synchronize made.
	/// </summary>
	internal class CurrencyController {
		private const string CONFIG    = "config";
		private const string CURRENCY  = "currencies";
		private const string PROFILE   = "profiles";
		private const string CONVERT   = "convert";
		
		/// <summary>
		/// package Http Request and call backs server to synchronize all currency. 
		/// </summary>
		/// <returns>return the http client request handling.</returns>
		/// <param name="callback">call back server process.</param>
		internal IEnumerator GetAllCurrencies(Action<Dictionary<string,Currency>, FENRERENError> callback) 
		{
			// Resolves to the v1 config/currencies collection; the result is keyed by currency
			// name, so a later entry with the same name replaces an earlier one.
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, CONFIG, CURRENCY);
			return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, delegate(ResponseData responseData) {
				Dictionary<string,Currency> dict = null;
				if (!responseData.IsResourcesEmpty()) {
					dict = new Dictionary<string,Currency>();
					for (int i = 0; i < responseData.resources.Count; ++i) {
						// Only resources that are currencies and are offered on the running
						// platform are kept; others are dropped without notice.
						if (Currency.IsCurrencyOnly(responseData.resources[i]) && Currency.IsCurrentPlatform(responseData.resources[i])) {
							Currency cur = new Currency(responseData.resources[i]);
							dict[cur.Name] = cur;
						}
					}
				}
				// On success the callback always gets a dictionary, empty when nothing matched; on
				// error with no resources it gets null.
				if (responseData.Error == null && dict == null) {
					dict = new Dictionary<string, Currency>();
				}
                callback?.Invoke(dict, responseData.Error);
			});
		}

		/// <summary>
		/// package Http Request and call backs server to synchronize currency type.
		/// </summary>
		/// <returns>return the http client request handling.</returns>
		/// <param name="currencyId">Currency identifier.</param>
		/// <param name="callback">call back server process.</param>
		internal IEnumerator GetCurrencyTypeById(string currencyId, Action<Currency, FENRERENError> callback)
		{
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, CONFIG,  CURRENCY, currencyId);
			return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, delegate(ResponseData responseData) {
                Currency currency = null;
				// Only the first resource is read; if it is not a currency for this platform the
				// callback gets null even when no error is reported.
				if (!responseData.IsResourcesEmpty() && Currency.IsCurrencyOnly(responseData.resources[0]) && Currency.IsCurrentPlatform(responseData.resources[0])) {
					currency = new Currency(responseData.resources[0]);
				}
                callback?.Invoke(currency, responseData.Error);
			});
		}

		/// <summary>
		/// package Http Request and call backs server to synchronize''s currency credit and debit balance.
		/// </summary>
		/// <returns>return the http client request handling.</returns>
		/// <param name="amount">Amount.</param>
		/// <param name="ruleIndex">Rule index.</param>
		/// <param name="profileId">Profile identifier.</param>
		/// <param name="currency">Currency identifier.</param>
		/// <param name="callback">call back server process.</param>
		internal IEnumerator UpdateCurrency(int amount, int ruleIndex, string profileId, Currency currency, Action<BankReceipt, FENRERENError> callback)
		{
			// The platform is sent as a one-element list, and the IP address is the one captured
			// when the device profile was built.
			Dictionary<string, object> requestParamerters = new Dictionary<string, object>()
			{
				{"name", currency.Name},
				{"developerId", currency.DeveloperId},
				{"platform", new List<string>{Util.GetPlatform()}},
				{"profileId", profileId},
				{"amount", amount},
				{"ruleIndex", ruleIndex},
				{"ipAddress", FENRERENMain.Settings.DeviceProfile.IpAddress}
			};

			// Resolves to profiles/{profileId}/currencies/{currencyId}; a null currency throws
			// here before any request is made.
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, CURRENCY, currency.Id);
			return FENRERENMain.RestClient.putMethod(url, ContentType.APPLICATION_JSON, null, requestParamerters, delegate(ResponseData responseData) {
				BankReceipt receipt = null;
				// The receipt is null whenever the response has no resources, so callers must
				// check both arguments.
				if (!responseData.IsResourcesEmpty()) {
					receipt = new BankReceipt(responseData.resources[0]);
				}
                callback?.Invoke(receipt, responseData.Error);
			});
		}

		/// <summary>
		/// package Http Request and call backs server to synchronize balance of currency spesific.
		/// </summary>
		/// <returns>return the http client request handling.</returns>
		/// <param name="profileId">Profile identifier.</param>
		/// <param name="ruleIndex">Rule index.</param>
		/// <param name="currencyId">Currency identifier.</param>
		/// <param name="callback">call back server process.</param>
		internal IEnumerator ViewBalance(string profileId, int ruleIndex, string currencyId, Action<BankReceipt, FENRERENError> callback)
		{
			// ruleIndex travels as a request parameter on this GET, not in the path.
			Dictionary<string, object> requestParamerters = new Dictionary<string, object>()
			{
				{"ruleIndex", ruleIndex}
			};
			
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, CURRENCY, currencyId);
			return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, requestParamerters, delegate(ResponseData responseData) {
				BankReceipt receipt = null;
				if (!responseData.IsResourcesEmpty()) {
					receipt = new BankReceipt(responseData.resources[0]);
				}
                callback?.Invoke(receipt, responseData.Error);
			});
		}

		/// <summary>
		/// package Http Request and call backs server to synchronize received amount of currencies balance.
		/// </summary>
		/// <returns>return the http client request handling.</returns>
		/// <param name="profileId">Profile identifier.</param>
		/// <param name="ruleIndex">Rule index.</param>
		/// <param name="callback">call back server process.</param>
		internal IEnumerator ViewAllBalances(string profileId, int ruleIndex, Action<Dictionary<string,BankReceipt>, FENRERENError> callback) 
		{
			Dictionary<string, object> requestParamerters = new Dictionary<string, object>()
			{
				{"ruleIndex", ruleIndex}
			};
			
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, CURRENCY);
			return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, requestParamerters, delegate(ResponseData responseData) {
				Dictionary<string, BankReceipt> dict = null;
				// Receipts are keyed by currency id; a duplicate is logged and reported as an
				// analytics exception, then the later receipt wins.
				if (!responseData.IsResourcesEmpty()) {
					dict = new Dictionary<string,BankReceipt>();
					for (int i = 0; i < responseData.resources.Count; ++i) {
						BankReceipt receipt = new BankReceipt(responseData.resources[i]);
						if (dict.ContainsKey(receipt.CurrencyId)) {
							string err = "CurrencyController: ViewAllBalances: duplicate key found in receipts dictionary: " + receipt.CurrencyId;
							Logger.E(err);
							Dictionary<string, string> errorData = new Dictionary<string, string>();
							errorData["message"] = err;
							errorData["data"] = Json.Serialize(responseData.resources);
							AnalyticsManager.Instance.mFENRERENAnalyticsService.PostEvent("exception", errorData);
						}
						dict[receipt.CurrencyId] = receipt;
					}
				}
				// As with GetAllCurrencies, a successful empty reply yields an empty dictionary
				// rather than null.
				if (dict == null && responseData.Error == null) {
					dict = new Dictionary<string, BankReceipt>();
				}
                callback?.Invoke(dict, responseData.Error);
			});
		}

		/// <summary>
		/// package Http Request and call backs server to synchronize currency transfer each to other currency balance.
		/// </summary>
		/// <returns>return the http client request handling.</returns>
		/// <param name="amount">Amount.</param>
		/// <param name="ruleIndex">Rule index.</param>
		/// <param name="profileId">Profile identifier.</param>
		/// <param name="currency">Currency identifier.</param>
		/// <param name="callback">call back server process.</param>
		internal IEnumerator Convert(int amount, int ruleIndex, string profileId, Currency currency, Action<Dictionary<string, BankReceipt>, FENRERENError> callback)
		{
			// The amount is sent under "coefficient", unlike UpdateCurrency which sends it as
			// "amount".
			Dictionary<string, object> requestParamerters = new Dictionary<string, object>()
			{
				{"name", currency.Name},
				{"developerId", currency.DeveloperId},
				{"platform", new List<string>{Util.GetPlatform()}},
				{"active", currency.Active},
				{"profileId", profileId},
				{"coefficient", amount},
				{"ruleIndex", ruleIndex},
				{"ipAddress", FENRERENMain.Settings.DeviceProfile.IpAddress}
			};

			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, CURRENCY, currency.Id, CONVERT);
			return FENRERENMain.RestClient.putMethod(url, ContentType.APPLICATION_JSON, null, requestParamerters, delegate(ResponseData responseData) {
				Dictionary<string, BankReceipt> dict = null;
				if (!responseData.IsResourcesEmpty()) {
					dict = new Dictionary<string, BankReceipt>();

					// The reply must hold "from" and "to" objects; the result dictionary always
					// has exactly those two keys when resources exist.
					var result = responseData.resources[0];
					var from = result["from"] as Dictionary<string, object>;
					var fromReceipt = new BankReceipt(from);
					dict.Add("from", fromReceipt);

					var to = result["to"] as Dictionary<string, object>;
					var toReceipt = new BankReceipt(to);
					dict.Add("to", toReceipt);
				}
                callback?.Invoke(dict, responseData.Error);
			});
		}
	}
}
