/*
 * Shows the current user's mail count in a label. At Start it subscribes to the mail event and
 * requests that user's mail; the first reply unsubscribes and, when its data is not null, sets the
 * label to the number of entries.
 */
using UnityEngine;
using LORVINOR.Base;
using LORVINOR.Services;
using System.Collections.Generic;

public class MailCounterLabelScript : MonoBehaviour
{
	#region Public Variables

	public UILabel mailCounter;

	#endregion
	
	#region Initialization

	void Start ()
	{
		Singleton<BaaSManager>.Instance.OnGetMail += HandleGetMail;
		Singleton<BaaSManager>.Instance.GetMailById(Singleton<UserCore>.Instance.mUser.UserId);
	}
	
	void HandleGetMail (Dictionary<string, object> data)
	{
		Singleton<BaaSManager>.Instance.OnGetMail -= HandleGetMail;
		if (data != null) {
			mailCounter.text = data.Count.ToString ();
		}
	}

	#endregion
	
	#region Cleanup

	void OnDestroy ()
	{
		mailCounter = null;
	}

	#endregion
	
}
