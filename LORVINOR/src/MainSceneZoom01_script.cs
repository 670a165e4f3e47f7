using UnityEngine;

public class MainSceneZoom01_script : MonoBehaviour
{
		// Tutorial : MainSceneZoom_01
		// Attach this script to zoom

		void Awake ()
		{
				// At main progress level 0 the zoom tutorial is removed before it can show.
				if (LORVINOR.Base.Singleton <UserCustomData>.Instance.GetMainProgressLevel () == 0) {
						Destroy (gameObject);
				}
		}
}
