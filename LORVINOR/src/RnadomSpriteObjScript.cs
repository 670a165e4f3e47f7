/*
 * Fills the UISprite slots of one spawned object with the parts of a randomly chosen pet.
 * StartAniamtion picks an atlas with suffix 1 to 9 from the dictionary built by LoadingSpinner,
 * picks one sprite there, and uses the first three characters of its name as the pet key. It then
 * assigns every sprite whose name contains that key, each scaled to its inner rectangle.
 * DestoryThis destroys the object after 0.1 seconds.
 */
using System;
using LORVINOR.Services;
using System.Collections.Generic;
using UnityEngine;


public class RnadomSpriteObjScript : MonoBehaviour {
	public UISprite[] sprite;

	void Start () {
	}

	public void StartAniamtion(Dictionary<string, List<UIAtlas.Sprite>> spriteDict)
    {
        DateTime dt = DateTime.Now;
        UnityEngine.Random.seed = (int)dt.Ticks;
        // Range with int bounds excludes the maximum, so this yields 1 to 9; the loop below
        // redraws until the name is a dictionary key.
        int randomIndex = UnityEngine.Random.Range(1, 10);

        string randomAtlas = "pet_collectionatlas" + randomIndex;
        while (!spriteDict.ContainsKey(randomAtlas))
        {
            randomIndex = UnityEngine.Random.Range(1, 10);
            randomAtlas = "pet_collectionatlas" + randomIndex;
        }

        UIAtlas sAtalas = BundleManager.Instance.LoadResourceFromBundle<UIAtlas>("Sprite", randomAtlas);
        if (sAtalas != null) {
            randomIndex = UnityEngine.Random.Range(0, spriteDict[randomAtlas].Count);
            string randomPetString = spriteDict[randomAtlas][randomIndex].name.Substring(0, 3);

            List<UIAtlas.Sprite> petSpirtList = spriteDict[randomAtlas].FindAll(delegate(UIAtlas.Sprite item) {return item.name.Contains(randomPetString).Equals(true); });

            // Sprites are set only when the pet has exactly as many parts as there are slots; for
            // example, 3 slots with 4 matching names leaves the prefab's sprites unchanged.
            if (sprite.Length == petSpirtList.Count)
            {
                for (int i = 0; i < sprite.Length; i++)
                {
                    sprite[i].atlas = sAtalas;
                    sprite[i].spriteName = petSpirtList[i].name;
                    sprite[i].gameObject.transform.localScale = new Vector3(petSpirtList[i].inner.width, petSpirtList[i].inner.height, transform.localScale.z);
                }
            }
        }
    }

	public void DestoryThis()
    {
        Invoke("DestoryIt", 0.1f);
	}
	private void DestoryIt()
	{
		Destroy (this.gameObject);
	}

    void OnDestroy()
    {
        CancelInvoke("DestoryIt");
    }
}
