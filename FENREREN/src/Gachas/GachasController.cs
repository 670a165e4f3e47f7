/*
 * Builds REST requests for gacha configs, gacha products and gacha purchases, and returns the
 * request coroutines for the caller to start. Nothing is sent until the returned IEnumerator is
 * started. Each response handler turns the resources into models and calls back with the response
 * error. Single-item calls treat empty resources as a null result, while list calls decide by the
 * error alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENREREN.Core;
using FENREREN.Core.Network;
using FENREREN.Core.Utils;

namespace FENREREN.Gachas
{
    internal class GachasController
    {
        private const string CONFIG = "config";
        private const string GACHA = "gachas";
        private const string PROFILE = "profiles";
        /// <summary>
        /// PRODUCT already holds a slash-separated path and is passed to GetUrl as one part.
        /// </summary>
        private const string PRODUCT = "config/products";

        public GachasController()
        {
        }

        internal IEnumerator GetGachaById(string gachaId, Action<Gacha, FENRERENError> callback)
        {
            var url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, CONFIG, GACHA, gachaId);
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, parameters, responseData =>
            {
                if(callback != null)
                {
                    // Only the first resource is used. When resources are empty the result is null
                    // and the error, which may itself be null, is passed through, so callers must
                    // treat a null result with a null error as not found.
                    if (!responseData.IsResourcesEmpty())
                    {
                        callback(Gacha.CreateGacha(responseData.resources[0]), responseData.Error);
                    }
                    else
                    {
                        callback(null, responseData.Error);
                    }
                }
            });
        }

        internal IEnumerator GetAllGachas(Action<List<Gacha>, FENRERENError> callback)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            var url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, CONFIG, GACHA);

            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, parameters, responseData =>
            {
                if(callback != null)
                {
                    // An error yields a null list. Otherwise CreateMultiple turns null or empty
                    // resources into an empty list, so success always gives a non-null list.
                    if (responseData.Error != null)
                    {
                        callback(null, responseData.Error);
                    }
                    else
                    {
                        callback(Gacha.CreateMultiple(responseData.resources), responseData.Error);
                    }
                }
            });
        }

        internal IEnumerator PurchaseGacha(string profileId, string gachaId, string productId , Action<List<Dictionary<string, object>>, FENRERENError> callback)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The parameters carry the product id, the platform from Util.GetPlatform, and the
            // device IP address from the settings.
            parameters.Add("productId", productId);
            parameters.Add("platform", Util.GetPlatform());
            parameters.Add("ipAddress", FENRERENMain.Settings.DeviceProfile.IpAddress);

            // The purchase is addressed under the profile, with path parts profiles, profileId,
            // gachas and gachaId, and sent with putMethod.
            var url = FENRERENMain.RestClient.GetUrl(UrlVersion.V1, PROFILE, profileId, GACHA, gachaId);

            return FENRERENMain.RestClient.putMethod(url, ContentType.APPLICATION_JSON, null, parameters ,responseData =>
            {
                if(callback != null)
                {
                    if (!responseData.IsResourcesEmpty())
                    {
                        // The raw resource dictionaries are passed back unparsed; empty resources
                        // give null.
                        callback(responseData.resources, responseData.Error);
                    }
                    else
                    {
                        callback(null, responseData.Error);
                    }
                }
            });
        }

        internal IEnumerator GetGachasProductById(string productId, Action<GachaInput, FENRERENError> callback)
        {
            var url = FENRERENMain.RestClient.GetUrl (UrlVersion.V1, PRODUCT,productId);
       
            // Unlike the other calls, this one passes null instead of an empty parameter
            // dictionary.
            return FENRERENMain.RestClient.getMethod (url, ContentType.APPLICATION_JSON,null,null,responseData => {
                if (callback != null) {
                    if (!responseData.IsResourcesEmpty ()) {
                        callback (GachaInput.CreateProduct (responseData.resources [0]), responseData.Error);
                    } else {
                        callback (null , responseData.Error);
                    }
                }

            });
        }

        internal IEnumerator GetAllGachasProducts(Action<List<GachaInput>, FENRERENError> callback)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            var url = FENRERENMain.RestClient.GetUrl (UrlVersion.V1, PRODUCT);

            return FENRERENMain.RestClient.getMethod(url, ContentType.APPLICATION_JSON, null, parameters, responseData =>
            {
                if(callback != null)
                {
                    if (responseData.Error != null)
                    {
                        callback(null, responseData.Error);
                    }
                    else
                    {
                        // Same rule as GetAllGachas: an error means a null list, and success means
                        // a list that may be empty.
                        callback(GachaInput.CreateMultiple(responseData.resources), responseData.Error);
                    }
                }
            });
        }
    }
}
