/*
 * SpawnEffect spawns the eat effect at this object's position. Outside PVP it also rolls a chance
 * to spawn a doober there. Each spawned object is passed to the game manager's resetShader.
 */
using UnityEngine;

public class FeedObject : MonoBehaviour {
    public GameObject eatEffect;
    public GameObject doober;
    public FeedType type;
    public Affinity affinity;
    public int feedValue;
    [Range(0f, 1f)]
    public float dooberDropChance = 0.5f;

    public void SpawnEffect() {
        GameObject obj = null;
        if (eatEffect != null) {
            obj = (GameObject) Instantiate(eatEffect, transform.position, Quaternion.identity);
            SlingGameManager.instance.resetShader(obj);
        }
        if (doober != null && !LORVINOR.Base.Singleton<LevelInfoContainerScript>.Instance.isPVP) {
            // Random.value lies in [0,1], so a chance of 0.5 drops about half the time and 0 never
            // drops.
            if (Random.value < dooberDropChance) {
                obj = (GameObject) Instantiate(doober, transform.position, Quaternion.identity);
                SlingGameManager.instance.resetShader(obj);
            }
        }
    }

    void OnDestroy() {
        eatEffect = null;
        doober = null;
    }
}
