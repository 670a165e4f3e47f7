/*
 * On click, sends a Facebook app request using the app_non_users filter, with message and title
 * read from ConfigDataManager, and logs the response text when it is not empty.
 */
using UnityEngine;
using System.Collections.Generic;

using LORVINOR.Base;

public class AppRequestScript : MonoBehaviour {
	void OnClick() {
        Debug.Log("CLICK!!!");

        List<object> filters = new List<object>();
		string NON_USERS_FILTER = "app_non_users";
		filters.Add(NON_USERS_FILTER);
		FB.AppRequest(Singleton<ConfigDataManager>.Instance.GetConfigValue("app_request_text").ToString(), null, filters, null, null, string.Empty, Singleton<ConfigDataManager>.Instance.GetConfigValue("app_request_title").ToString(), delegate(FBResult response) {
			if (response == null || string.IsNullOrEmpty(response.Text)) return;
			
			Debug.Log(response.Text);
		});
    }
}
