/*
 * Builds the Pet list for the team at selectedTeamNumber from the user's saved teams. Each team is
 * stored as a list of entitlement ids. Start runs this once, and it can be called again after
 * selectedTeamNumber changes.
 */
using UnityEngine;
using LORVINOR.Base;
using System.Linq;
using System.Collections.Generic;
using FENREREN.Collections;

public class TeamManagerController : MonoBehaviour
{
    public TeamMemeberSelectionControl team1Selection;
    public TeamMemeberSelectionControl team2Selection;
    public TeamMemeberSelectionControl team3Selection;
    /// <summary>
    /// The default of -1, or any index outside teamsList, leaves the pet list empty.
    /// </summary>
    public int selectedTeamNumber = -1;
    private List<Pet> pets = new List<Pet>( );
    
    void Start()
    {
        SetUpPets();
    }

    public void SetUpPets()
    {
        pets = null;
        pets = new List <Pet> ();
        if (selectedTeamNumber >= 0 && selectedTeamNumber < Singleton<UserCustomData>.Instance.teamsList.Count)
        {
            var teamList = Singleton<UserCustomData>.Instance.teamsList[selectedTeamNumber] as List<object>;
            // Each id that resolves to an entitlement becomes a Pet, the string "yet" becomes a
            // null entry, and any other id is skipped. For example, the ids A, "yet" and an
            // unknown id give a Pet for A and then null.
            foreach (var entitlementID in teamList)
            {
                var entitlement = Singleton<CollectionCore>.Instance.GetEntitlementById(entitlementID as string);
                if (entitlement != null)
                {
                    AssetInfo storedPetInfo = Singleton<CollectionCore>.Instance.GetAssetInfoByName(entitlement.AssetName);
                    pets.Add(new Pet(storedPetInfo, entitlement));
                }
                else if (entitlementID.Equals("yet"))
                {
                    pets.Add(null);
                }
            }
        }
    }

    public void ShowPetDetail()
    {
    }
    
    public void OnDestroy()
    {
        team1Selection = null;
        team2Selection = null;
        team3Selection = null;
    }
}
