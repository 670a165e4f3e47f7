using UnityEngine;

public class CollectionPet3DContainerScript : MonoBehaviour {
    public CollectionPet3DScript[] pet3DScripts;
    private int randomSeed;

    //This is for how long the container containts 3 pets.
    public float changeInterval = 10f;
	void Start () {
        // Reseeds Unity's global random generator from the clock, which affects every other user
        // of Random.
        randomSeed = (int)System.DateTime.Now.Ticks;
        Random.seed = randomSeed;

        SelectVisiblePetContainer();
	}

    void SelectVisiblePetContainer() {
        // The shuffle is put off while the player is touching or clicking, so pets don't vanish
        // mid-interaction.
        if (Input.touchCount > 0 || Input.GetMouseButtonDown(0)) {
            Invoke("SelectVisiblePetContainer", changeInterval);
            return;
        }
            
        
        int index1 = 0;
        int index2 = 0;
        int index3 = 0;

        // Picks three distinct containers. With fewer than three entries the loops below never
        // end. index2 and index3 start equal to index1, so both loops always draw at least once.
        index1 = Random.Range(0, pet3DScripts.Length);
        index2 = index1;
        index3 = index1;

        while (index1 == index2) {
            index2 = Random.Range(0, pet3DScripts.Length);
        }

        while (index1 == index2 || index1 == index3 || index2 == index3) {
            index3 = Random.Range(0, pet3DScripts.Length);
        }

        pet3DScripts[index1].transform.parent.gameObject.SetActive(true);
        pet3DScripts[index2].transform.parent.gameObject.SetActive(true);
        pet3DScripts[index3].transform.parent.gameObject.SetActive(true);

        for (int i = 0; i < pet3DScripts.Length; i++) {
            CollectionPet3DScript pContainer = pet3DScripts[i];
            // Every container not picked plays its pop-out and is then disabled.
            if (i != index1 && i != index2 && i != index3) {
                    pContainer.HidePet();
            }
        }

        //inform the next change.
        Invoke("SelectVisiblePetContainer", changeInterval);
    }

    void OnDestroy() {
        CancelInvoke("SelectVisiblePetContainer");
        pet3DScripts = null;
    }
}
