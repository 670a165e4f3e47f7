/*
 * Decides on Start whether this object's tutorial should run, and looks up its Tutorial_Parent by
 * the object's name. It picks the child step from the saved progress index. If the step's
 * requirements on other parents' progress are met, it disables the back button and either
 * instantiates the step's prefab and hands it to LoadedTutorialManager, or records a prefab-less
 * step as done. OnTutorialOn fires whenever StartLoadingTutorial runs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Tutorial loading script.
/// attach this script to the *object with the tutorial require
/// </summary>
public class TutorialLoadingScript : MonoBehaviour
{
		private string ParentObjectName;
		
		private Tutorial_Parent tParent;
		private Tutorial_Child tChild;
		private int currentTutorialChildIndex;
		
		private GameObject tutorialObject;
		public bool isTutorialOn = false;

		public event Action <bool> OnTutorialOn;

		// Use this for initialization
		void Start ()
		{
				bool isDoingTutorial = false;

				// if comming from main sceen
				if (!LORVINOR.Base.Singleton <LevelInfoContainerScript>.Instance.isComingFromPreviousGame) {
						// Either condition can switch the tutorial on, and neither switches it
						// off.
						isDoingTutorial = true;
				}
				
				// check the world tut
				GameObject mainCube = GameObject.Find ("MainLevelCubes_World1");
				if (mainCube != null) {
						if (LORVINOR.Base.Singleton <UserCustomData>.Instance.GetMainProgressLevel () != 0) {
								isDoingTutorial = true;
						}
				}
				
				// start setup tutorial
				if (isDoingTutorial) {
						ParentObjectName = this.gameObject.name;
						SetupTutorial ();
				}
		}
		
		public void SetupTutorial ()
		{
				// find tutorial data by object name
				tParent = LORVINOR.Base.Singleton <TutorialDataManager>.Instance.GetTutorialParent (ParentObjectName);
				
				if (tParent != null) {
						currentTutorialChildIndex = CustomPlayerPrefs.GetTutorial ("tutorial_" + tParent.parentObject);

						// With three children, saved values 0 to 3 start a step. A value of 4 or
						// more goes to the else branch, where GamePreview_v2 starts its preview
						// animation directly.
						if (tParent.tutorialChildren.Count > 0 && currentTutorialChildIndex <= tParent.tutorialChildren.Count) {
								StartLoadingTutorial ();
						} else {
								if (this.gameObject.name.Equals ("GamePreview_v2")) {
										this.gameObject.GetComponent <GamePreviewController> ().StartGamePreviewAnimation (false);
								}
						}
				}
		}
		
		// start loading tutorial
		public void StartLoadingTutorial ()
		{
				// Saved values 0 and 1 both select child 0, and any other saved n selects child
				// n-1.
				int index = currentTutorialChildIndex == 0 ? 0 : currentTutorialChildIndex - 1;
				tChild = tParent.tutorialChildren [index];
				
				// check the requirements
				Dictionary<string, string> requirementPair = tChild.requirements;
				
				bool isPassed = false;
				
				if (requirementPair.Count == 0) {
						isPassed = true;
				} else {
						foreach (KeyValuePair <string, string> requirement in requirementPair) {
								string requiredKey = requirement.Key;
								// Each key is another parent's numeric id and each value is the
								// minimum saved index. Both must parse as int, or int.Parse
								// throws.
								int requiredValue = int.Parse (requirement.Value);

								Tutorial_Parent reqVar_TParent = LORVINOR.Base.Singleton <TutorialDataManager>.Instance.GetTutorialParent (int.Parse (requiredKey));

								// A requirement whose parent is not found is skipped, so if none
								// is found isPassed stays false. The first unmet requirement fails
								// the whole check.
								if (reqVar_TParent != null) {
									    int tutorialIndex = CustomPlayerPrefs.GetTutorial ("tutorial_" + reqVar_TParent.parentObject);

										if (tutorialIndex >= requiredValue) {
												
												isPassed = true;
										} else {

										isPassed = false;
										break;
								}
						}
				}
		}

		if (isPassed) {
				// set flag for backbutton
				LORVINOR.Base.Singleton <AndroidBackButton>.Instance.backButtonEnabled = false;
				isTutorialOn = true;
						// if there is a loaded tutorial, load and setup
						if (!string.IsNullOrEmpty (tChild.prefabName)) {
								tutorialObject = (GameObject)Instantiate (Resources.Load (tChild.prefabName) as GameObject);
								if (tutorialObject != null) {
										LoadedTutorialManager ltm = tutorialObject.GetComponent <LoadedTutorialManager> ();
										if (ltm != null) {
												ltm.SetTutorial (tParent, tChild);
										}
								}
						} else {
								// update the data to reflect the prefab with only collider
								CustomPlayerPrefs.SetTutorial ("tutorial_" + tParent.parentObject, tChild.index + 1);
						}
				}



				// Listeners receive false when the requirements failed.
				if (OnTutorialOn != null) {
						OnTutorialOn.Invoke (isTutorialOn);
				}
		}
}
