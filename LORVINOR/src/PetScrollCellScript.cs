/*
 * One cell of a scrolling team list. SetUpPets sets the team label and colour and rebuilds
 * petEntitlements from the member ids. It fills the info and heal slots in order, hides leftover
 * containers, and then CheckDeadPetTutorial looks for a pet at zero health or less. When it finds
 * one, it enables the tutorial loader, retrying every second while an object tagged "Tutorial"
 * exists. OnDestroy cancels that retry and drops references.
 */
using System.Collections.Generic;
using LORVINOR.Base;
using UnityEngine;
using FENREREN.Collections;
using System;

public class PetScrollCellScript : MonoBehaviour 
{
    public GameObject[] petContainers;
	public PetInfoContainerScript[] aPetInfoContainerScripts;
	public GamePreviewHealButtonScript[] healButtonScripts;

    public BoxCollider collider;
    public UILabel teamNameLabel;
	public TutorialLoadingScript aTutorialLoadingScript = null;
	public List<Entitlement> petEntitlements = new List<Entitlement>();

    private void Awake() {
         // Stretches the collider to the screen width and keeps its height and depth.
         collider.size = new Vector3(UIPositionHelpUtil.GetScreenWidth(), collider.size.y, collider.size.z);
    }

    public void SetUpPets(int _currentIndex, List<object> memberList, int teamNameIndex, bool isPvP) {
		petEntitlements = null;
		petEntitlements = new List<Entitlement>();
        // Team numbers shown are one-based: index 0 is labelled with 1.
        teamNameLabel.text = Language.Get("LOC_TEAM_TITLE") + " " + (teamNameIndex + 1);
        // Indexes 0 and 1 get their own colours, and every index from 2 upward shares the last
        // one.
        if (teamNameIndex == 0)
        {
            teamNameLabel.color = new Color(0.92156863f, 0.043137256f, 0.7058824f);
        }else if (teamNameIndex == 1)
        {
            teamNameLabel.color = new Color(0, 0.8745098f, 0.5568628f);
        }else
        {
            teamNameLabel.color = new Color(0.6117647f, 0.9607843f, 0);
        }

		bool isIntroPve = false;
		// Only in PvE at main progress level 0, the first member whose asset is named "BirdLevel1"
		// is shown alone. If none matches, the normal loop below runs.
		if (Singleton<UserCustomData>.Instance.GetMainProgressLevel() == 0 && !isPvP) {
			// The foreach casts each element to string, so a list element that is not a string
			// throws InvalidCastException.
			foreach (string petId in memberList) {
				Entitlement entitlement = Singleton<CollectionCore>.Instance.GetEntitlementById(petId);
				if (entitlement != null) {
					AssetInfo assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);
					if(assetInfo != null && assetInfo.asset.Name == "BirdLevel1"){
						petEntitlements.Add(entitlement);
						isIntroPve = true;
						break;
					}
				}
			}
		}

		if (!isIntroPve) {
			foreach (string petId in memberList) {
				Entitlement entitlement = Singleton<CollectionCore>.Instance.GetEntitlementById(petId);
				if (entitlement != null) {
					petEntitlements.Add(entitlement);
				} else if (petId.Equals("yet")) {
					petEntitlements.Add(null);
				}
		    }
		}

        int petCount = 0;
        // Assumes there are no more entries than info, heal and container slots; extra entries
        // would index past the arrays.
        for (petCount = 0; petCount < petEntitlements.Count; petCount++)
        {
            aPetInfoContainerScripts[petCount].SetPetInfo(petEntitlements[petCount], true, null);
            healButtonScripts[petCount].SetEntitlement(petEntitlements[petCount]);
        }
        // Continues from the first unused slot. Example: 2 pets in 3 containers hides container 2.
        for (; petCount < petContainers.Length; petCount++)
        {
            petContainers[petCount].SetActive(false);
        }

		CheckDeadPetTutorial();
	}

	private void CheckDeadPetTutorial() {
		if (aTutorialLoadingScript != null) {
		    foreach (Entitlement entitlement in petEntitlements) {
		        if (entitlement == null) {
		            continue;
		        }
		        AssetInfo assetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);
		        // The Pet is built only to read its current health; null placeholders are skipped
		        // above.
		        Pet pet = new Pet(assetInfo, entitlement);

		        if (pet != null && pet.currentHealth <= 0) {
                    // While another tutorial is showing, this checks again in one second. The loop
                    // stops at the first dead pet found.
                    GameObject tutorialActive = GameObject.FindWithTag("Tutorial");
                    if (tutorialActive != null)
                    {
                        Invoke("CheckDeadPetTutorial", 1.0f);
                    }
                    else
                    {
                        aTutorialLoadingScript.enabled = true;
                    }
                    break;
			    }
		    }
        }
	}

	private void OnDestroy() {
		// Stops a pending retry from running after the cell is gone.
		CancelInvoke("CheckDeadPetTutorial");

		aPetInfoContainerScripts = null;
		petEntitlements = null;
		collider = null;
        teamNameLabel = null;
	}
}
