/*
 * Holds button callbacks for a tutorial prefab. Each one advances the LoadedTutorialManager on the
 * same object, then starts a half-second hole-in-centre transition to another scene.
 */
using UnityEngine;

public class LostTutorialScript : MonoBehaviour
{
		#region Button Callback Events
		private void MoveToGacha ()
		{
				// Advancing first means that, on the last step, progress is saved before the scene
				// changes.
				GetComponent <LoadedTutorialManager> ().NextButtonPressed ();
				SceneTransitionController.Instance.LoadLevel ("Gacha", 
			                                              0.5f, 
			                                              0.5f, 
			                                              SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
		}
		
		private void MoveToCollection ()
		{
				GetComponent <LoadedTutorialManager> ().NextButtonPressed ();
				SceneTransitionController.Instance.LoadLevel ("Collections", 
			                                              0.5f, 
			                                              0.5f, 
			                                              SCENE_TRANSITION_TYPE.HOLE_IN_CENTER);
		}

		#endregion
}
