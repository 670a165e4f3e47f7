/*
 * Builds REST requests for energy, treated as currency resources that Energy.IsEnergy and
 * Energy.IsCurrentPlatform accept. It covers listing and reading definitions, changing a profile's
 * amount, and reading a profile's current amount. Each method only returns the IEnumerator from
 * RestClient, so nothing is sent until a caller runs it as a coroutine. Each response is converted
 * into Energy or InquiryReceipt objects inside the completion lambda. The response's Error is
 * always passed to the callback along with whatever could be built.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FENREREN.Core;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;

namespace FENREREN.Energy {
	internal class EnergyController {

		/// <summary>
		/// These are URL path segments. Definitions live under config/currencies, and per-profile
		/// amounts live under profiles/{profileId}/currencies/{id}, in the array order passed to
		/// GetUrl.
		/// </summary>
		private const string CONFIG = "config";
		private const string CURRENCY = "currencies";
		private const string PROFILE = "profiles";

		internal EnergyController() {

		}

		internal IEnumerator GetAllEnergy(Action<Dictionary<string, Energy>, FENRERENError> callback) {
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { CONFIG, CURRENCY });
			return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, (responseData) => {
				Dictionary<string, Energy> energies = null;
				if(!responseData.IsResourcesEmpty()) {
					energies = new Dictionary<string, Energy>();
					// Results are keyed by Name, so a later resource with the same name replaces
					// an earlier one.
					for(int i = 0; i < responseData.resources.Count; ++i) {
						if(Energy.IsEnergy(responseData.resources[i]) && Energy.IsCurrentPlatform(responseData.resources[i])) {
							Energy resource = new Energy(responseData.resources[i]);
							energies[resource.Name] = resource;
						}
					}
				}
				// The callback gets null only when nothing was built and an error exists; a
				// successful reply with no matching energy yields an empty dictionary.
				if(energies == null && responseData.Error == null) {
					energies = new Dictionary<string, Energy>();
				}
				if(callback != null) {
					callback(energies, responseData.Error);
				}
			});
		}

		internal IEnumerator GetEnergy(string energyId, Action<Energy, FENRERENError> callback) {
			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { CONFIG, CURRENCY, energyId });
			return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, null, (responseData) => {
				Energy energy = null;
				// Only the first resource is examined. If it is not energy or belongs to another
				// platform, the callback receives null even without an error.
				if(!responseData.IsResourcesEmpty() && Energy.IsEnergy(responseData.resources[0]) && Energy.IsCurrentPlatform(responseData.resources[0])) {
					energy = new Energy(responseData.resources[0]);
				}
				if (callback != null) {
					callback(energy, responseData.Error);
				}
			});
		}

		internal IEnumerator UpdateEnergy(int amount, int ruleIndex, string profileId, Energy energy, Action<InquiryReceipt, FENRERENError> callback) {
			// The amount is sent unchanged, together with the energy's identity, the current
			// platform as a one-element list and the device's IP address.
			Dictionary<string, object> package = new Dictionary<string, object>();
			package.Add("name", energy.Name);
			package.Add("developerId", energy.DeveloperId);
			package.Add("platform", new List<string> {
				Util.GetPlatform()
			});
			package.Add("profileId", profileId);
			package.Add("amount", amount);
			package.Add("ruleIndex", ruleIndex);
			package.Add("ipAddress", FENRERENMain.Settings.DeviceProfile.IpAddress);

			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, profileId, CURRENCY, energy.Id});
			// The receipt is built from the first resource only; an empty reply gives a null
			// receipt.
			return FENRERENMain.RestClient.putMethod(url, ContentType.APPLICATION_JSON, null, package, (responseData) => {
				InquiryReceipt inquiryReceipt = null;
				if(!responseData.IsResourcesEmpty()) {
					inquiryReceipt = new InquiryReceipt(responseData.resources[0]);
				}
				if (callback != null) {
					callback(inquiryReceipt, responseData.Error);
				}
			});
		}

		internal IEnumerator GetCurrentEnergy(string profileId, int ruleIndex, string currencyId, Action<InquiryReceipt, FENRERENError> callback) {
			// Only ruleIndex is sent; it is handed to getMethod as the request data alongside the
			// profile and currency ids in the path.
			var package = new Dictionary<string, object>();
			package.Add("ruleIndex", ruleIndex);

			string url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] { PROFILE, profileId, CURRENCY, currencyId});
			return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, package, (responseData) => {
				InquiryReceipt inquiryReceipt = null;
				if(!responseData.IsResourcesEmpty()) {
					inquiryReceipt = new InquiryReceipt(responseData.resources[0]);
				}
				if (callback != null) {
					callback(inquiryReceipt, responseData.Error);
				}
			});
		}
	}
}
