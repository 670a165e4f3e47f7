/*
 * When enabled with isAutoTrigger set, sends functionName to functionCallTargetObj after
 * triggerTimer seconds. Disabling the object cancels a send that is still pending.
 */
using UnityEngine;

public class TutorialItemControlScript : MonoBehaviour
{
		public bool isAutoTrigger;
		public float triggerTimer;
		public GameObject functionCallTargetObj;
		public string functionName;
		
		void OnEnable ()
		{
				if (isAutoTrigger) {
						Invoke ("triggerAction", triggerTimer);
				}
		}
		
		void triggerAction ()
		{
				functionCallTargetObj.SendMessage (functionName);
		}
		
		void OnDisable ()
		{
				CancelInvoke ("triggerAction");
		}
}
