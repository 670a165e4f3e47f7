/*
 * Builds a GET request to the V1 "config" endpoint and returns its enumerator without starting it,
 * so the caller has to run it. The first returned resource becomes a Version. When there are none,
 * the callback gets null with the response's error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Collections;
using FENREREN.Core.Network;
using FENREREN.Lib.MiniJSON;

namespace FENREREN.Core.Configuration {
	/// <summary>
	/// Fetches the version config for the current client from the shared FENRERENMain.RestClient,
	/// which must be set before use.
	/// </summary>
	internal class VersionController {
		private const string CONFIG = "config";

		public VersionController() {}

		internal IEnumerator GetVersionById(string version, bool includeCustom, Action<Version, FENRERENError> callback) {
			Dictionary<string, object> requestParams = new Dictionary<string, object>();
			// "fields=custom" is added only when includeCustom is true. Otherwise the request has
			// no parameters.
			if (includeCustom) {
				requestParams.Add("fields", "custom");
			}

			string endpoint = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, new string[] {CONFIG});
			return FENRERENMain.RestClient.getMethod(endpoint, ContentType.APPLICATION_JSON, null, requestParams,
					new ResponseDataHandler(responseData => {
				if (callback != null) {
					if (!responseData.IsResourcesEmpty()) {
						callback(Version.CreateSingle(responseData.resources[0]), responseData.Error);
					}
					else {
						callback(null, responseData.Error);
					}
				}
			}));
		}
	}
}
