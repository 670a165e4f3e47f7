/*
 * Fills up to three pet preview slots, setting each slot's PetInfoContainerScript either from
 * entitlement ids or from ready-made Pet objects. Only the id overload records the pets it shows
 * in petList, and the Pet overload lays out one or two pets in a fixed arrangement.
 */
using UnityEngine;
using System.Collections.Generic;
using FENREREN.Collections;
using LORVINOR.Base;

public class GamePreviewMyPetScript : MonoBehaviour {
	public GameObject[] petInfoObj;
	public List<Pet> petList = new List<Pet> ();

	/// <summary>
	/// Slot i follows entry i, so the list must not be longer than petInfoObj. An id with no
	/// entitlement leaves its slot untouched, and an id whose asset info is missing hides its slot.
	/// petList is appended to and never cleared here, so a second call adds to the earlier entries.
	/// </summary>
	public void SetupPets(List<System.Object> entitlementIds)
	{
		for (int i = 0; i < entitlementIds.Count; i++) {
			string ecode = entitlementIds [i].ToString ();
			Entitlement entitlement = CollectionCore.Instance.GetEntitlementById (ecode);
			if (entitlement != null) {
				AssetInfo assetInfo = CollectionCore.Instance.GetAssetInfoByName (entitlement.AssetName);
				if (assetInfo != null) {
					petInfoObj [i].SetActive (true);
					petList.Add (new Pet (assetInfo, entitlement));
					petInfoObj [i].GetComponent<PetInfoContainerScript> ().SetPetInfo (entitlement, true, null);
				} else {
					petInfoObj [i].SetActive (false);
				}
			}
		
		}
	}

	public void SetupPets(List<Pet> aPets)
	{
		// One pet goes in the middle slot 1, with slots 0 and 2 hidden. Two pets go in the outer
		// slots 0 and 2, with slot 1 hidden. Any other count, including zero, puts pet i in slot
		// i, and a pet without asset info leaves its slot as it was.
		if (aPets.Count == 1) {
			AssetInfo anAssetInfo = aPets[0].GetAssetInfo();
			if (anAssetInfo != null)
			{
				petInfoObj[1].SetActive(true);
				petInfoObj[1].GetComponent<PetInfoContainerScript >().SetPetInfo(anAssetInfo, false, true, null);
			}
			petInfoObj[0].SetActive(false);
			petInfoObj[2].SetActive(false);
			return;
		}else if(aPets.Count == 2) {
			AssetInfo anAssetInfo = aPets[0].GetAssetInfo();
			if (anAssetInfo != null)
			{
				petInfoObj[0].SetActive(true);
				petInfoObj[0].GetComponent<PetInfoContainerScript >().SetPetInfo(anAssetInfo, false, true, null);
			}
			
			anAssetInfo = aPets[1].GetAssetInfo();
			if (anAssetInfo != null)
			{
				petInfoObj[2].SetActive(true);
				petInfoObj[2].GetComponent<PetInfoContainerScript >().SetPetInfo(anAssetInfo, false, true, null);
			}
			petInfoObj[1].SetActive(false);
			return;
		}
		for (int i = 0; i < aPets.Count; i++) {

			AssetInfo anAssetInfo = aPets[i].GetAssetInfo();
			if (anAssetInfo != null)
			{
				petInfoObj[i].SetActive(true);
				petInfoObj[i].GetComponent<PetInfoContainerScript >().SetPetInfo(anAssetInfo, false, true, null);
			}
		}
	}

	void OnDestroy() {
		petList = null;
		petInfoObj = null;
	}
}
