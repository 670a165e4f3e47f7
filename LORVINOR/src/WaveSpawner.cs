/*
 * Spawns a wave of pooled objects at random spawn points. amount minus feedAmount of them are
 * empty feed, and the rest are chosen by the weighted table from BaseSpawner. Each one gets a
 * randomized push and plays a throw sound.
 */
using System;
using UnityEngine;

public class WaveSpawner : BaseSpawner {

	public GameObject emptyFeed;
	public GameObject[] spawnPositions;

	// Use this for initialization
	void Start () {
		Init ();
	}

	public void SpawnWave(int amount, int feedAmount){
		// If feedAmount is greater than amount, this loop does nothing.
		for (int i = 0; i < amount - feedAmount; i++) {
			SpawnAtRandomPos(emptyFeed);
		}
		
		for (int j = 0; j < feedAmount; j++) {
			float rand = UnityEngine.Random.value * totalWeight;
			int index = 0;
			float weightTotal = 0f;
			for (int i = 0; i < spawns.Length; i++) {
				
				weightTotal += spawns[i].weight;
				if(weightTotal > rand){
					// Unlike BaseSpawner, the index stays 0 unless an entry passes the draw.
					index = i;
					break;
				}
			}
			
			SpawnAtRandomPos(spawns[index].feed.gameObject);
		}
	}
	
	private void SpawnAtRandomPos(GameObject prefab){
		int index = UnityEngine.Random.Range (0, spawnPositions.Length);
		GameObject obj = ObjectPool.instance.GetObjectForType (prefab);
		obj.transform.position = spawnPositions [index].transform.position;
		// The impulse is forceFactor times a random value from 0.25 to 0.75, along the chosen
		// spawn point's negative up axis.
		obj.rigidbody2D.AddForce (-spawnPositions [index].transform.up * (forceFactor * (UnityEngine.Random.value/2 + 0.25f)), ForceMode2D.Impulse);
		SoundManager.StartSound (SoundManager.SFXType.throw_music);
	}
}
