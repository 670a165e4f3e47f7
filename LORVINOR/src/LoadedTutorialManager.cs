using UnityEngine;
using System;
using System.Collections.Generic;

using FENREREN.Core.Analytics;

/// <summary>
/// Loaded tutorial manager.
/// This manager is for handling loaded tutorials which are gotten cact loaded
/// </summary>
public class LoadedTutorialManager : MonoBehaviour
{
		public GameObject[] tutorialObjects;
		private Tutorial_Parent tParent;
		private Tutorial_Child tChild;
		private List<UICamera> uiCameras = new List<UICamera> ();
		
		public void SetTutorial (Tutorial_Parent _tParent, Tutorial_Child _tChild)
		{
				// Only when more than one "Tutorial" object exists, every tagged object whose name
				// differs from this one is destroyed, so objects with the same name as this one
				// survive.
				GameObject[] allot = GameObject.FindGameObjectsWithTag ("Tutorial");
				if (allot != null && allot.Length > 1) {
						foreach (GameObject obj in allot) {
								if (!obj.name.Equals (this.gameObject.name)) {
										Debug.LogError ("---- destroying old tutorial");
										Destroy (obj);
								}
						}
				}
				
				tParent = _tParent;
				tChild = _tChild;

				// turn off all tutorials first
				foreach (GameObject go in tutorialObjects) {
						go.SetActive (false);
				}
				
				// play first tutorial
				tutorialObjects [0].SetActive (true);
				

					
				// remove scroll camera functionalities during this tutorial
				if (GameObject.FindGameObjectsWithTag ("scrollCamera") != null) {
						// Disabled cameras are remembered so OnDestroy can re-enable them however
						// this object is destroyed.
						GameObject[] UICamTag = GameObject.FindGameObjectsWithTag ("scrollCamera");
						foreach (GameObject uiCam in UICamTag) {
								UICamera temp = uiCam.GetComponent <UICamera> ();
								if (temp != null) {
										uiCameras.Add (temp);
										temp.enabled = false;
								}
						}
				}

				// analytics
				Dictionary<string, string> dicAnalytics = new Dictionary<string, string> ();
				dicAnalytics ["parent"] = _tParent.name;
				dicAnalytics ["child"] = _tChild.name;
				AnalyticsManager.Instance.PostEvent ("set_tutorial", dicAnalytics);
		}

		// button press events
		public void NextButtonPressed ()
		{
				// find to activate next tutorial
				int nextIndex = 0;
				// The first active page wins; if none is active, nextIndex stays 0 and the first
				// page is shown again.
				for (int i = 0; i < tutorialObjects.Length; i++) {
						
						GameObject tut = tutorialObjects [i];
						if (tut.activeSelf) {
								nextIndex = i + 1;
								tut.SetActive (false);
								break;
						}
				}
				
				if (nextIndex < tutorialObjects.Length) {
						// play next tutorial
						tutorialObjects [nextIndex].SetActive (true);
				} else {
						// no tutorial left, removing this tutorial
						// update tutorial data
						CustomPlayerPrefs.SetTutorial ("tutorial_" + tParent.parentObject, tChild.index + 1);
						if (LORVINOR.Base.Singleton <UserCustomData>.Instance.userBaaSData != null) {
								List<object> list = new List<object> ();
				
								// Each entry is "parentObject,savedIndex", e.g. saved 2 for "Gacha"
								// gives "Gacha,2"; every parent is listed, this one with its new index.
								for(int i = 0; i < LORVINOR.Base.Singleton <TutorialDataManager>.Instance.tutorialData.Count; i++) {
										Tutorial_Parent tp = LORVINOR.Base.Singleton <TutorialDataManager>.Instance.tutorialData [i];
										if (tp != null) {
												int tutorialIndex = CustomPlayerPrefs.GetTutorial ("tutorial_" + tp.parentObject);
												string str = tp.parentObject + "," + tutorialIndex.ToString ();
												list.Add (str);
										}
								}
								LORVINOR.Base.Singleton <BaaSManager>.Instance.UpdateTutorialProgression (LORVINOR.Base.Singleton <UserCustomData>.Instance.userBaaSData ["objectId"].ToString (), list);

						}
						
						// Runs before Destroy so the special-case scripts on this object are still
						// reachable.
						CheckSpecialCases ();
						
						// reset backbutton flag
						LORVINOR.Base.Singleton <AndroidBackButton>.Instance.backButtonEnabled = true;
						// destroy this loaded tuto
						Destroy (gameObject);
				}
		}

		/// <summary>
		/// At most one case is handled; the Gacha check comes first and returns.
		/// </summary>
		private void CheckSpecialCases ()
		{
				GachaTutorial_01_script script = GetComponent <GachaTutorial_01_script> ();
				if (script != null) {
						script.OpenGamePreview ();
						return;
				}
				
				GamePreviewTutorial_01_script gscript = GetComponent <GamePreviewTutorial_01_script> ();
				if (gscript != null) {
						gscript.finalNextButtonPressed ();
						LORVINOR.Base.Singleton <LoadingSpinner>.Instance.DisableLoadingSpinner ();
						return;
				}
		}
		
		/// <summary>
		/// Restores the scroll cameras disabled in SetTutorial.
		/// </summary>
		void OnDestroy ()
		{
				if (uiCameras != null && uiCameras.Count > 0) {
						foreach (UICamera temp in uiCameras) {
								temp.enabled = true;
						}
				}
				tutorialObjects = null;
				Resources.UnloadUnusedAssets ();
		}
}
